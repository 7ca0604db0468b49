using System;
using System.IO;
using Rabbit2.Host;
using Rabbit2.Services;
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

        /// <summary>
        /// The shared services, each made only when missing, in the order MainService starts them:
        /// the GPS odometer follows the GPS service and the navigation the trips only if those
        /// exist first.
        /// </summary>
        public static void StartServices()
        {
            Init();
            if (SoundService.Instance == null) new SoundService();
            if (EncDecService.Instance == null) new EncDecService();
            if (GpsService.Instance == null) new GpsService();
            if (OdometersService.Instance == null) new OdometersService();
            if (OdoTripsServices.Instance == null) new OdoTripsServices();
            if (StageNavigationService.Instance == null) new StageNavigationService();
            if (BoxButtonsService.Instance == null) new BoxButtonsService();
        }
    }
}
