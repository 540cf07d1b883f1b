/*
 * Covers name handling: the family-name guess at each maplevel, the AdobeFontNames prefix lookup,
 * identifying the name of TrueType, short-named and Type 1 files, and saving a bitmap as JPEG.
 * maplevel is static and shared, so the test that changes it restores the default of 2 in finally.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace MelriVanLibrary.Tests
{
    public class NamingTests
    {
        [Fact]
        public void FamilyNameGuessFollowsMapLevel()
        {
            // At the default level 2, a leading @ and style words such as Bold, Light or -Roman
            // are dropped and the rest is lowercased.
            Assert.Equal("ms gothic", CFFontFamily.CalculateMostLikelyFamilyName("@MS Gothic"));
            Assert.Equal("arial", CFFontFamily.CalculateMostLikelyFamilyName("Arial Bold"));
            Assert.Equal("helvetica", CFFontFamily.CalculateMostLikelyFamilyName("Helvetica-Roman"));
            Assert.Equal("futura", CFFontFamily.CalculateMostLikelyFamilyName("Futura Light"));
            try
            {
                CFFontFamily.maplevel = 1;
                // Level 1 keeps Light in the name.
                Assert.Equal("futura light", CFFontFamily.CalculateMostLikelyFamilyName("Futura Light"));
                CFFontFamily.maplevel = 0;
                // Level 0 only lowercases, keeping the @ and Bold.
                Assert.Equal("@arial bold", CFFontFamily.CalculateMostLikelyFamilyName("@Arial Bold"));
            }
            finally
            {
                CFFontFamily.maplevel = 2;
            }
        }

        [Fact]
        public void AdobePrefixFirstMatchWins()
        {
            // Names are eight characters padded with underscores. Where several entries could
            // match, the first one wins, and a name that matches none gives an empty string.
            Assert.Equal("ZapfDingbats", AdobeFontNames.FindNameByPrefix("ZD______"));
            Assert.Equal("Matura MT ScriptCapitals", AdobeFontNames.FindNameByPrefix("ZZSCC___"));
            Assert.Equal("Celestia Antiqua", AdobeFontNames.FindNameByPrefix("ZSB_____"));
            Assert.Equal(string.Empty, AdobeFontNames.FindNameByPrefix("NimbusSans-Regular"));
        }

        [Fact]
        public void IdentifyFontFiles()
        {
            string folder = TestFonts.NewFolder();
            // The guess is the lowercased family name.
            CFFont ttf = new CFFont(TestFonts.Copy(TestFonts.DejaVu + "DejaVuSerif-Bold.ttf", folder));
            ttf.PopulateFontInfo();
            Assert.Equal("DejaVu Serif", ttf.FontName);
            Assert.Equal("dejavu serif", ttf.FamilyNameGuess);

            string pfb = TestFonts.Copy(TestFonts.UrwType1 + "D050000L.t1", folder, "ZD______.PFB");
            // A Type 1 font is one CFFont given as "pfm|pfb". With a short file name, the expected
            // FontName is what FindNameByPrefix gives for that name.
            CFFont adobe = new CFFont(TestFonts.Copy(pfb, folder, "ZD______.PFM") + "|" + pfb);
            adobe.PopulateFontInfo();
            Assert.Equal("ZapfDingbats", adobe.FontName);

            pfb = TestFonts.Copy(TestFonts.UrwType1 + "NimbusSans-Regular.t1", folder, "NimbusSans-Regular.pfb");
            CFFont type1 = new CFFont(TestFonts.Copy(pfb, folder, "NimbusSans-Regular.pfm") + "|" + pfb);
            type1.PopulateFontInfo();
            // With a name that matches no prefix, the expected FontName is the family name stored
            // in the file.
            Assert.Equal("Nimbus Sans", type1.FontName);

            string junk = Path.Combine(folder, "junk.ttf");
            File.WriteAllText(junk, "no font here");
            CFFont nofont = new CFFont(junk);
            nofont.PopulateFontInfo();
            Assert.Equal(string.Empty, nofont.FontName);
            // A file that holds no font leaves an empty name and marks the font invalid.
            Assert.False(nofont.valid);
        }

        [Fact]
        public void SaveJPG100ToFileAndStream()
        {
            string file = Path.Combine(TestFonts.NewFolder(), "sample.jpg");
            using (Bitmap bmp = new Bitmap(16, 8))
            using (MemoryStream stream = new MemoryStream())
            {
                bmp.SetPixel(3, 3, Color.Red);
                bmp.SaveJPG100(file);
                bmp.SaveJPG100(stream);
                // The stream is rewound so that it is read from the start.
                stream.Position = 0;
                using (Image fromFile = Image.FromFile(file))
                using (Image fromStream = Image.FromStream(stream))
                {
                    Assert.Equal(ImageFormat.Jpeg, fromFile.RawFormat);
                    Assert.Equal(ImageFormat.Jpeg, fromStream.RawFormat);
                    Assert.Equal(new Size(16, 8), fromStream.Size);
                }
            }
        }
    }
}
