using System;
using System.IO;
using Rabbit2.Host;
using Xunit;

// The services are singletons, so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rabbit2.Tests
{
    /// <summary>
    /// Sets up the host stand-in once, with the app's data folder in a new temporary folder.
    /// </summary>
    public static class TestHost
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "rabbit2-tests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("RABBIT2_HOME", Home);
            HostPlatform.Init();
        }
    }
}
