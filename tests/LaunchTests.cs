/*
 * Tests the launcher end to end by running the built ehtray.exe under mono from a temporary
 * directory. Each test instance copies the executable and its native library into its own folder,
 * and Dispose removes that folder together with anything the test created there. Run writes a
 * config that maps ID 4 to a given path, starts the program with the given arguments and returns
 * its combined output. The tests then check that text, along with side effects such as a marker
 * file or the number of running processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MceLauncher.Tests
{
    public class LaunchTests : IDisposable
    {
        /// <summary>
        /// The build configuration comes from the test output layout: for a base directory like
        /// bin/Debug/net8.0 the parent name is Debug, so the path becomes src/bin/Debug/net48.
        /// </summary>
        private static readonly string BuiltDir = Path.Combine(AppContext.BaseDirectory, "../../../../src/bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48");
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh directory.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("ehtray").FullName;

        public LaunchTests()
        {
            File.Copy(Path.Combine(BuiltDir, "ehtray.exe"), Path.Combine(dir, "ehtray.exe"));
            File.Copy(Path.Combine(BuiltDir, "libuser32.so"), Path.Combine(dir, "libuser32.so"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Runs ehtray.exe under mono, as a user does, with ID 4's path set to value and stdin closed.
        // Returns stdout and stderr, read to their end: that waits for any program it started too.
        private string Run(string value, params string[] args)
        {
            File.WriteAllText(Path.Combine(dir, "ehtray.exe.config"),
                "<configuration><appSettings><add key=\"4\" value=\"" + value + "\" /></appSettings></configuration>");
            var info = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
            info.ArgumentList.Add(Path.Combine(dir, "ehtray.exe"));
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            using (var p = Process.Start(info)) {
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        private static string FreshName()
        {
            // The name is "t" plus ten hex characters, unique enough that marker files and
            // process-name lookups cannot collide with other runs.
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Theory]
        [InlineData()]
        [InlineData("foo")]
        public void NoOrMalformedArgumentPrintsUsage(params string[] args)
        {
            string output = Run("nothing", args);
            Assert.Contains("MceLauncher 1.0.0.0", output);
            Assert.Contains("Usage: ehtray.exe /nav:X", output);
        }

        [Fact]
        public void ProgramNotRunningIsStarted()
        {
            string script = Path.Combine(dir, FreshName());
            // The script touches a file named after itself plus ".started", which proves the
            // launcher really ran it.
            File.WriteAllText(script, "#!/bin/sh\ntouch \"$0.started\"\n");
            // The script needs the execute bit, or the launcher could not start it directly.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            // Empty output means the program started without any error message.
            Assert.Equal("", Run(script, "/nav:4"));
            Assert.True(File.Exists(script + ".started"));
        }

        [Fact]
        public void NothingDoesNothing()
        {
            Assert.Equal("", Run("Nothing", "/nav:4"));
        }

        [Fact]
        public void MissingIdOrPathIsReported()
        {
            Assert.Contains("No path defined for 9", Run("nothing", "/nav:9"));
            Assert.Contains("Cannot start process", Run(Path.Combine(dir, "missing"), "/nav:4"));
        }

        [Fact]
        public void RunningProgramIsNotStartedAgain()
        {
            string name = FreshName();
            string copy = Path.Combine(dir, name);
            // A uniquely named copy of sleep makes GetProcessesByName count only this test's
            // processes.
            File.Copy("/bin/sleep", copy);
            using (var running = Process.Start(copy, "60")) {
                try {
                    // A second copy, started without an argument, would complain on stderr.
                    Assert.Equal("", Run(copy, "/nav:4"));
                    Assert.Single(Process.GetProcessesByName(name));
                }
                finally {
                    // Kill runs in finally so the 60-second sleeper does not outlive a failed
                    // assertion.
                    running.Kill();
                }
            }
        }
    }
}
