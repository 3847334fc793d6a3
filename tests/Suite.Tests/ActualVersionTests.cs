using System;
using System.Diagnostics;
using System.IO;
using WelmeTix;
using Xunit;

namespace Suite.Tests
{
    public class ActualVersionTests
    {
        [Fact]
        public void VersionComesFromTheUpdateServerElseEmpty()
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
                Assert.Equal("2;4;note", ActualVersion.Get("SyvaNor-Wings").Result);
                Assert.Equal("", ActualVersion.Get("Missing").Result);
                server.Kill();
                server.WaitForExit();
                Assert.Equal("", ActualVersion.Get("SyvaNor-Wings").Result);
            }
        }
    }
}
