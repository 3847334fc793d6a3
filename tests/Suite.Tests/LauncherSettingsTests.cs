/*
 * Tests that launcher settings survive a save and a read, that an unreadable file is refused
 * without touching the defaults, and how bad or missing entries are handled.
 */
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
        public void MissingOrRootlessFileGivesFalseAndKeepsDefaults()
        {
            var settings = new LauncherSettings(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Assert.False(settings.ReadFromFile());
            // A comment alone leaves the document without a root element, and ReadFromFile answers
            // that with false instead of throwing.
            File.WriteAllText(settings.PathToFile, "<!-- no root -->");
            Assert.False(settings.ReadFromFile());
            // Both failed reads left the defaults in place: logging on, not hidden, and the
            // default preset name.
            Assert.True(settings.EnableLogging);
            Assert.False(settings.StartHidden);
            Assert.Equal("Condor_2.xml", settings.Condor_2_presetFile);
        }

        [Fact]
        public void BadOrMissingEntriesFallBack()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Launcher_Settings><Enable_Log Value=\"maybe\" /><Run_as_Administrator Value=\"maybe\" />" +
                "<Aerofly_FS_2_Preset_File Value=\"mine.xml\" /></Launcher_Settings>");
            var settings = new LauncherSettings(file) { EnableLogging = false, RunAs = true, Falcon_BMSpresetFile = "old.xml" };
            Assert.True(settings.ReadFromFile());
            // The unparseable value resets logging to on, even though it was switched off before
            // reading.
            Assert.True(settings.EnableLogging);
            Assert.True(settings.RunAs);
            // The entry absent from the file falls back to its default name rather than keeping
            // the value set before reading.
            Assert.Equal("Falcon_BMS.xml", settings.Falcon_BMSpresetFile);
            // Entries that are present are taken as written.
            Assert.Equal("mine.xml", settings.Aerofly_FS_2presetFile);
        }
    }
}
