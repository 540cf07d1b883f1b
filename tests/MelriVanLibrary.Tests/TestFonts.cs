/*
 * Test helpers that copy installed font files into new temporary folders, scan them with one
 * shared scanner, then look up a family and its file names. Family reads the static
 * CFFontScanner.AllFontFamilies, so it sees whatever earlier scans in the process left there.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using MelriVanLibrary;
using Xunit;

// The library keeps its font table, registry and configuration per process and machine: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelriVanLibrary.Tests
{
    // Font files from Debian's font packages, copied into new folders; run through stubs/winenv.sh.
    static class TestFonts
    {
        public static readonly CFFontScanner Scanner = new CFFontScanner();
        public const string DejaVu = "/usr/share/fonts/truetype/dejavu/";
        public const string Quicksand = "/usr/share/fonts/truetype/quicksand/";
        public const string Urw = "/usr/share/fonts/opentype/urw-base35/";
        public const string UrwType1 = "/usr/share/fonts/type1/urw-base35/";

        public static string NewFolder()
        {
            // A random name gives each call its own folder, and nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Copy(string source, string folder, string name = null)
        {
            // name may contain subfolders, hence creating the target's parent first. File.Copy
            // throws if the target already exists.
            string target = Path.Combine(folder, name ?? Path.GetFileName(source));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target);
            return target;
        }

        public static void Scan(params string[] folders)
        {
            StringCollection scanfolders = new StringCollection();
            scanfolders.AddRange(folders);
            // The empty delegate ignores the scanner's callback.
            Scanner.Scan(delegate { }, scanfolders, true);
        }

        // copies the font files into a new folder and scans it
        public static void ScanCopies(params string[] sources)
        {
            string folder = NewFolder();
            foreach (string source in sources) Copy(source, folder);
            Scan(folder);
        }

        public static CFFontFamily Family(string guess)
        {
            // Returns null when no family matches, and the first one when several do.
            return CFFontScanner.AllFontFamilies.FirstOrDefault(f => f.FamilyNameGuess == guess);
        }

        public static string[] Files(CFFontFamily family)
        {
            // Ordinal order is case-sensitive, so "Z.ttf" sorts before "a.ttf".
            return family.fonts.Where(f => !string.IsNullOrEmpty(f.Filename)).Select(f => Path.GetFileName(f.Filename)).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }
}
