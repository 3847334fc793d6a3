/*
 * Tests how AppSettings saves and reads preset XML files. The cases are a full round trip under a
 * comma-decimal culture, fallbacks and a channel cap for missing entries, an earlier file that
 * survives a save that throws, a malformed file that leaves every property as it was,
 * PropertyChanged on G_ForceInvertedRoll, and the presets shipped in the launcher's build folder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Wings;
using Xunit;

namespace Suite.Tests
{
    public class AppSettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void EveryKindOfEntrySavedIsReadBack()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A culture with a comma decimal, as the presets of such machines are written.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var saved = new AppSettings(Path.Combine(folder, "Hornet.xml"))
                {
                    EnableJetSeat = false, Slider_1_1 = 12.5, UdpRetransmitPort = 30001, SelectedAudioDeviceId = "device-7", SelectedMaxAudioChannels = 4
                };
                // The preset name is the file name without its folder or extension, so Hornet.xml
                // gives Hornet.
                Assert.Equal("Hornet", saved.PresetName);
                Assert.True(saved.SaveToFile());
                // 12.5 is written as 12,5, so numbers go to the file in the current culture.
                // Reading the file back under that same culture must still give 12.5.
                Assert.Contains("12,5", File.ReadAllText(saved.PathToFile));

                // These four are blanked first, so the last assert proves that their values came
                // from the file and not from defaults set at construction.
                var read = new AppSettings(saved.PathToFile) { Prst1 = "", Prst2 = "", Prst3 = "", Network = "" };
                Assert.True(read.ReadFromFile());
                Assert.False(read.EnableJetSeat);
                Assert.Equal(12.5, read.Slider_1_1);
                Assert.Equal(30001, read.UdpRetransmitPort);
                Assert.Equal("device-7", read.SelectedAudioDeviceId);
                Assert.Equal(4, read.SelectedMaxAudioChannels);
                Assert.Equal(new[] { saved.Prst1, saved.Prst2, saved.Prst3, saved.Network }, new[] { read.Prst1, read.Prst2, read.Prst3, read.Network });
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void MissingEntriesTakeTheirFallbacksAndChannelsAreCapped()
        {
            string file = Path.Combine(folder, "few.xml");
            // Only the channel entry is present, at 8. The read caps it to 6, and every other
            // property checked gets its fallback in place of the value set beforehand.
            File.WriteAllText(file, "<App_Settings><Selected_Max_Audio_Channels Number=\"8\" /></App_Settings>");
            var settings = new AppSettings(file)
            {
                Slider_MPP_1_3 = 5, UdpRetransmitIpAddr = "", UdpRetransmitPort = 1, G_ForceDZnegative = 0, G_ForceDZpositive = 0, EnableCompressor = true
            };
            Assert.True(settings.ReadFromFile());
            Assert.Equal(6, settings.SelectedMaxAudioChannels);
            Assert.Equal(0.1, settings.Slider_MPP_1_3);
            Assert.Equal("127.0.0.1", settings.UdpRetransmitIpAddr);
            Assert.Equal(29999, settings.UdpRetransmitPort);
            Assert.Equal(-0.05, settings.G_ForceDZnegative);
            Assert.Equal(1.05, settings.G_ForceDZpositive);
            // EnableCompressor was true before the read and must still be true after it, though
            // the file does not name it.
            Assert.True(settings.EnableCompressor);
        }

        [Fact]
        public void AFailedSaveLeavesTheOldPreset()
        {
            var settings = new AppSettings(Path.Combine(folder, "kept.xml")) { Slider_1_1 = 3 };
            Assert.True(settings.SaveToFile());
            settings.Slider_1_1 = 9;
            // A null Network makes SaveToFile throw an ArgumentException or a subclass of it. The
            // file from the first save, with Slider_1_1 at 3, must still read back.
            settings.Network = null;
            Assert.ThrowsAny<System.ArgumentException>(() => settings.SaveToFile());
            var read = new AppSettings(settings.PathToFile);
            Assert.True(read.ReadFromFile());
            Assert.Equal(3, read.Slider_1_1);
        }

        [Fact]
        public void MalformedFileGivesFalseAndChangesNothing()
        {
            string file = Path.Combine(folder, "bad.xml");
            // The XML breaks off inside a second element. Even the complete Slider_1_1 entry
            // before that point must not be applied, so the value stays 7.
            File.WriteAllText(file, "<App_Settings><Slider_1_1 Value=\"3\" /><Slider_0_1");
            var settings = new AppSettings(file) { Slider_1_1 = 7 };
            Assert.False(settings.ReadFromFile());
            Assert.Equal(7, settings.Slider_1_1);
        }

        [Fact]
        public void InvertedRollRaisesPropertyChangedOnlyWhenItChanges()
        {
            var settings = new AppSettings(Path.Combine(folder, "roll.xml"));
            var changed = new List<string>();
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            settings.G_ForceInvertedRoll = true;
            // Setting the same value again raises nothing. Setting Slider_1_1, saving and reading
            // raise nothing either, since the read restores the same true. The list must hold
            // exactly one name.
            settings.G_ForceInvertedRoll = true;
            settings.Slider_1_1 = 3;
            Assert.True(settings.SaveToFile());
            Assert.True(settings.ReadFromFile());
            Assert.Equal(new[] { "G_ForceInvertedRoll" }, changed);
        }

        [Fact]
        public void ShippedPresetsStandInTheLauncherFolderAndRead()
        {
            foreach (string preset in new[] { "Preset1.xml", "WTApreset.xml" })
                Assert.True(new AppSettings(Path.Combine(DeviceStandIn.Root, "WelmeTix", "bin", "Debug", "net48", preset)).ReadFromFile(), preset);
        }
    }
}
