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
            TestFonts.Copy(TestFonts.DejaVu + "DejaVuSans.ttf", Path.Combine(folder, "sub"));
            TestFonts.Copy(TestFonts.DejaVu + "DejaVuSans-Bold.ttf", Path.Combine(folder, "sub"));
            TestFonts.Copy(TestFonts.UrwType1 + "NimbusSans-Regular.t1", folder, "NimbusSans-Regular.pfb");
            TestFonts.Copy(TestFonts.UrwType1 + "NimbusSans-Regular.t1", folder, "NimbusSans-Regular.pfm");

            List<CFFontScanner.SCANTYPE> progress = new List<CFFontScanner.SCANTYPE>();
            TestFonts.Scanner.Scan(delegate(CFFontScanner.SCANTYPE stype, int count) { progress.Add(stype); },
                new StringCollection { folder }, true);

            Assert.Contains(CFFontScanner.SCANTYPE.WindowsEnumeration, progress);
            Assert.Contains(CFFontScanner.SCANTYPE.PopulatingFontInfo, progress);

            CFFontFamily sans = TestFonts.Family("dejavu sans");
            Assert.Equal(new[] { "DejaVuSans-Bold.ttf", "DejaVuSans.ttf" }, TestFonts.Files(sans));
            Assert.False(sans.active);
            Assert.All(sans.fonts.Where(f => f.Filename != ""), f => Assert.True(f.tempactive));

            CFFont type1 = TestFonts.Family("nimbus sans").fonts.Single(f => f.Filename != "");
            Assert.Equal("NimbusSans-Regular.pfb", Path.GetFileName(type1.SecondaryFilename));

            CFFontFamily windows = TestFonts.Family("dejavu sans mono");
            Assert.True(windows.active);
            Assert.Contains(windows.fonts, f => f.isWindowsFont && !f.tempactive);
        }

        [Fact]
        public void RemapFollowsMapLevel()
        {
            TestFonts.ScanCopies(TestFonts.DejaVu + "DejaVuSans.ttf", TestFonts.DejaVu + "DejaVuSans-ExtraLight.ttf");
            Assert.Null(TestFonts.Family("dejavu sans light"));
            Assert.Equal(2, TestFonts.Files(TestFonts.Family("dejavu sans")).Length);

            try
            {
                CFFontFamily.maplevel = 1;
                TestFonts.Scanner.RemapExistingFonts();
                Assert.NotNull(TestFonts.Family("dejavu sans light"));
                Assert.True(TestFonts.Family("dejavu sans mono").active);
                Assert.Equal(2, TestFonts.Files(TestFonts.Family("dejavu sans")).Length);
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
            IBindingList list = CFFontScanner.AllFontFamilies;
            PropertyDescriptor name = TypeDescriptor.GetProperties(typeof(CFFontFamily))["FamilyName"];

            list.ApplySort(name, ListSortDirection.Ascending);
            List<CFFontFamily> sorted = CFFontScanner.AllFontFamilies.ToList();
            Assert.True(sorted.Count >= 3);
            Assert.Equal(sorted.OrderBy(f => f).ToList(), sorted);

            list.ApplySort(name, ListSortDirection.Descending);
            Assert.Equal(sorted.AsEnumerable().Reverse(), CFFontScanner.AllFontFamilies);
            Assert.True(list.IsSorted);

            int index = list.Find(name, "URW Gothic");
            Assert.Equal("URW Gothic", CFFontScanner.AllFontFamilies[index].FamilyName);
            Assert.Equal(-1, list.Find(name, "No Such Family"));
        }
    }
}
