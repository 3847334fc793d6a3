using System.IO;
using WelmeTix;
using Xunit;

namespace Suite.Tests
{
    public class LauncherSettingsTests
    {
        [Fact]
        public void EveryOptionSavedIsReadBack()
        {
            string file = Path.GetTempFileName();
            var saved = new LauncherSettings(file)
            {
                EnableLogging = false, StartHidden = true, RunAs = true,
                Falcon_BMSpresetFile = "a.xml", Aerofly_FS_2presetFile = "b.xml", War_Thunder_Aviation_presetFile = "c.xml",
                IL2_Great_Battles_presetFile = "d.xml", Condor_2_presetFile = "e.xml"
            };
            Assert.True(saved.SaveToFile());

            var read = new LauncherSettings(file);
            Assert.True(read.ReadFromFile());
            Assert.False(read.EnableLogging);
            Assert.True(read.StartHidden);
            Assert.True(read.RunAs);
            Assert.Equal(new[] { "a.xml", "b.xml", "c.xml", "d.xml", "e.xml" },
                new[] { read.Falcon_BMSpresetFile, read.Aerofly_FS_2presetFile, read.War_Thunder_Aviation_presetFile, read.IL2_Great_Battles_presetFile, read.Condor_2_presetFile });
        }

        [Fact]
        public void MissingFileGivesFalseAndKeepsDefaults()
        {
            var settings = new LauncherSettings(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Assert.False(settings.ReadFromFile());
            Assert.True(settings.EnableLogging);
            Assert.False(settings.StartHidden);
            Assert.Equal("Condor_2.xml", settings.Condor_2_presetFile);
        }
    }
}
