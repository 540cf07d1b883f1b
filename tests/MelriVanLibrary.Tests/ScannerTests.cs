/*
 * Runs CFFontScanner over copied test fonts and checks how it groups files into families and what
 * it reports as progress. It also checks how families Windows already has differ from scanned
 * ones, and that the next scan drops the earlier scan's families. The last tests check regrouping
 * when maplevel changes, and sorting and finding on AllFontFamilies through IBindingList.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace MelriVanLibrary.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void ScanGroupsFilesIntoFamilies()
        {
            string folder = TestFonts.NewFolder();
            // These fonts sit in a subfolder, so the scan has to go through subfolders to find
            // them.
            TestFonts.Copy(TestFonts.DejaVu + "DejaVuSans.ttf", Path.Combine(folder, "sub"));
            TestFonts.Copy(TestFonts.DejaVu + "DejaVuSans-Bold.ttf", Path.Combine(folder, "sub"));
            TestFonts.Copy(TestFonts.DejaVu + "DejaVuSerifCondensed.ttf", Path.Combine(folder, "sub"));
            TestFonts.Copy(TestFonts.UrwType1 + "NimbusSans-Regular.t1", folder, "NimbusSans-Regular.pfb");
            TestFonts.Copy(TestFonts.UrwType1 + "NimbusSans-Regular.t1", folder, "NimbusSans-Regular.pfm");

            List<CFFontScanner.SCANTYPE> progress = new List<CFFontScanner.SCANTYPE>();
            // The callback receives each progress step, and only the kinds of step are kept.
            TestFonts.Scanner.Scan(delegate(CFFontScanner.SCANTYPE stype, int count) { progress.Add(stype); },
                new StringCollection { folder }, true);

            Assert.Contains(CFFontScanner.SCANTYPE.WindowsEnumeration, progress);
            Assert.Contains(CFFontScanner.SCANTYPE.PopulatingFontInfo, progress);

            CFFontFamily sans = TestFonts.Family("dejavu sans");
            // The regular and bold files share one family, and files are compared by name.
            Assert.Equal(new[] { "DejaVuSans-Bold.ttf", "DejaVuSans.ttf" }, TestFonts.Files(sans));
            // At the default maplevel, the condensed serif face joins the plain serif family.
            Assert.Equal(new[] { "DejaVuSerifCondensed.ttf" }, TestFonts.Files(TestFonts.Family("dejavu serif")));
            Assert.False(sans.active);
            // Scanned fonts are loaded for the session (tempactive) but are not active, because no
            // config lists them.
            Assert.All(sans.fonts.Where(f => f.Filename != ""), f => Assert.True(f.tempactive));

            CFFont type1 = TestFonts.Family("nimbus sans").fonts.Single(f => f.Filename != "");
            // A pfm/pfb pair is one font, and its SecondaryFilename is the .pfb.
            Assert.Equal("NimbusSans-Regular.pfb", Path.GetFileName(type1.SecondaryFilename));

            // A family Windows already has counts as active, its Windows font isn't temporarily
            // loaded, and it has exactly one entry without a file.
            CFFontFamily windows = TestFonts.Family("dejavu sans mono");
            Assert.True(windows.active);
            Assert.Contains(windows.fonts, f => f.isWindowsFont && !f.tempactive);
            Assert.Single(windows.fonts, f => f.Filename == "");

            // the next full scan unloads this scan's fonts, Type 1 pairs included
            TestFonts.ScanCopies();
            Assert.Null(TestFonts.Family("nimbus sans"));
            Assert.Null(TestFonts.Family("dejavu sans"));
        }

        [Fact]
        public void RemapFollowsMapLevel()
        {
            TestFonts.ScanCopies(TestFonts.Quicksand + "Quicksand-Regular.ttf", TestFonts.Quicksand + "Quicksand-Light.ttf");
            // At level 2 the Light face merges into the regular family, so no separate family
            // exists.
            Assert.Null(TestFonts.Family("quicksand light"));
            Assert.Equal(2, TestFonts.Files(TestFonts.Family("quicksand")).Length);

            try
            {
                CFFontFamily.maplevel = 1;
                // RemapExistingFonts regroups the families already found without a new scan. At
                // level 1 the Light face gets its own family, while the Windows families stay
                // active.
                TestFonts.Scanner.RemapExistingFonts();
                Assert.Equal(new[] { "Quicksand-Light.ttf" }, TestFonts.Files(TestFonts.Family("quicksand light")));
                Assert.True(TestFonts.Family("dejavu sans mono").active);
                Assert.Equal(new[] { "Quicksand-Regular.ttf" }, TestFonts.Files(TestFonts.Family("quicksand")));
            }
            finally
            {
                CFFontFamily.maplevel = 2;
            }
        }

        [Fact]
        public void FamiliesSortAndFind()
        {
            TestFonts.ScanCopies(TestFonts.Urw + "URWGothic-Book.otf", TestFonts.Urw + "NimbusMonoPS-Regular.otf");
            // ApplySort and Find are called through IBindingList because the Core overrides are
            // protected.
            IBindingList list = CFFontScanner.AllFontFamilies;
            PropertyDescriptor name = TypeDescriptor.GetProperties(typeof(CFFontFamily))["FamilyName"];

            list.ApplySort(name, ListSortDirection.Ascending);
            List<CFFontFamily> sorted = CFFontScanner.AllFontFamilies.ToList();
            Assert.True(sorted.Count >= 3);
            // Ascending order by FamilyName must agree with the families' own ordering under
            // OrderBy.
            Assert.Equal(sorted.OrderBy(f => f).ToList(), sorted);

            list.ApplySort(name, ListSortDirection.Descending);
            // Descending order gives exactly the reverse.
            Assert.Equal(sorted.AsEnumerable().Reverse(), CFFontScanner.AllFontFamilies);
            Assert.True(list.IsSorted);

            // Find compares the property value with the key and returns the first matching index,
            // or -1.
            int index = list.Find(name, "URW Gothic");
            Assert.Equal("URW Gothic", CFFontScanner.AllFontFamilies[index].FamilyName);
            Assert.Equal(-1, list.Find(name, "No Such Family"));
        }
    }
}
