/*
 * Runs the example program under mono and checks its exit code and the status lines it prints for
 * each contract call, from opening to closing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Suite.Tests
{
    public class UWVeditorTests
    {
        [Fact]
        public void ExampleRunsAnEffectThroughTheContract()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UWVeditorExample.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process example = Process.Start(start))
            {
                // Reading all output before waiting avoids a hang if the child fills the
                // redirected pipe.
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Equal(0, example.ExitCode);
                Assert.Contains("uwOpen: status 1", output);
                Assert.Contains("uwGetEffectInfo: gain 100, vibrations 1", output);
                Assert.Contains("uwGetVibrationInfo: zones 0x03, points 2", output);
                Assert.Contains("uwDeleteEffectVibration: vibrations left 0", output);
                Assert.Contains("uwClose: status 0", output);
            }
        }
    }
}
