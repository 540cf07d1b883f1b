using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace LanriLio
{
    public sealed class PackageDownloader
    {
        private static PackageDownloader.DownloadFontDelegate downloadFontHandlers;
        private static System.Collections.Generic.List<PackageDownloader.DL_QUEUE_ENTRY> Queue;

        public static event PackageDownloader.DownloadFontDelegate DownloadFontEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                PackageDownloader.downloadFontHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                PackageDownloader.downloadFontHandlers -= value;
            }
        }

        private PackageDownloader()
        {
        }

        public static PackageDownloader Instance
        {
            get
            {
                return PackageDownloader.Nested.instance;
            }
        }

        public static void AddToQueue(PackageDownloader.DL_TYPE DLType, string FriendlyName, string url, string browserurl)
        {
            if (PackageDownloader.Queue == null)
            {
                PackageDownloader.Queue = new System.Collections.Generic.List<PackageDownloader.DL_QUEUE_ENTRY>();
            }
            lock (typeof(PackageDownloader))
            {
                for (int i = 0; i < PackageDownloader.Queue.Count; i++)
                {
                    if (PackageDownloader.Queue[i].DownloadURL.Equals(url))
                    {
                        return;
                    }
                }
            }
            PackageDownloader.DL_QUEUE_ENTRY item = default(PackageDownloader.DL_QUEUE_ENTRY);
            item.Done = false;
            item.DownloadURL = url;
            item.PreviousURL = browserurl;
            item.FriendlyName = FriendlyName;
            item.DLType = DLType;
            lock (typeof(PackageDownloader))
            {
                PackageDownloader.Queue.Add(item);
            }
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(PackageDownloader.BGW_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PackageDownloader.BGW_RunWorkerCompleted);
            item.BGW = backgroundWorker;
            backgroundWorker.RunWorkerAsync(item);
            lock (typeof(PackageDownloader))
            {
                PackageDownloader.downloadFontHandlers.Invoke(PackageDownloader.CountReady(), PackageDownloader.Queue.Count);
            }
        }

        public static int CountReady()
        {
            int readyCount = 0;
            for (int i = 0; i < PackageDownloader.Queue.Count; i++)
            {
                if (PackageDownloader.Queue[i].Done)
                {
                    readyCount++;
                }
            }
            return readyCount;
        }

        private static void BGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (typeof(PackageDownloader))
            {
                PackageDownloader.downloadFontHandlers.Invoke(PackageDownloader.CountReady(), PackageDownloader.Queue.Count);
            }
        }

        private static void BGW_DoWork(object sender, DoWorkEventArgs e)
        {
            string installRoot = string.Empty;
            string extractFolder = string.Empty;
            PackageDownloader.DL_QUEUE_ENTRY entry = (PackageDownloader.DL_QUEUE_ENTRY)e.Argument;
            lock (typeof(PackageDownloader))
            {
                for (int i = 0; i < PackageDownloader.Queue.Count; i++)
                {
                    if (PackageDownloader.Queue[i].DownloadURL.Equals(entry.DownloadURL))
                    {
                        entry = PackageDownloader.Queue[i];
                        break;
                    }
                }
            }
            for (int attempt = 0; !entry.Done && attempt < 10; attempt++)
            {
                string tempFile = System.IO.Path.GetTempFileName();
                try
                {
                    entry.Error = null;
                    bool extract = true;
                    switch (entry.DLType)
                    {
                        case PackageDownloader.DL_TYPE.EXE:
                            using (WebClient exeClient = new WebClient())
                            {
                                exeClient.DownloadFile(entry.DownloadURL, tempFile);
                                string exePath = System.IO.Path.GetDirectoryName(tempFile) + "\\" + entry.FriendlyName + ".exe";
                                System.IO.File.Delete(exePath);
                                System.IO.File.Move(tempFile, exePath);
                                entry.LocationOnDisk = exePath;
                                entry.Done = true;
                                extract = false;
                            }
                            break;
                        case PackageDownloader.DL_TYPE.ZIP:
                            using (WebClient zipClient = new WebClient())
                            {
                                zipClient.DownloadFile(entry.DownloadURL, tempFile);
                            }
                            break;
                        case PackageDownloader.DL_TYPE.SESSIONZIP:
                            using (PackageDownloader.CookieAwareWebClient cookieAwareWebClient = new PackageDownloader.CookieAwareWebClient())
                            {
                                cookieAwareWebClient.DownloadString(entry.PreviousURL);
                                cookieAwareWebClient.DownloadFile(entry.DownloadURL, tempFile);
                            }
                            break;
                        default:
                            entry.Done = true;
                            entry.Error = "Type not supported yet";
                            extract = false;
                            break;
                    }
                    if (extract)
                    {
                        installRoot = System.IO.Path.GetTempPath() + "MelriVanInstaller";
                        System.IO.Directory.CreateDirectory(installRoot);
                        if (!string.IsNullOrEmpty(entry.FriendlyName))
                        {
                            extractFolder = System.IO.Path.Combine(installRoot, entry.FriendlyName);
                        }
                        else
                        {
                            extractFolder = System.IO.Path.Combine(installRoot, System.IO.Path.GetRandomFileName());
                        }
                        entry.LocationOnDisk = extractFolder;
                        System.IO.Directory.CreateDirectory(extractFolder);
                        string fontName = string.Empty;
                        using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(tempFile))
                        {
                            foreach (Ionic.Zip.ZipEntry zipEntry in zipFile)
                            {
                                string entryPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(extractFolder, zipEntry.FileName.Replace('\\', '/')));
                                if (!entryPath.StartsWith(System.IO.Path.GetFullPath(extractFolder) + System.IO.Path.DirectorySeparatorChar))
                                {
                                    continue;
                                }
                                zipEntry.Extract(extractFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                if (!string.IsNullOrEmpty(zipEntry.FileName))
                                {
                                    if (zipEntry.FileName.ToLower().EndsWith(".ttf") || zipEntry.FileName.ToLower().EndsWith(".otf") || zipEntry.FileName.ToLower().EndsWith(".fon") || zipEntry.FileName.ToLower().EndsWith(".pfb") || zipEntry.FileName.ToLower().EndsWith(".fnt") || zipEntry.FileName.ToLower().EndsWith(".tt") || zipEntry.FileName.ToLower().EndsWith(".tt_"))
                                    {
                                        fontName = zipEntry.FileName.Substring(0, zipEntry.FileName.IndexOf('.'));
                                    }
                                }
                            }
                        }
                        if (string.IsNullOrEmpty(entry.FriendlyName) && !string.IsNullOrEmpty(fontName))
                        {
                            try
                            {
                                string renamedFolder = System.IO.Path.Combine(installRoot, fontName);
                                System.IO.Directory.Move(extractFolder, renamedFolder);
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
                    entry.Error = "Download error";
                    System.Threading.Thread.Sleep(3000);
                }
                finally
                {
                    System.IO.File.Delete(tempFile);
                }
            }
            lock (typeof(PackageDownloader))
            {
                for (int j = 0; j < PackageDownloader.Queue.Count; j++)
                {
                    if (PackageDownloader.Queue[j].DownloadURL.Equals(entry.DownloadURL))
                    {
                        PackageDownloader.Queue[j] = entry;
                        break;
                    }
                }
            }
        }

        public static PackageDownloader.INSTALLRESULT InstallQueue()
        {
            PackageDownloader.INSTALLRESULT result = default(PackageDownloader.INSTALLRESULT);
            result.FoldersToScan = new System.Collections.Specialized.StringCollection();
            result.DoFullScan = false;
            string path = System.IO.Path.GetTempFileName();
            StreamWriter streamWriter = System.IO.File.CreateText(path);
            bool hasFontFolders = false;
            using (streamWriter)
            lock (typeof(PackageDownloader))
            {
                for (int i = 0; i < PackageDownloader.Queue.Count; i++)
                {
                    if (PackageDownloader.Queue[i].Done && string.IsNullOrEmpty(PackageDownloader.Queue[i].Error))
                    {
                        PackageDownloader.DL_TYPE dlType = PackageDownloader.Queue[i].DLType;
                        if (dlType == PackageDownloader.DL_TYPE.EXE)
                        {
                            System.Diagnostics.Process process = System.Diagnostics.Process.Start(PackageDownloader.Queue[i].LocationOnDisk);
                            process.WaitForExit();
                            result.DoFullScan = true;
                            PackageDownloader.Queue.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            hasFontFolders = true;
                            streamWriter.WriteLine("\"" + PackageDownloader.Queue[i].LocationOnDisk + "\"");
                        }
                    }
                }
            }
            try
            {
                if (hasFontFolders)
                {
                    System.Console.WriteLine(path);
                    System.Diagnostics.Process installerProcess = System.Diagnostics.Process.Start("CAFontInstaller.exe", "/path=\"" + path + "\"");
                    while (!installerProcess.HasExited)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    lock (typeof(PackageDownloader))
                    {
                        for (int j = 0; j < PackageDownloader.Queue.Count; j++)
                        {
                            if (PackageDownloader.Queue[j].Done && string.IsNullOrEmpty(PackageDownloader.Queue[j].Error))
                            {
                                result.FoldersToScan.Add(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\LanriLio\\Fonts\\" + PackageDownloader.Queue[j].FriendlyName);
                            }
                            if (PackageDownloader.Queue[j].Done)
                            {
                                PackageDownloader.Queue.RemoveAt(j);
                                j--;
                            }
                        }
                    }
                    lock (typeof(PackageDownloader))
                    {
                        PackageDownloader.downloadFontHandlers.Invoke(PackageDownloader.CountReady(), PackageDownloader.Queue.Count);
                    }
                }
            }
            catch (Win32Exception ex)
            {
                int errorCode = ex.ErrorCode;
            }
            catch
            {
            }
            return result;
        }

        public static bool GetCAFontPackage(string filename)
        {
            string localPath = System.IO.Path.GetTempPath() + "\\" + filename;
            if (PackageDownloader.download("http://www.lanrilio.example/" + filename, localPath))
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(localPath);
                process.WaitForExit();
                return true;
            }
            return false;
        }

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

        public static class SomeStatics
        {
            private static CookieContainer _cookieContainer;

            public static CookieContainer CookieContainer
            {
                get
                {
                    if (PackageDownloader.SomeStatics._cookieContainer == null)
                    {
                        PackageDownloader.SomeStatics._cookieContainer = new CookieContainer();
                    }
                    return PackageDownloader.SomeStatics._cookieContainer;
                }
            }
        }

        public class CookieAwareWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest webRequest = base.GetWebRequest(address);
                if (webRequest is HttpWebRequest)
                {
                    (webRequest as HttpWebRequest).CookieContainer = PackageDownloader.SomeStatics.CookieContainer;
                    (webRequest as HttpWebRequest).KeepAlive = false;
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

        public struct DL_QUEUE_ENTRY
        {
            public bool Done;

            public string DownloadURL;

            public string PreviousURL;

            public string Error;

            public string FriendlyName;

            public string LocationOnDisk;

            public PackageDownloader.DL_TYPE DLType;

            public BackgroundWorker BGW;
        }

        public enum DL_TYPE
        {
            ZIP,
            SESSIONZIP,
            EXE,
            SINGLEFILE
        }

        public delegate void DownloadFontDelegate(int ready, int total);

        public struct INSTALLRESULT
        {
            public System.Collections.Specialized.StringCollection FoldersToScan;

            public bool DoFullScan;
        }
    }
}
