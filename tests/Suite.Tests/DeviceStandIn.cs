using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

// The libraries keep static state (effect lists, working directory, events): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Suite.Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/device) on COM7 in the working directory, with the devices
    /// file that the WMI stand-in reads, and gathers the lines that it receives.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        static DeviceStandIn()
        {
            Environment.SetEnvironmentVariable("PNP_DEVICES_FILE", Path.Combine(Path.GetTempPath(), "pnp-" + Guid.NewGuid()));
        }

        public DeviceStandIn(int intensity = 7, int mode = 1)
        {
            // The arguments are the port, then intensity, then mode, and the child runs in the
            // test's working directory.
            var start = new ProcessStartInfo(Path.Combine(Root, "stubs", "device", "forcefeel-device"), "COM7 " + intensity + " " + mode)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Environment.CurrentDirectory,
            };
            process = Process.Start(start);
            // Output events arrive on another thread, hence the lock. Null Data marks the end of
            // the stream and is dropped.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Blocks up to 10 s until the child reports it is up, so a caller can open the port
            // right after construction.
            WaitUntil(() => Lines.Any(l => l.StartsWith("device on")), "the device did not start");
        }

        public List<string> Lines { get { lock (lines) return lines.ToList(); } }

        public void Clear() { lock (lines) lines.Clear(); }

        /// <summary>The motor commands received, as (motor, value).</summary>
        public List<Tuple<int, int>> Motors()
        {
            // A line such as M3100 gives motor 3 with value 100. The motor number is a single
            // digit, so only motors 0 to 9 are matched.
            return Lines.Select(l => Regex.Match(l, "^M(\\d)(\\d+)$")).Where(m => m.Success)
                .Select(m => Tuple.Create(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToList();
        }

        public static void WaitUntil(Func<bool> condition, string message, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 20 ms and throws TimeoutException with the given message once the
                // limit passes.
                if (watch.ElapsedMilliseconds > milliseconds) throw new TimeoutException(message);
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Signal 15 is SIGTERM. The wait for the child to exit is capped at 5 s.
            kill(process.Id, 15);
            process.WaitForExit(5000);
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Suite.slnx"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return folder;
        }
    }
}
