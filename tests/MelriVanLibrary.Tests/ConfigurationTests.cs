/*
 * Checks that CFXMLConfig stores its active and deactivated font lists in the XML file: a second
 * instance reading the same file sees the changes. The expected result shows that path matching
 * ignores case, since removing the lowercase spelling leaves neither a.ttf entry. A Type 1 pair
 * stays one "pfm|pfb" entry.
 */
using System.IO;
using Xunit;

namespace MelriVanLibrary.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void AddRemoveAndRead()
        {
            string file = Path.Combine(TestFonts.NewFolder(), "config.xml");
            CFXMLConfig config = new CFXMLConfig(file);
            Assert.Empty(config.ReadConfiguration().activefonts);

            config.Add("ActiveFont", @"C:\Fonts\a.ttf");
            config.Add("ActiveFont", @"c:\fonts\A.TTF");
            config.Add("ActiveFont", @"C:\Fonts\b.pfm|C:\Fonts\b.pfb");
            config.Add("DeactivatedFont", @"C:\Fonts\c.ttf");
            config.Remove("ActiveFont", @"c:\fonts\a.ttf");

            CFXMLConfig.CFCONFIG read = new CFXMLConfig(file).ReadConfiguration();
            Assert.Equal(new[] { @"C:\Fonts\b.pfm|C:\Fonts\b.pfb" }, read.activefonts);
            Assert.Equal(new[] { @"C:\Fonts\c.ttf" }, read.deactivatedfonts);
        }
    }
}
