/*
 * Downloads font archives and installer executables in the background, unpacks archives into
 * folders under the temp directory, and later hands the finished folders to an external installer
 * process. AddToQueue records each URL once in a shared static list and starts a BackgroundWorker
 * whose DoWork retries up to ten times, then writes its updated entry back into the list by URL.
 * Entries are structs, so each change must be copied back into the list; guarded list access locks
 * on the PackageDownloader type. Subscribers get the count of finished entries and the list length
 * after each add, each worker completion and each install pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Ionic.Zip;

namespace LanriLio
{
    public sealed class PackageDownloader
    {
        /// <summary>
        /// Combined handler chain behind DownloadFontEvent; it is invoked directly, and the add and
        /// remove accessors serialize changes with MethodImplOptions.Synchronized.
        /// </summary>
        private static DownloadFontDelegate downloadFontHandlers;
        /// <summary>
        /// Shared download list, created on first AddToQueue; entries are found by DownloadURL,
        /// which works as a key because each URL is added only once.
        /// </summary>
        private static List<DL_QUEUE_ENTRY> Queue;

        public static event DownloadFontDelegate DownloadFontEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                downloadFontHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                downloadFontHandlers -= value;
            }
        }

        private PackageDownloader()
        {
        }

        /// <summary>
        /// All working members are static; the instance is created by the Nested static constructor
        /// on first read of this property.
        /// </summary>
        public static PackageDownloader Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Returns early, raising no event, when the URL is already listed. Otherwise the entry is
        /// appended before its worker starts so BGW_DoWork can find it by URL and later replace it
        /// with its result. Adding the same URL twice yields one entry and one worker.
        /// </summary>
        public static void AddToQueue(DL_TYPE DLType, string FriendlyName, string url, string browserurl)
        {
            if (Queue == null)
            {
                Queue = new List<DL_QUEUE_ENTRY>();
            }
            lock (typeof(PackageDownloader))
            {
                for (int i = 0; i < Queue.Count; i++)
                {
                    if (Queue[i].DownloadURL.Equals(url))
                    {
                        return;
                    }
                }
            }
            DL_QUEUE_ENTRY item = new DL_QUEUE_ENTRY();
            item.Done = false;
            item.DownloadURL = url;
            item.PreviousURL = browserurl;
            item.FriendlyName = FriendlyName;
            item.DLType = DLType;
            lock (typeof(PackageDownloader))
            {
                Queue.Add(item);
            }
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BGW_DoWork;
            backgroundWorker.RunWorkerCompleted += BGW_RunWorkerCompleted;
            item.BGW = backgroundWorker;
            // The struct is boxed as the worker argument, so DoWork receives a copy holding the
            // fields set above.
            backgroundWorker.RunWorkerAsync(item);
            lock (typeof(PackageDownloader))
            {
                // Reports counts right after queuing; with two finished entries and this new one,
                // handlers receive (2, 3).
                downloadFontHandlers(CountReady(), Queue.Count);
            }
        }

        /// <summary>
        /// Counts entries with Done set, whatever their Error, so failed and unsupported entries
        /// also count as ready. Callers in this class hold the type lock while calling it.
        /// </summary>
        public static int CountReady()
        {
            int readyCount = 0;
            for (int i = 0; i < Queue.Count; i++)
            {
                if (Queue[i].Done)
                {
                    readyCount++;
                }
            }
            return readyCount;
        }

        /// <summary>
        /// Fires after DoWork has written its entry back, so the reported counts include this
        /// result.
        /// </summary>
        private static void BGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (typeof(PackageDownloader))
            {
                downloadFontHandlers(CountReady(), Queue.Count);
            }
        }

        /// <summary>
        /// Works on a local copy of the entry, taking the list's current copy in place of the boxed
        /// argument when the URL is found.
        /// </summary>
        private static void BGW_DoWork(object sender, DoWorkEventArgs e)
        {
            string installRoot = string.Empty;
            string extractFolder = string.Empty;
            DL_QUEUE_ENTRY entry = (DL_QUEUE_ENTRY)e.Argument;
            lock (typeof(PackageDownloader))
            {
                for (int i = 0; i < Queue.Count; i++)
                {
                    if (Queue[i].DownloadURL.Equals(entry.DownloadURL))
                    {
                        entry = Queue[i];
                        break;
                    }
                }
            }
            // Stops once Done is set; each failed pass sets Error and sleeps three seconds, so a
            // URL that always fails takes ten tries and ends with Done false and Error "Download
            // error".
            for (int attempt = 0; !entry.Done && attempt < 10; attempt++)
            {
                // A fresh temp file per attempt, deleted in finally; File.Delete does not throw
                // when the EXE case has already moved it away.
                string tempFile = Path.GetTempFileName();
                try
                {
                    // Clears an earlier attempt's error so a later success leaves Error null.
                    entry.Error = null;
                    bool extract = true;
                    switch (entry.DLType)
                    {
                        case DL_TYPE.EXE:
                            using (WebClient exeClient = new WebClient())
                            {
                                exeClient.DownloadFile(entry.DownloadURL, tempFile);
                                // The executable is placed beside the temp file as FriendlyName
                                // plus ".exe"; an older file of that name is deleted first so
                                // File.Move does not fail on an existing target.
                                string exePath = Path.GetDirectoryName(tempFile) + "\\" + entry.FriendlyName + ".exe";
                                File.Delete(exePath);
                                File.Move(tempFile, exePath);
                                entry.LocationOnDisk = exePath;
                                entry.Done = true;
                                extract = false;
                            }
                            break;
                        case DL_TYPE.ZIP:
                            using (WebClient zipClient = new WebClient())
                            {
                                zipClient.DownloadFile(entry.DownloadURL, tempFile);
                            }
                            break;
                        // Fetching PreviousURL first lets any cookies it sets land in the shared
                        // SessionCookies container, which then accompanies the file request.
                        case DL_TYPE.SESSIONZIP:
                            using (CookieAwareWebClient cookieAwareWebClient = new CookieAwareWebClient())
                            {
                                cookieAwareWebClient.DownloadString(entry.PreviousURL);
                                cookieAwareWebClient.DownloadFile(entry.DownloadURL, tempFile);
                            }
                            break;
                        // Any other type, including SINGLEFILE, ends at once with Done and an
                        // error, so it is never retried and InstallQueue skips it.
                        default:
                            entry.Done = true;
                            entry.Error = "Type not supported yet";
                            extract = false;
                            break;
                    }
                    if (extract)
                    {
                        // Archives unpack into one fixed folder under the temp path, one subfolder
                        // per entry named by FriendlyName or, when that is empty, a random name.
                        installRoot = Path.GetTempPath() + "MelriVanInstaller";
                        Directory.CreateDirectory(installRoot);
                        if (!string.IsNullOrEmpty(entry.FriendlyName))
                        {
                            extractFolder = Path.Combine(installRoot, entry.FriendlyName);
                        }
                        else
                        {
                            extractFolder = Path.Combine(installRoot, Path.GetRandomFileName());
                        }
                        entry.LocationOnDisk = extractFolder;
                        Directory.CreateDirectory(extractFolder);
                        string fontName = string.Empty;
                        using (ZipFile zipFile = ZipFile.Read(tempFile))
                        {
                            foreach (ZipEntry zipEntry in zipFile)
                            {
                                // Each entry path is resolved against the extract folder; one that
                                // lands outside it, such as "../x.ttf", is skipped without
                                // extracting.
                                string entryPath = Path.GetFullPath(Path.Combine(extractFolder, zipEntry.FileName.Replace('\\', '/')));
                                if (!entryPath.StartsWith(Path.GetFullPath(extractFolder) + Path.DirectorySeparatorChar))
                                {
                                    continue;
                                }
                                zipEntry.Extract(extractFolder, ExtractExistingFileAction.OverwriteSilently);
                                if (!string.IsNullOrEmpty(zipEntry.FileName))
                                {
                                    // Font files are recognised by lowercase extension; fontName
                                    // keeps the text before the first dot of the last matching
                                    // entry, including any folder prefix, so "Arial.Bold.ttf"
                                    // gives "Arial".
                                    if (zipEntry.FileName.ToLower().EndsWith(".ttf") || zipEntry.FileName.ToLower().EndsWith(".otf") || zipEntry.FileName.ToLower().EndsWith(".fon") || zipEntry.FileName.ToLower().EndsWith(".pfb") || zipEntry.FileName.ToLower().EndsWith(".fnt") || zipEntry.FileName.ToLower().EndsWith(".tt") || zipEntry.FileName.ToLower().EndsWith(".tt_"))
                                    {
                                        fontName = zipEntry.FileName.Substring(0, zipEntry.FileName.IndexOf('.'));
                                    }
                                }
                            }
                        }
                        // Only unnamed entries are renamed to the font name; if Directory.Move
                        // fails, for example because the target exists, the random folder and
                        // empty FriendlyName are kept.
                        if (string.IsNullOrEmpty(entry.FriendlyName) && !string.IsNullOrEmpty(fontName))
                        {
                            try
                            {
                                string renamedFolder = Path.Combine(installRoot, fontName);
                                Directory.Move(extractFolder, renamedFolder);
                                entry.FriendlyName = fontName;
                                entry.LocationOnDisk = renamedFolder;
                            }
                            catch
                            {
                            }
                        }
                        entry.Done = true;
                    }
                }
                catch
                {
                    // Exceptions from the download, the move or reading the archive all land here
                    // and trigger another attempt.
                    entry.Error = "Download error";
                    Thread.Sleep(3000);
                }
                finally
                {
                    File.Delete(tempFile);
                }
            }
            // Writing the local copy back makes Done, Error, LocationOnDisk and FriendlyName
            // visible to CountReady and InstallQueue.
            lock (typeof(PackageDownloader))
            {
                for (int j = 0; j < Queue.Count; j++)
                {
                    if (Queue[j].DownloadURL.Equals(entry.DownloadURL))
                    {
                        Queue[j] = entry;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only finished, error-free entries are used. Executables run one at a time, each awaited
        /// and removed, setting DoFullScan; archive folders are written, quoted, one per line into
        /// a temp list file for the installer.
        /// </summary>
        public static INSTALLRESULT InstallQueue()
        {
            INSTALLRESULT result = new INSTALLRESULT();
            result.FoldersToScan = new StringCollection();
            result.DoFullScan = false;
            string path = Path.GetTempFileName();
            StreamWriter streamWriter = File.CreateText(path);
            bool hasFontFolders = false;
            // The writer is closed when this block ends, before the installer is started to read
            // the file.
            using (streamWriter)
            lock (typeof(PackageDownloader))
            {
                for (int i = 0; i < Queue.Count; i++)
                {
                    if (Queue[i].Done && string.IsNullOrEmpty(Queue[i].Error))
                    {
                        if (Queue[i].DLType == DL_TYPE.EXE)
                        {
                            Process process = Process.Start(Queue[i].LocationOnDisk);
                            process.WaitForExit();
                            result.DoFullScan = true;
                            // Stepping i back keeps the entry that RemoveAt shifted into this slot
                            // from being skipped.
                            Queue.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            hasFontFolders = true;
                            streamWriter.WriteLine("\"" + Queue[i].LocationOnDisk + "\"");
                        }
                    }
                }
            }
            try
            {
                if (hasFontFolders)
                {
                    Console.WriteLine(path);
                    // The list file path goes in the /path argument; the loop polls every 100 ms
                    // until the installer exits.
                    Process installerProcess = Process.Start("CAFontInstaller.exe", "/path=\"" + path + "\"");
                    while (!installerProcess.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                    lock (typeof(PackageDownloader))
                    {
                        // Each successful entry maps to a folder named by FriendlyName under
                        // LanriLio\Fonts in the user's Personal folder; every Done entry, failed
                        // or not, is then removed, while entries still downloading stay.
                        for (int j = 0; j < Queue.Count; j++)
                        {
                            if (Queue[j].Done && string.IsNullOrEmpty(Queue[j].Error))
                            {
                                result.FoldersToScan.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\LanriLio\\Fonts\\" + Queue[j].FriendlyName);
                            }
                            if (Queue[j].Done)
                            {
                                Queue.RemoveAt(j);
                                j--;
                            }
                        }
                    }
                    lock (typeof(PackageDownloader))
                    {
                        // Counts are reported only after an installer run; exceptions from
                        // starting it are swallowed and the partly filled result is returned.
                        downloadFontHandlers(CountReady(), Queue.Count);
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Downloads the named file into the temp path and runs it, waiting for exit; returns false
        /// without running anything when the download fails.
        /// </summary>
        public static bool GetCAFontPackage(string filename)
        {
            string localPath = Path.GetTempPath() + "\\" + filename;
            if (download("http://www.lanrilio.example/" + filename, localPath))
            {
                Process process = Process.Start(localPath);
                process.WaitForExit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns any exception from WebClient.DownloadFile into false.
        /// </summary>
        private static bool download(string url, string file)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(url, file);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// One process-wide cookie container, created on first use and shared by every
        /// CookieAwareWebClient.
        /// </summary>
        public static class SessionCookies
        {
            private static CookieContainer _cookieContainer;

            public static CookieContainer CookieContainer
            {
                get
                {
                    if (_cookieContainer == null)
                    {
                        _cookieContainer = new CookieContainer();
                    }
                    return _cookieContainer;
                }
            }
        }

        public class CookieAwareWebClient : WebClient
        {
            /// <summary>
            /// A plain WebClient keeps no cookies between calls; attaching the shared container
            /// lets the session from DownloadString carry into DownloadFile. Non-HTTP requests pass
            /// through unchanged.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest webRequest = base.GetWebRequest(address);
                HttpWebRequest httpRequest = webRequest as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.CookieContainer = SessionCookies.CookieContainer;
                    httpRequest.KeepAlive = false;
                }
                return webRequest;
            }
        }

        private class Nested
        {
            internal static readonly PackageDownloader instance;

            static Nested()
            {
                instance = new PackageDownloader();
            }
        }

        /// <summary>
        /// Value type, so every read from the list is a copy. Done marks a finished or abandoned
        /// entry, a non-null Error marks failure, and LocationOnDisk holds the executable path or
        /// the extracted folder.
        /// </summary>
        public struct DL_QUEUE_ENTRY
        {
            public bool Done;

            public string DownloadURL;

            public string PreviousURL;

            public string Error;

            public string FriendlyName;

            public string LocationOnDisk;

            public DL_TYPE DLType;

            public BackgroundWorker BGW;
        }

        public enum DL_TYPE
        {
            ZIP,
            SESSIONZIP,
            EXE,
            SINGLEFILE
        }

        /// <summary>
        /// ready is the number of entries with Done set; total is the list length.
        /// </summary>
        public delegate void DownloadFontDelegate(int ready, int total);

        /// <summary>
        /// FoldersToScan lists installed font folders; DoFullScan is true when at least one
        /// executable ran.
        /// </summary>
        public struct INSTALLRESULT
        {
            public StringCollection FoldersToScan;

            public bool DoFullScan;
        }
    }
}
