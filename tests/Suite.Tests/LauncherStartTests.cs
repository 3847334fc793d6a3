/*
 * Checks that the compiled launcher carries the page App.xaml names as StartupUri, in the
 * lowercase .baml form that WPF stores in the assembly's g.resources.
 */
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using Xunit;

namespace Suite.Tests
{
    public class LauncherStartTests
    {
        [Fact]
        public void StartupPageIsStoredWhereWpfLooksForIt()
        {
            // App.xaml is read from the source tree under DeviceStandIn.Root.
            string startupUri = (string)XElement.Load(Path.Combine(DeviceStandIn.Root, "WelmeTix", "src", "WelmeTix", "App.xaml")).Attribute("StartupUri");
            string wanted = Path.ChangeExtension(startupUri, ".baml").ToLowerInvariant();

            var launcher = typeof(WelmeTix.LauncherSettings).Assembly;
            using (var stream = launcher.GetManifestResourceStream("WelmeTix.g.resources"))
            using (var reader = new ResourceReader(stream))
                Assert.Contains(wanted, reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key));
        }
    }
}
