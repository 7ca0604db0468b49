/*
 * Starts the app's host as its own dotnet process, with a fresh temporary home, a stored
 * checkpoint and a GPS track parked on it, then reads its standard output for up to 30 s. The test
 * passes when one line shows a clock within 5 s of now and one shows the checkpoint's name. The
 * process tree is killed at the end either way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crono.Db;
using TalvaLio.Common.Models;
using Xunit;

namespace Rabbit2.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartedInTheHostShowsTheTimeInTheTopBarAndTheCheckpointItStandsIn()
        {
            // The host stand-in runs the app in its own process, as the phone's head would.
            var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = outDir;
            // Walks up from the test output folder to the folder that holds the solution.
            while (!File.Exists(Path.Combine(root.FullName, "Rabbit2.sln")))
                root = root.Parent;
            // Uses the same configuration and framework folder names as the test's own output.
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
            // A checkpoint stored by the race-timing upload, in the app's local data folder, and
            // a GPS standing in it.
            psi.Environment["XDG_DATA_HOME"] = home;
            // The checkpoint lies at 40, -3.7.
            new CronoDb(home).AddPcsAsync(new List<Pc> { new Pc { Id = 1, Name = "PC START", Latitude = 40, Longitude = -3.7, RadioTolerance = 0.05 } }).Wait();
            psi.Environment["RABBIT2_GPS_TRACK"] = Path.Combine(home, "track.csv");
            // Thirty identical fixes at those same coordinates, so the GPS stays inside the
            // checkpoint.
            File.WriteAllLines(psi.Environment["RABBIT2_GPS_TRACK"], Enumerable.Repeat("40,-3.7,0,0", 30));

            using (var host = Process.Start(psi))
            {
                try
                {
                    var deadline = DateTime.Now.AddSeconds(30);
                    string shown = null, checkpoint = null;
                    while ((shown == null || checkpoint == null) && DateTime.Now < deadline)
                    {
                        var line = host.StandardOutput.ReadLine();
                        // Null means the output has ended, so the asserts below fail at once
                        // rather than waiting out the deadline.
                        if (line == null)
                            break;
                        // The top bar's clock label: the time of day, to the second.
                        var match = Regex.Match(line, @"(^| )(\d\d:\d\d:\d\d) \|");
                        // Within 5 s of the current time of day, so a fixed time printed elsewhere
                        // does not match.
                        if (match.Success && Math.Abs((DateTime.Now.TimeOfDay - TimeSpan.Parse(match.Groups[2].Value)).TotalSeconds) < 5)
                            shown = line;
                        if (line.Contains(" | PC START"))
                            checkpoint = line;
                    }
                    Assert.NotNull(shown);
                    Assert.NotNull(checkpoint);
                }
                finally
                {
                    // True kills the child processes as well.
                    host.Kill(true);
                    host.WaitForExit();
                }
            }
        }
    }
}
