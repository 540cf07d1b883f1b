// The host application's part: download the font packages given as URLs, install them,
// scan the given folders and the installed packages, and print the font families found.
using System;
using System.Collections.Specialized;
using System.Threading;
using LanriLio;
using MelriVanLibrary;

namespace FontExample
{
    class Program
    {
        static void Main(string[] args)
        {
            StringCollection folders = new StringCollection();
            int queued = 0, events = 0, downloads = 0;
            PackageDownloader.DownloadFontEvent += delegate(int ready, int total)
            {
                Console.WriteLine("Downloaded " + ready + "/" + total);
                events++;
                downloads = total;
            };
            foreach (string arg in args)
            {
                if (arg.StartsWith("http://") || arg.StartsWith("https://"))
                {
                    PackageDownloader.AddToQueue(PackageDownloader.DL_TYPE.ZIP, string.Empty, arg, string.Empty);
                    queued++;
                }
                else
                {
                    folders.Add(arg);
                }
            }
            if (queued > 0)
            {
                // each download raises the event once when queued (a repeated URL isn't) and once when it ends, failed or not
                while (events < 2 * downloads)
                {
                    Thread.Sleep(100);
                }
                foreach (string folder in PackageDownloader.InstallQueue().FoldersToScan)
                {
                    folders.Add(folder);
                }
            }

            CFFontScanner scanner = new CFFontScanner();
            string progress = string.Empty;
            scanner.Scan(delegate(CFFontScanner.SCANTYPE stype, int count)
            {
                if (progress.Equals(stype + ": " + count)) return;
                progress = stype + ": " + count;
                Console.WriteLine(progress);
            }, folders, true);

            foreach (CFFontFamily family in CFFontScanner.AllFontFamilies)
            {
                Console.WriteLine(family.FamilyName + " (active: " + family.active + ", installed: " + family.installed + ")");
                foreach (CFFont font in family.fonts)
                {
                    if (!string.IsNullOrEmpty(font.Filename)) Console.WriteLine("    " + font.Filename + " " + font.SecondaryFilename);
                }
            }
        }
    }
}
