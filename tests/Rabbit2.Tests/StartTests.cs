using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Rabbit2.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartedInTheHostShowsTheTimeInTheTopBar()
        {
            // The host stand-in runs the app in its own process, as the phone's head would.
            var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = outDir;
            while (!File.Exists(Path.Combine(root.FullName, "Rabbit2.sln")))
                root = root.Parent;
            var hostDll = Path.Combine(root.FullName, "stubs", "Rabbit2.Host", "bin", outDir.Parent.Name, outDir.Name, "Rabbit2.Host.dll");
            var home = Path.Combine(Path.GetTempPath(), "rabbit2-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);

            var psi = new ProcessStartInfo("dotnet", "\"" + hostDll + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.Environment["RABBIT2_HOME"] = home;
            psi.Environment.Remove("RABBIT2_GPS_TRACK");

            using (var host = Process.Start(psi))
            {
                try
                {
                    var deadline = DateTime.Now.AddSeconds(30);
                    string shown = null;
                    while (shown == null && DateTime.Now < deadline)
                    {
                        var line = host.StandardOutput.ReadLine();
                        if (line == null)
                            break;
                        // The top bar's clock label: the time of day, to the second.
                        var match = Regex.Match(line, @"(^| )(\d\d:\d\d:\d\d) \|");
                        if (match.Success && Math.Abs((DateTime.Now.TimeOfDay - TimeSpan.Parse(match.Groups[2].Value)).TotalSeconds) < 5)
                            shown = line;
                    }
                    Assert.NotNull(shown);
                }
                finally
                {
                    host.Kill(true);
                    host.WaitForExit();
                }
            }
        }
    }
}
