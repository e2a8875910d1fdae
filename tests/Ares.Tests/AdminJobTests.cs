/*
 * Runs Ares.Admin with -pack in a new temporary folder, then reads the package it wrote and checks
 * its name and two of its items.
 */
using System;
using System.Diagnostics;
using System.IO;
using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;
using Xunit;

namespace Ares.Tests
{
    public class AdminJobTests
    {
        static string RepoRoot()
        {
            // Walks up from the test bin folder until it reaches the folder that holds
            // Valvabex.sln. If no such folder exists, dir ends up null and the loop throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Valvabex.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        [Fact]
        public void Pack_WritesThePresetsPackage()
        {
            var bins = Path.Combine(RepoRoot(), "Ares.Admin", "bin", "Debug");
            var work = Path.Combine(Path.GetTempPath(), "AresPack" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(work, "pkgs"));
            // Ares.Admin takes values starting with '/' for switches: the paths are given relative.
            var src = new Uri(work + "/").MakeRelativeUri(new Uri(bins + "/")).OriginalString;
            // The exe path is quoted in case it contains spaces, and "pkgs" is resolved against
            // WorkingDirectory, which is the folder created above.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(bins, "Ares.Admin.exe")}\" -pack pkgs -src {src}")
            { WorkingDirectory = work, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var admin = Process.Start(start))
            {
                var output = admin.StandardOutput.ReadToEnd();
                // Output is read to the end before WaitForExit, so the process cannot block on a
                // full output pipe while the test waits for it to exit.
                admin.WaitForExit();
                Assert.Contains("Maxwell48_v0-0-0-0.package created.", output);
            }
            // The version in the file name uses dashes instead of dots.
            var package = Serialization.FromFile<Package>(Path.Combine(work, "pkgs", "Maxwell48_v0-0-0-0.package"), null);
            Assert.Equal("Maxwell48", package.Name);
            Assert.Contains(package.Items.Values, i => i.Name == "AresCSC48Sim");
            Assert.Contains(package.Items.Values, i => i.Name == "OpenDoor");
        }
    }
}
