using System;
using System.Collections.Generic;
using System.Diagnostics;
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
            string program = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string plugin = Path.Combine(Directory.CreateDirectory(Path.Combine(program, "plugins")).FullName, "AFS2-SyvaNor-Wings.dll");
            File.WriteAllText(plugin, "first");
            // Mono's File.Exists, unlike its other file calls, does not map the backslash of a
            // relative path (plugins\AFS2-...) even with MONO_IOMAP=all: a link under that literal
            // name lets the code's path be found as Windows finds it.
            Process.Start(new ProcessStartInfo("ln", "-s plugins/AFS2-SyvaNor-Wings.dll \"plugins\\AFS2-SyvaNor-Wings.dll\"") { UseShellExecute = false, WorkingDirectory = program }).WaitForExit();
            string simulator = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Aerofly FS 2", "external_dll");
            string installed = Path.Combine(simulator, "AFS2-SyvaNor-Wings.dll");
            var log = new List<string>();
            TransferString logged = (text, forced, colour) => log.Add(text);
            PluginManager.AddToLog_PM += logged;
            string directory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = program;
            try
            {
                new PluginManager().AddOrUpdatePlugin();
                Assert.False(File.Exists(installed));
                Assert.Empty(log);

                Directory.CreateDirectory(simulator);
                new PluginManager().AddOrUpdatePlugin();
                Assert.Equal("first", File.ReadAllText(installed));
                Assert.StartsWith("Aerofly FS 2 plugin added", Assert.Single(log));

                new PluginManager().AddOrUpdatePlugin();
                Assert.Single(log);

                File.WriteAllText(plugin, "second");
                new PluginManager().AddOrUpdatePlugin();
                Assert.Equal("second", File.ReadAllText(installed));
                Assert.StartsWith("Aerofly FS 2 plugin updated", log[1]);
                Assert.Null(PluginManager.Md5HashString(Path.Combine(program, "missing.dll")));
            }
            finally
            {
                Environment.CurrentDirectory = directory;
                PluginManager.AddToLog_PM -= logged;
                Directory.Delete(Path.GetDirectoryName(simulator), true);
            }
        }
    }
}
