using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ForceFeel;
using Xunit;

namespace Suite.Tests
{
    public class ForceFeelTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<int> completed = new List<int>();
        private readonly ForceFeel_Class forceFeel = new ForceFeel_Class();

        public ForceFeelTests()
        {
            Directory.CreateDirectory(folder);
            // The sound test names this file by its bare name, and it sits beside the effect
            // files.
            File.Copy(Path.Combine(DeviceStandIn.Root, "ForceFeel", "example", "click.wav"), Path.Combine(folder, "click.wav"));
            // Locked because Completions reads the list while the library may be adding to it.
            forceFeel.OnPlayCompleted += (sender, id) => { lock (completed) completed.Add(id); };
        }

        public void Dispose()
        {
            // Stops playback, leaves six-zone mode and empties the cache, so the next test starts
            // clean. EffectsCacheAddsCountsAndRemoves, for one, needs an empty cache at its start.
            forceFeel.StopVibration();
            forceFeel.Set6ZonesMode(false);
            while (forceFeel.GetEffectIdOfLastInEffectsCache() != -1) forceFeel.RemoveEffectFromEffectsCache(forceFeel.GetEffectIdOfLastInEffectsCache());
            forceFeel.Close();
        }

        /// <summary>An effect file with one vibration of the given zones and points (time, amplitude).</summary>
        private string Effect(string zones, string sound, params int[] points)
        {
            // Points are taken in pairs: 0, 0, 100, 255 gives vpoint_0 at time 0 with amplitude 0
            // and vpoint_1 at time 100 with amplitude 255. An odd last value is dropped.
            string vpoints = string.Concat(Enumerable.Range(0, points.Length / 2).Select(i => $"<vpoint_{i} time=\"{points[2 * i]}\" amplitude=\"{points[2 * i + 1]}\" />"));
            string file = Path.Combine(folder, Path.GetRandomFileName() + ".xml");
            File.WriteAllText(file, $"<effect>{sound}<vibration_1 zones=\"{zones}\" looped=\"false\">{vpoints}</vibration_1></effect>");
            return file;
        }

        private int Completions(int id) { lock (completed) return completed.Count(c => c == id); }

        private DeviceStandIn OpenDevice()
        {
            var device = new DeviceStandIn();
            Assert.True(forceFeel.Open());
            return device;
        }

        [Fact]
        public void OpenFindsTheDeviceAndStartsPolling()
        {
            using (var device = OpenDevice())
                DeviceStandIn.WaitUntil(() => device.Lines.Contains("P"), "no status poll");
        }

        [Fact]
        public void CloseZeroesEveryMotorAndOpenWorksAgain()
        {
            using (var device = OpenDevice())
            {
                Assert.True(forceFeel.Close());
                // Close writes zero to each of motors 0 to 7, which is eight commands in that
                // order.
                DeviceStandIn.WaitUntil(() => device.Motors().Count == 8, "motors not zeroed");
                Assert.Equal(Enumerable.Range(0, 8).Select(m => Tuple.Create(m, 0)), device.Motors());

                device.Clear();
                Assert.True(forceFeel.Open());
                // Zones 0202 are motors 0 and 1, and amplitude 255 arrives as 100.
                Assert.True(forceFeel.PlayEffectFromFile(Effect("0202", "", 0, 0, 100, 255)));
                DeviceStandIn.WaitUntil(() => device.Motors().Any(m => m.Item2 == 100), "nothing played after the second Open");
            }
        }

        [Fact]
        public void WithoutDeviceOpenAndCloseGiveFalse()
        {
            Assert.False(forceFeel.Close());
            Assert.False(forceFeel.Open());
        }

        [Fact]
        public void EffectsCacheAddsCountsAndRemoves()
        {
            Assert.Equal(-1, forceFeel.GetEffectIdOfLastInEffectsCache());
            Assert.True(forceFeel.AddEffectFromFileInEffectsCache(Effect("0202", "", 0, 0, 100, 255), 4));
            Assert.True(forceFeel.AddEffectFromFileInEffectsCache(Effect("0202", "", 0, 0, 100, 255), 9));
            Assert.Equal(2, forceFeel.GetEffectsNumberInEffectsCache());
            Assert.Equal(9, forceFeel.GetEffectIdOfLastInEffectsCache());
            Assert.True(forceFeel.RemoveEffectFromEffectsCache(9));
            // A second removal of the same id finds nothing and gives false.
            Assert.False(forceFeel.RemoveEffectFromEffectsCache(9));
            Assert.Equal(4, forceFeel.GetEffectIdOfLastInEffectsCache());
        }

        [Fact]
        public void BadInputsGiveFalse()
        {
            string badFile = Path.Combine(folder, "bad.xml");
            // zz is not hex, so the zones cannot be parsed and the effect is refused.
            File.WriteAllText(badFile, "<effect><vibration_1 zones=\"zz\" looped=\"false\" /></effect>");
            Assert.False(forceFeel.AddEffectFromFileInEffectsCache(badFile, 1));
            Assert.False(forceFeel.PlayEffectFromFile(Path.Combine(folder, "missing.xml")));
            // A sound file that does not exist makes the whole effect fail to load, not just its
            // sound.
            Assert.False(forceFeel.AddEffectFromFileInEffectsCache(Effect("0202", "<sound path=\"missing.wav\" />", 0, 0, 100, 255), 2));
            Assert.False(forceFeel.PlayEffectFromEffectsCache(77));
            Assert.False(forceFeel.SetEffectGain(77, 50));
            // None of the failed calls left an effect in the cache.
            Assert.Equal(0, forceFeel.GetEffectsNumberInEffectsCache());
        }

        [Fact]
        public void CachedEffectPlaysItsZonesAndCompletesEachTime()
        {
            using (var device = OpenDevice())
            {
                Assert.True(forceFeel.AddEffectFromFileInEffectsCache(Effect("0202", "", 0, 0, 100, 255, 200, 100), 3));
                // A repeat count of 0 is refused. A count of 3 plays the effect three times, and
                // each play reports id 3.
                Assert.False(forceFeel.PlayEffectFromEffectsCache(3, 0));
                Assert.True(forceFeel.PlayEffectFromEffectsCache(3, 3));
                DeviceStandIn.WaitUntil(() => Completions(3) == 3, "three plays did not complete");
                Assert.Equal(new[] { 0, 1 }, device.Motors().Select(m => m.Item1).Distinct().OrderBy(m => m));
                // The points (0, 0), (100, 255) and (200, 100) reach motor 0 as 100 once per play.
                Assert.Equal(3, device.Motors().Count(m => m.Item1 == 0 && m.Item2 == 100));
            }
        }

        [Fact]
        public void EffectFromFilePlaysWithIdZero()
        {
            using (var device = OpenDevice())
            {
                string file = Effect("0404", "", 0, 0, 100, 255);
                // A file takes a repeat count just as a cached effect does, but its completions
                // report id 0.
                Assert.False(forceFeel.PlayEffectFromFile(file, 0));
                Assert.True(forceFeel.PlayEffectFromFile(file, 2));
                DeviceStandIn.WaitUntil(() => Completions(0) == 2, "two plays did not complete");
                Assert.Equal(new[] { 2, 3 }, device.Motors().Select(m => m.Item1).Distinct().OrderBy(m => m));
                // With no count given, the file plays once.
                Assert.True(forceFeel.PlayEffectFromFile(file));
                DeviceStandIn.WaitUntil(() => Completions(0) == 3, "the single play did not complete");
            }
        }

        [Fact]
        public void TimeGoingBackGivesAZeroStep()
        {
            using (OpenDevice())
            {
                // The third point's time, 200, is below the second's, 300. The test only requires
                // that the effect still ends within 3 s.
                Assert.True(forceFeel.PlayEffectFromFile(Effect("0202", "", 0, 0, 300, 255, 200, 100, 500, 0)));
                DeviceStandIn.WaitUntil(() => Completions(0) == 1, "the effect did not end", 3000);
            }
        }

        [Fact]
        public void LoopedVibrationGoesOnUntilStopped()
        {
            using (var device = OpenDevice())
            {
                // Looped: the single 100 ms step at 255 keeps repeating and raises no completion.
                Assert.True(forceFeel.PlayVibration(0x0002, true, new uint[] { 0, 100 }, new uint[] { 0, 255 }, 8, ""));
                // At least three writes of 100 show that the step is being repeated.
                DeviceStandIn.WaitUntil(() => device.Motors().Count(m => m.Item2 == 100) >= 3, "the loop did not repeat");
                Assert.Equal(0, Completions(8));
                Assert.True(forceFeel.StopVibrationById(8));
                // Stopping by id leaves the motor's last value at 0.
                DeviceStandIn.WaitUntil(() => device.Motors().Last().Item2 == 0, "the motor was not stopped");
            }
        }

        [Fact]
        public void RampsGiveValuesBetweenTheirPoints()
        {
            using (var device = OpenDevice())
            {
                // 20 up to 100 percent over 300 ms, then 100 down to 0 over 500 ms. Each step starts at
                // its point's value, then ramps from the previous one.
                Assert.True(forceFeel.PlayVibration(0x0002, false, new uint[] { 0, 300, 500 }, new uint[] { 51, 255, 0 }, 6, ""));
                DeviceStandIn.WaitUntil(() => Completions(6) == 1, "the vibration did not end");
                // The end is reported before the motor's last value is written.
                DeviceStandIn.WaitUntil(() => device.Motors().Last().Item2 == 0, "the motor was not zeroed at the end");
                List<int> values = device.Motors().Select(m => m.Item2).ToList();
                // The falling step's point is 0 and no earlier point is, so the first 0 marks
                // where the fall begins.
                int fallStart = values.IndexOf(0);
                // Between the first 100 and that 0 there must be a value strictly between 20 and
                // 100, which is the rise from the first point.
                Assert.Contains(values.Take(fallStart).Skip(values.IndexOf(100) + 1), v => v > 20 && v < 100);
                // A value strictly between 0 and 100 after the 0 shows the fall ramping down.
                Assert.Contains(values.Skip(fallStart + 1), v => v > 0 && v < 100);
            }
        }

        [Fact]
        public void GainScalesAPlayingEffectAndIsCapped()
        {
            using (var device = OpenDevice())
            {
                // 102 of 255 is 40 percent.
                Assert.True(forceFeel.PlayVibration(0x0002, true, new uint[] { 0 }, new uint[] { 102 }, 5, ""));
                DeviceStandIn.WaitUntil(() => device.Motors().Any(m => m.Item2 == 40), "no motor at 40");
                Assert.True(forceFeel.SetEffectGain(5, 50));
                // Gain 50 halves 40 to 20.
                DeviceStandIn.WaitUntil(() => device.Motors().Any(m => m.Item2 == 20), "gain 50 not applied");
                Assert.True(forceFeel.SetEffectGain(5, 300));
                // Gain 300 would give 120, which is capped at 100.
                DeviceStandIn.WaitUntil(() => device.Motors().Any(m => m.Item2 == 100), "gain 300 not capped at 100");
                Assert.All(device.Motors(), m => Assert.True(m.Item2 <= 100));
            }
        }

        [Fact]
        public void AudioModeReachesTheDeviceAndComesBackInTheStatus()
        {
            var settings = new List<Tuple<bool, uint>>();
            // Subscribed before Open so that the first status report is not missed.
            forceFeel.OnSettingsUpdated += (sender, audioMode, intensity) => { lock (settings) settings.Add(Tuple.Create(audioMode, intensity)); };
            using (var device = OpenDevice())
            {
                // DeviceStandIn's default intensity 7 and mode 1 come back as audio mode true and
                // intensity 7.
                DeviceStandIn.WaitUntil(() => { lock (settings) return settings.Contains(Tuple.Create(true, 7u)); }, "no status E7,A1");
                forceFeel.SetAudioMode(false);
                DeviceStandIn.WaitUntil(() => device.Lines.Contains("A0"), "A0 not sent");
                DeviceStandIn.WaitUntil(() => { lock (settings) return settings.Contains(Tuple.Create(false, 7u)); }, "no status E7,A0");
                forceFeel.SetAudioMode(true);
                DeviceStandIn.WaitUntil(() => device.Lines.Contains("A1"), "A1 not sent");
            }
        }

        [Fact]
        public void SixZonesModeAlsoDrivesZonesSevenAndEight()
        {
            using (var device = OpenDevice())
            {
                forceFeel.Set6ZonesMode(true);
                // Zones take the two-byte form of effect files: zone 3 in both bytes is motors 4 and 5.
                Assert.True(forceFeel.PlayVibration(0x0808, false, new uint[] { 0, 100 }, new uint[] { 255, 255 }, 2, ""));
                DeviceStandIn.WaitUntil(() => Completions(2) == 1, "the vibration did not end");
                // Motors 6 and 7 are driven only because six-zone mode is on.
                Assert.Equal(new[] { 4, 5, 6, 7 }, device.Motors().Select(m => m.Item1).Distinct().OrderBy(m => m));
            }
        }

        [Fact]
        public void StopVibrationStopsAllAndStopByIdOnlyThatOne()
        {
            using (var device = OpenDevice())
            {
                forceFeel.PlayVibration(0x0002, true, new uint[] { 0 }, new uint[] { 255 }, 1, "");
                forceFeel.PlayVibration(0x0200, true, new uint[] { 0 }, new uint[] { 255 }, 2, "");
                // 0x0002 drives motor 0 under id 1, and 0x0200 drives motor 1 under id 2.
                DeviceStandIn.WaitUntil(() => device.Motors().Count(m => m.Item2 == 100) == 2, "motors 0 and 1 not running");
                Assert.True(forceFeel.StopVibrationById(1));
                DeviceStandIn.WaitUntil(() => device.Motors().Contains(Tuple.Create(0, 0)), "motor 0 not stopped");
                // Gives a wrong stop of motor 1 time to show before the test checks that motor 1
                // is still running.
                Thread.Sleep(300);
                Assert.DoesNotContain(Tuple.Create(1, 0), device.Motors());
                forceFeel.StopVibration();
                DeviceStandIn.WaitUntil(() => device.Motors().Contains(Tuple.Create(1, 0)), "motor 1 not stopped");
            }
        }

        [Fact]
        public void LogIsWrittenToLocalApplicationDataWhileEnabled()
        {
            // On mono, LocalApplicationData follows XDG_DATA_HOME, so the log goes to this test's
            // folder. The old value is put back afterwards.
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            try
            {
                string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ForceFeelLog.txt");
                var logged = new ForceFeel_Class(true);
                logged.Open();
                Assert.Contains("Port not found", File.ReadAllText(log));
                logged.LogFile_Control(false);
                // Removing ids that are absent only serves to write a log line that names the id:
                // 41 with logging off, 42 with it on.
                logged.RemoveEffectFromEffectsCache(41);
                logged.LogFile_Control(true);
                logged.RemoveEffectFromEffectsCache(42);
                Assert.DoesNotContain("ID 41", File.ReadAllText(log));
                Assert.Contains("ID 42", File.ReadAllText(log));
                logged.LogFile_Control(false);
            }
            finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", data); }
        }

        [Fact]
        public void EffectSoundStartsWithIt()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Synchronized because the library may print from its own threads while the test reads
            // the output.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                using (OpenDevice())
                {
                    Assert.True(forceFeel.AddEffectFromFileInEffectsCache(Effect("0202", "<sound path=\"click.wav\" />", 0, 0, 100, 255), 7));
                    Assert.True(forceFeel.PlayEffectFromEffectsCache(7));
                    DeviceStandIn.WaitUntil(() => Completions(7) == 1, "the effect did not end");
                    // The start of the effect's sound shows as Start music on the console.
                    Assert.Contains("Start music", output.ToString());
                }
            }
            finally { Console.SetOut(console); }
        }
    }
}
