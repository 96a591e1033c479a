/*
 * Runs the example host as a separate dotnet process against a fresh game folder whose plugins
 * directory holds an M16A4.repobundle file. It feeds the host a script of commands on standard
 * input, then checks the printed output for bundle mode, the spawned rifle's cooldown and shader,
 * and a three-round burst.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace M16A4.Tests
{
    public class BundleTests
    {
        /// <summary>Bundle mode is fixed at start, so the example runs in a child process.</summary>
        [Fact]
        public void A_bundle_rifle_is_tuned_and_reshaded_when_it_spawns()
        {
            string folder = Path.Combine(Path.GetTempPath(), "M16A4.Bundle." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "plugins"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "plugins", "M16A4.repobundle"), "bundle");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
            start.ArgumentList.Add(folder);
            using var process = Process.Start(start);
            process.StandardInput.Write("load\nspawn\nshoot\nwait 0.5\n");
            // Closing input ends the script, so the child can finish and ReadToEnd returns.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("bundle mode = True", output);
            Assert.Contains("spawned Item M16A4(Clone): shootCooldown 0.45, shader Fresnel Opaque", output);
            Assert.Contains("rounds 3,", output);
        }
    }
}
