/*
 * Walks AddOrUpdatePlugin through four cases: no simulator folder, first install, an unchanged
 * rerun and a changed plugin. After each case it checks the installed file and the messages sent
 * through the static log event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeTix;
using Xunit;

namespace Suite.Tests
{
    public class PluginManagerTests
    {
        [Fact]
        public void PluginIsCopiedWhenAbsentOrDifferentAndLogged()
        {
            // The plugin ships in the program's folder; the working directory is elsewhere.
            string plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
            string plugin = Path.Combine(Directory.CreateDirectory(plugins).FullName, "AFS2-SyvaNor-Wings.dll");
            File.WriteAllText(plugin, "first");
            string program = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string simulator = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Aerofly FS 2", "external_dll");
            string installed = Path.Combine(simulator, "AFS2-SyvaNor-Wings.dll");
            var log = new List<string>();
            TransferString logged = (text, forced, colour) => log.Add(text);
            PluginManager.AddToLog_PM += logged;
            string directory = Environment.CurrentDirectory;
            // The working directory is process-wide, so it is restored in the finally block.
            Environment.CurrentDirectory = program;
            try
            {
                new PluginManager().AddOrUpdatePlugin();
                Assert.False(File.Exists(installed));
                // Without the simulator's external_dll folder, nothing is copied and nothing is
                // logged.
                Assert.Empty(log);

                Directory.CreateDirectory(simulator);
                new PluginManager().AddOrUpdatePlugin();
                Assert.Equal("first", File.ReadAllText(installed));
                Assert.StartsWith("Aerofly FS 2 plugin added", Assert.Single(log));

                new PluginManager().AddOrUpdatePlugin();
                // Identical content is not reported again, so the log still holds one entry.
                Assert.Single(log);

                File.WriteAllText(plugin, "second");
                new PluginManager().AddOrUpdatePlugin();
                Assert.Equal("second", File.ReadAllText(installed));
                // Changing the plugin's bytes makes the next call overwrite the installed copy and
                // log an update.
                Assert.StartsWith("Aerofly FS 2 plugin updated", log[1]);
                // Md5HashString gives null for a file that does not exist.
                Assert.Null(PluginManager.Md5HashString(Path.Combine(program, "missing.dll")));
            }
            finally
            {
                Environment.CurrentDirectory = directory;
                PluginManager.AddToLog_PM -= logged;
                // This removes the whole simulator folder under My Documents, not only
                // external_dll.
                Directory.Delete(Path.GetDirectoryName(simulator), true);
                Directory.Delete(plugins, true);
            }
        }
    }
}
