/*
 * Checks how a CFFontFamily changes Windows and the configuration. Activation is recorded in the
 * config file and survives a rescan. Installing copies files into %windir%\Fonts and adds a value
 * under the Fonts registry key, and uninstalling and deleting undo this. Each test scans copies of
 * test fonts and reads the registry directly to check the result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace MelriVanLibrary.Tests
{
    public class FamilyTests
    {
        /// <summary>
        /// Returns null when the value doesn't exist, which the uninstall and delete tests rely on.
        /// </summary>
        static object RegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"))
            {
                return key.GetValue(name);
            }
        }

        static string WindowsFonts(string file)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("windir"), "Fonts", file);
        }

        /// <summary>
        /// Scans copies of the source and looks the family up by its lowercase guessed name.
        /// </summary>
        static CFFontFamily ScanOne(string source, string guess)
        {
            TestFonts.ScanCopies(source);
            return TestFonts.Family(guess);
        }

        [Fact]
        public void ActivateAndDeactivate()
        {
            CFFontFamily family = ScanOne(TestFonts.Urw + "NimbusRoman-Regular.otf", "nimbus roman");
            // Entries with an empty Filename come from Windows enumeration, so Single requires
            // exactly one font backed by a file.
            string file = family.fonts.Single(f => f.Filename != "").Filename;
            Assert.False(family.active);

            family.active = true;
            // Setting active writes the file path to the activefonts list at once, and the rescan
            // then reports the family active from that list.
            Assert.Contains(file, new CFXMLConfig().ReadConfiguration().activefonts);
            TestFonts.Scan(Path.GetDirectoryName(file));
            family = TestFonts.Family("nimbus roman");
            Assert.True(family.active);

            family.active = false;
            Assert.DoesNotContain(file, new CFXMLConfig().ReadConfiguration().activefonts);
            TestFonts.Scan(Path.GetDirectoryName(file));
            Assert.False(TestFonts.Family("nimbus roman").active);
        }

        [Fact]
        public void InstallIntoWindows()
        {
            CFFontFamily family = ScanOne(TestFonts.Urw + "C059-Roman.otf", "c059");
            Assert.False(family.installed);

            family.installed = true;
            Assert.True(File.Exists(WindowsFonts("C059-Roman.otf")));
            // The registry value is the bare file name, and the value name is the family followed
            // by " (TrueType)", even for an .otf file.
            Assert.Equal("C059-Roman.otf", RegistryValue("C059 (TrueType)"));
            // A second install finds the font already present and reports ALREADY_INSTALLED
            // instead of copying it again.
            Assert.Equal(CFFontFamily.INSTALLRESULT.ALREADY_INSTALLED, family.InstallFont(true));

            CFFont font = family.fonts.Single(f => f.Filename != "");
            font.installed = false;
            // UpdateInstalled recomputes the flag from the system, so it overwrites the false set
            // just above.
            font.UpdateInstalled();
            Assert.True(font.installed);
            Assert.Equal("C059 (TrueType)", CFFont.Family2RegistryName(font));
            family.PopulateFontInfo(true, true);
            Assert.True(family.installed);
            // Each added style goes into the registry name between the family and the type, first
            // Bold, then Bold Italic.
            font.FontStyles.Add(FontStyle.Bold);
            Assert.Equal("C059 Bold (TrueType)", CFFont.Family2RegistryName(font));
            font.FontStyles.Add(FontStyle.Italic);
            Assert.Equal("C059 Bold Italic (TrueType)", CFFont.Family2RegistryName(font));

            // its first file installed already, the family's other files are installed too
            string folder = ScanOne(TestFonts.Urw + "URWGothic-Demi.otf", "urw gothic").Folder;
            TestFonts.Family("urw gothic").installed = true;
            // The same Type 1 data is copied under .pfb and .pfm names so that the scanner sees a
            // pair.
            TestFonts.Copy(TestFonts.UrwType1 + "URWGothic-Book.t1", folder, "urwgothic-book.pfb");
            TestFonts.Copy(TestFonts.UrwType1 + "URWGothic-Book.t1", folder, "urwgothic-book.pfm");
            TestFonts.Scan(folder);
            family = TestFonts.Family("urw gothic");
            family.installed = true;
            // A Type 1 pair is registered as "pfm|pfb" under a name ending in " (Type 1)".
            Assert.Equal("urwgothic-book.pfm|urwgothic-book.pfb", RegistryValue("URW Gothic (Type 1)"));
            Assert.All(family.fonts.Where(f => f.Filename != ""), f => Assert.True(f.installed));
        }

        [Fact]
        public void UninstallFromWindows()
        {
            string folder = TestFonts.NewFolder();
            TestFonts.Copy(TestFonts.UrwType1 + "P052-Roman.t1", folder, "p052.pfb");
            TestFonts.Copy(TestFonts.UrwType1 + "P052-Roman.t1", folder, "p052.pfm");
            TestFonts.Scan(folder);
            CFFontFamily family = TestFonts.Family("p052");
            // A fresh Type 1 pair installs with SUCCESS.
            Assert.Equal(CFFontFamily.INSTALLRESULT.SUCCESS, family.InstallFont(true));
            Assert.Equal("p052.pfm|p052.pfb", RegistryValue("P052 (Type 1)"));

            family.installed = false;
            // Clearing installed removes the registry value at once, and the PopulateFontInfo
            // reread below confirms that no font of the family counts as installed.
            Assert.Null(RegistryValue("P052 (Type 1)"));
            Assert.False(family.installed);
            family.PopulateFontInfo(true, true);
            Assert.False(family.installed);
            Assert.DoesNotContain(TestFonts.Family("p052").fonts, f => f.installed);

            // no longer loaded for the session: a new scan finds the pair inactive
            TestFonts.Scan(folder);
            Assert.False(TestFonts.Family("p052").active);
        }

        [Fact]
        public void DeleteFontFiles()
        {
            CFFontFamily family = ScanOne(TestFonts.Urw + "Z003-MediumItalic.otf", "z003");
            string file = family.fonts.Single(f => f.Filename != "").Filename;
            family.active = true;
            family.InstallFont(true);
            Assert.NotNull(RegistryValue("Z003 (TrueType)"));

            // DeleteFont removes the file, the registry value, the activefonts entry and the
            // family's entries that are backed by files.
            Assert.Equal(CFFontFamily.INSTALLRESULT.SUCCESS, CFFontFamily.DeleteFont(family));
            Assert.False(File.Exists(file));
            Assert.Null(RegistryValue("Z003 (TrueType)"));
            Assert.DoesNotContain(file, new CFXMLConfig().ReadConfiguration().activefonts);
            Assert.DoesNotContain(family.fonts, f => f.Filename != "");
        }
    }
}
