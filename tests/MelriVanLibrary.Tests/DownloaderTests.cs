/*
 * Runs PackageDownloader against the download site reached through the proxy. Each test queues a
 * kind of package, waits for its events, then checks what landed in the temp installer folder.
 * Every download raises DownloadFontEvent twice, so the static counter shows when a queued
 * download has ended. The tests cover plain and session zips, a single file, a zip that only
 * succeeds on retry, an installer executable handed on by InstallQueue, and GetCAFontPackage.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using LanriLio;
using Xunit;

namespace MelriVanLibrary.Tests
{
    // The download site is stubs/DownloadSite, serving $DOWNLOAD_SITE through http_proxy (stubs/winenv.sh).
    public class DownloaderTests
    {
        static readonly string Site = Environment.GetEnvironmentVariable("DOWNLOAD_SITE");
        static readonly string Installer = Path.Combine(Path.GetTempPath(), "MelriVanInstaller");
        /// <summary>
        /// Shared by every test in the class and changed from whichever thread raises the event,
        /// hence the Interlocked increment.
        /// </summary>
        static int events = 0;

        /// <summary>
        /// Registering in the static constructor adds exactly one handler, however many test
        /// instances are created.
        /// </summary>
        static DownloaderTests()
        {
            PackageDownloader.DownloadFontEvent += delegate(int ready, int total)
            {
                Interlocked.Increment(ref events);
            };
        }

        /// <summary>
        /// Puts each font at the root of the archive and writes the archive under the site folder,
        /// first creating subfolders such as session/.
        /// </summary>
        static void Zip(string name, params string[] fonts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Site, name)));
            using (ZipFile zip = new ZipFile())
            {
                foreach (string font in fonts) zip.AddFile(font, "");
                zip.Save(Path.Combine(Site, name));
            }
        }

        // queue a download and wait for the event that reports it finished
        static void Download(PackageDownloader.DL_TYPE type, string friendlyName, string url, string browserUrl = "")
        {
            // Each download raises two events, so with 10 already counted the call waits for 12.
            int expected = events + 2;
            PackageDownloader.AddToQueue(type, friendlyName, url, browserUrl);
            // Polls for at most 600 × 100 ms, about a minute. The exact equality that follows also
            // fails if extra events arrive.
            for (int i = 0; i < 600 && events < expected; i++) Thread.Sleep(100);
            Assert.Equal(expected, events);
        }

        [Fact]
        public void DownloadPackages()
        {
            Zip("symbols.zip", TestFonts.Urw + "StandardSymbolsPS.otf");
            Download(PackageDownloader.DL_TYPE.ZIP, "Symbols", "http://fonts.example/symbols.zip");
            // The friendly name becomes the folder name under the installer folder.
            Assert.True(File.Exists(Path.Combine(Installer, "Symbols", "StandardSymbolsPS.otf")));

            Zip("dingbats.zip", TestFonts.Urw + "D050000L.otf");
            Download(PackageDownloader.DL_TYPE.ZIP, string.Empty, "http://fonts.example/dingbats.zip");
            // With no friendly name, the expected folder is named after the font inside the zip,
            // not after the zip.
            Assert.True(File.Exists(Path.Combine(Installer, "D050000L", "D050000L.otf")));

            Zip("session/sans.zip", TestFonts.Urw + "NimbusSansNarrow-Regular.otf");
            File.WriteAllText(Path.Combine(Site, "fonts.html"), "<html></html>");
            // The browser page is fetched first so that the site's session cookie goes with the
            // request for the zip under session/.
            Download(PackageDownloader.DL_TYPE.SESSIONZIP, "Narrow", "http://fonts.example/session/sans.zip", "http://fonts.example/fonts.html");
            Assert.True(File.Exists(Path.Combine(Installer, "Narrow", "NimbusSansNarrow-Regular.otf")));

            int ready = PackageDownloader.CountReady();
            Download(PackageDownloader.DL_TYPE.SINGLEFILE, "Single", "http://fonts.example/single.otf");
            // A single file counts as one more ready download but unpacks into no folder.
            Assert.Equal(ready + 1, PackageDownloader.CountReady());
            Assert.False(Directory.Exists(Path.Combine(Installer, "Single")));
        }

        [Fact]
        public void SessionZipNeedsItsPage()
        {
            Zip("session/narrowbold.zip", TestFonts.Urw + "NimbusSansNarrow-Bold.otf");
            Download(PackageDownloader.DL_TYPE.ZIP, "NarrowBold", "http://fonts.example/session/narrowbold.zip");
            // Queued as a plain ZIP, the page is never loaded, so the site answers 403 and nothing
            // is unpacked.
            Assert.False(Directory.Exists(Path.Combine(Installer, "NarrowBold")));
        }

        [Fact]
        public void InstallQueueHandsFoldersToInstaller()
        {
            File.Copy("CAFontInstaller.exe", Path.Combine(Site, "setup.exe"), true);
            // the zip is on the site only after the first try has failed: the retry gets it
            new Thread(delegate()
            {
                Thread.Sleep(1000);
                Zip("bookman.zip", TestFonts.Urw + "URWBookman-Light.otf", TestFonts.Urw + "URWBookman-Demi.otf");
            }).Start();
            Download(PackageDownloader.DL_TYPE.ZIP, "Bookman", "http://fonts.example/bookman.zip");
            Download(PackageDownloader.DL_TYPE.EXE, "Setup", "http://fonts.example/setup.exe");

            // InstallQueue hands the unpacked folders over and reports them for scanning. Single
            // throws unless exactly one folder matches.
            PackageDownloader.INSTALLRESULT result = PackageDownloader.InstallQueue();
            Assert.True(result.DoFullScan);
            string bookman = result.FoldersToScan.Cast<string>().Single(f => f.EndsWith("Bookman"));
            Assert.Equal(2, Directory.GetFiles(bookman).Length);

            TestFonts.Scan(bookman);
            // Both weights must end up in one family, listed by file name.
            Assert.Equal(new[] { "URWBookman-Demi.otf", "URWBookman-Light.otf" }, TestFonts.Files(TestFonts.Family("urw bookman")));
        }

        [Fact]
        public void GetCAFontPackageRunsIt()
        {
            string log = Path.Combine(Path.GetTempPath(), "CAFontInstaller.log");
            File.Copy("CAFontInstaller.exe", Path.Combine(Site, "LanriLioFonts.exe"), true);
            // The installer appends one log line per run, so the line count measures runs, and a
            // missing log counts as none.
            int runs = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            Assert.True(PackageDownloader.GetCAFontPackage("LanriLioFonts.exe"));
            Assert.Equal(runs + 1, File.ReadAllLines(log).Length);
            // A package the site doesn't have gives false.
            Assert.False(PackageDownloader.GetCAFontPackage("NoSuchPackage.exe"));
        }
    }
}
