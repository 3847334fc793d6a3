using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using WelmeTix;
using Xunit;

namespace Suite.Tests
{
    public class ActualVersionTests
    {
        [Fact]
        public async Task VersionComesFromTheUpdateServerElseEmpty()
        {
            string versions = Path.GetTempFileName();
            File.WriteAllText(versions, "{\"SyvaNor-Wings\": \"2;4;note\", \"Other\": \"1;0;x\"}");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe") + "\" \"" + versions + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process server = Process.Start(start))
            {
                string serving = server.StandardOutput.ReadLine();
                // The address in the code stays; the run reaches the stand-in through the proxy setting.
                Environment.SetEnvironmentVariable("http_proxy", serving.Substring(serving.IndexOf("http://")));
                Assert.Equal("2;4;note", await ActualVersion.Get("SyvaNor-Wings"));
                // A name absent from the versions file gives an empty string.
                Assert.Equal("", await ActualVersion.Get("Missing"));
                server.Kill();
                server.WaitForExit();
                // With the server gone, the call gives an empty string rather than throwing.
                Assert.Equal("", await ActualVersion.Get("SyvaNor-Wings"));
            }
        }
    }
}
