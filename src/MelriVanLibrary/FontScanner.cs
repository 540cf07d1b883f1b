/*
 * Builds a list of font families from two sources: fonts that Windows reports through a logfont
 * enumeration callback, and font files found on disk by a background worker. Scan runs the disk
 * crawl on a BackgroundWorker while the calling thread enumerates and pumps messages. It then
 * attaches file fonts to families with the same guessed family name, registers the leftover files
 * as private fonts, and enumerates and maps a second time so those files form families of their
 * own. The family list and the progress delegate are static, so all scanner instances share them.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace MelriVanLibrary
{
    public class CFFontScanner
    {
        /// <summary>
        /// Polled by the worker after each file font is populated; setting it to true makes the
        /// worker request cancellation and return early.
        /// </summary>
        public bool abortscan = false;

        private BackgroundWorker FileScannerBGW = new BackgroundWorker();
        private List<CFFont> FileFonts = new List<CFFont>();
        private List<CFFont> WindowsFonts = new List<CFFont>();
        /// <summary>
        /// Set by Scan before the worker starts, and read only by the worker.
        /// </summary>
        private StringCollection FoldersToScan = null;
        /// <summary>
        /// Replaced by the constructor, by a full Scan and by RemapExistingFonts, so constructing
        /// another scanner discards the families already gathered.
        /// </summary>
        public static SortableSearchableList<CFFontFamily> AllFontFamilies = null;
        /// <summary>
        /// True during the first enumeration and false in the second, which decides whether newly
        /// created families are marked active and which SCANTYPE is reported.
        /// </summary>
        bool scan_active = true;

        /// <summary>
        /// Static multicast delegate behind AddFontEvent; Scan also adds its own callback for the
        /// duration of the call.
        /// </summary>
        private static AddFontFamilyDelegate addFontHandlers = null;
        public enum SCANTYPE{WindowsEnumeration, FileScan, WindowsEnumerationRoundTwo, FileMapping, PopulatingFontInfo}
        /// <summary>
        /// count is normally AllFontFamilies.Count; the ProgressChanged handler passes the worker's
        /// UserState instead.
        /// </summary>
        public delegate void AddFontFamilyDelegate(SCANTYPE stype, int count);

        public static event AddFontFamilyDelegate AddFontEvent
        {
            add
            {
                addFontHandlers += value;
            }

            remove
            {
                addFontHandlers -= value;
            }
        }

        public CFFontScanner()
        {
            AllFontFamilies = new SortableSearchableList<CFFontFamily>();

            FileScannerBGW.DoWork += FileScannerBGW_DoWork;
            FileScannerBGW.ProgressChanged += FileScannerBGW_ProgressChanged;
            FileScannerBGW.RunWorkerCompleted += FileScannerBGW_RunWorkerCompleted;
            // Cancellation is enabled so DoWork can call CancelAsync when abortscan is set.
            FileScannerBGW.WorkerSupportsCancellation = true;
        }

        //when a new font is found by Windows: add it to the CFFontfamily collection
        public bool LogfontDelegate(LOGFONThelper.ENUMLOGFONTEX lpelfe)
        {
            // Matches by guessed family name and uses only the first family that matches. If no
            // family matches, a new family is created from the enumerated font and progress is
            // reported; that is the only case that raises progress here.
            bool bAddedToExistingFamily = false;
            string GuessedFamilyName = CFFontFamily.CalculateMostLikelyFamilyName(lpelfe.elfLogFont.lfFaceName);

            for (int i = 0; i < AllFontFamilies.Count; i++) //use the guessed family name to find the correct CFFontFamily and add the new font to its collection, if found
            {
                CFFontFamily fam = AllFontFamilies[i];
                if (fam.FamilyNameGuess.Equals(GuessedFamilyName)) //family name matches
                {
                    bAddedToExistingFamily = true;
                    CFFont font = new CFFont(lpelfe);
                    // The whole ENUMLOGFONTEX is compared, so a face reported again by the second
                    // enumeration is not added twice to the same family.
                    if (!fam.fonts.Exists(x => x.eLogfont.Equals(lpelfe))) //not found by an earlier enumeration
                        fam.fonts.Add(font);
                    break;
                }
            }

            if (!bAddedToExistingFamily) //no matching font family was found, so create a new one and add it to the collection
            {
                CFFontFamily ffam = new CFFontFamily(lpelfe);
                // Families first seen in the second round come from the private fonts that Scan
                // just added, so they keep _active false.
                if (this.scan_active)
                {
                    ffam._active = true;
                }
                AllFontFamilies.Add(ffam);

                addFontHandlers(this.scan_active ? SCANTYPE.WindowsEnumeration : SCANTYPE.WindowsEnumerationRoundTwo, AllFontFamilies.Count);
            }


            return true;
        }

        void FileScannerBGW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            addFontHandlers(SCANTYPE.FileScan, (int)e.UserState);
        }
        /// <summary>
        /// The order matters: the worker starts, then the first enumeration runs and the method
        /// waits for the worker. After the first mapping the unmatched files become private fonts,
        /// and a second enumeration picks them up. A second mapping attaches the remaining files,
        /// and font info is populated last.
        /// </summary>
        public void Scan(AddFontFamilyDelegate callback, StringCollection scanfolders, bool FullScan)
        {
            // A full scan first removes every private font that an earlier scan activated, then
            // starts a fresh family list.
            if (FullScan)
            {
                foreach (CFFontFamily ffam in AllFontFamilies)
                {
                    foreach (CFFont cFFont in ffam.fonts)
                    {
                        if (cFFont.tempactive)
                        {
                            LOGFONThelper.RemoveFromPrivateFonts(cFFont.GetConcatFilename());
                        }
                    }
                }
                AllFontFamilies = new SortableSearchableList<CFFontFamily>();
            }
            FoldersToScan = scanfolders;

            this.WindowsFonts = new List<CFFont>();
            this.FileFonts = new List<CFFont>();
            
            this.scan_active = true;
            addFontHandlers += callback;

            // The worker is started before the enumeration so that disk crawling overlaps with
            // Windows enumeration on this thread.
            this.FileScannerBGW.RunWorkerAsync();


            if(FullScan)
                LOGFONThelper.StartLogfontScanning(LogfontDelegate);
            // DoEvents keeps the caller's message loop running while waiting, and the current
            // family count is reported about every 100 ms.
            while (FileScannerBGW.IsBusy)
            {
                Application.DoEvents();
                Thread.Sleep(100); //wait for operation to complete
                if (addFontHandlers != null)
                {
                    addFontHandlers(SCANTYPE.FileScan, AllFontFamilies.Count);
                }
            }

            if (addFontHandlers != null)
                addFontHandlers(SCANTYPE.FileMapping, AllFontFamilies.Count);

            // After this call, FileFonts holds only the files whose guessed family name matched no
            // family.
            MapRemoveFilesToFamilies();
            foreach (CFFont font in FileFonts)
            {
                // tempactive marks the file so that the next full Scan removes it from the private
                // fonts again.
                font.tempactive = true;
                LOGFONThelper.AddToPrivateFonts(font.GetConcatFilename());
            }



            this.scan_active = false;

            // This enumeration runs even when FullScan is false. With scan_active false, families
            // created now stay inactive and are reported as WindowsEnumerationRoundTwo.
            LOGFONThelper.StartLogfontScanning(LogfontDelegate);

            if (addFontHandlers != null)
                addFontHandlers(SCANTYPE.FileMapping, AllFontFamilies.Count);
            MapRemoveFilesToFamilies();

            if (addFontHandlers != null)
                addFontHandlers(SCANTYPE.PopulatingFontInfo, AllFontFamilies.Count);

            // true is passed only for the first family and false for all later ones.
            bool refreshRegistry = true;
            foreach (CFFontFamily fam in AllFontFamilies)
            {
                fam.PopulateFontInfo(refreshRegistry, false);
                refreshRegistry = false;
            }

            // The callback is removed so that repeated Scan calls do not accumulate handlers.
            addFontHandlers -= callback;
        }

        void MapRemoveFilesToFamilies()
        {
            // Each file goes to the first family with an equal FamilyNameGuess. It is added only
            // if no font in that family has the same Filename, and an installed file marks the
            // family installed. A matched file is removed from FileFonts, and i is decremented so
            // the element that shifts into slot i is not skipped. For example, when index 0 is
            // removed, i becomes -1 and the loop increment brings it back to 0.
            for (int i = 0; i < FileFonts.Count;i++ )
            {
                CFFont file = FileFonts[i];
                foreach (CFFontFamily ffam in AllFontFamilies)
                {
                    if (ffam.FamilyNameGuess.Equals(file.FamilyNameGuess))
                    {
                        bool bFontFilesContainsFileAlready = false;
                        foreach (CFFont existingfont in ffam.fonts)
                            if (existingfont.Filename.Equals(file.Filename))
                            {
                                bFontFilesContainsFileAlready = true;
                                break;
                            }
                        if (!bFontFilesContainsFileAlready)
                        {
                            ffam.fonts.Add(file);
                            ffam.dirty = true;
                        }

                        if (file.installed)
                            ffam.installed = true;

                        FileFonts.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the families in two passes. First, fonts without a file are grouped by guessed
        /// name into new families. Then fonts backed by a file are added to existing new families
        /// only; files with no match are written to the console and left out of the new list.
        /// </summary>
        public void RemapExistingFonts()
        {
            SortableSearchableList<CFFontFamily> newFamilyList = new SortableSearchableList<CFFontFamily>();

            CFFont font;
            bool AddedToExistingFamily = false;
            foreach (CFFontFamily ffam in AllFontFamilies)
            {
                for (int i = 0; i < ffam.fonts.Count; i++)
                {
                    if (string.IsNullOrEmpty(ffam.fonts[i].Filename))
                    {
                        font = ffam.fonts[i];
                        // FontName is reset from the enumerated face name before FamilyNameGuess
                        // is compared.
                        font.FontName = font.eLogfont.elfLogFont.lfFaceName;
                        AddedToExistingFamily = false;
                        for (int j = 0; j < newFamilyList.Count; j++)
                        {
                            if (font.FamilyNameGuess.Equals(newFamilyList[j].FamilyNameGuess))
                            {
                                // There is no break here, so a font is added to every family in
                                // the new list with an equal guessed name.
                                newFamilyList[j].fonts.Add(font);
                                AddedToExistingFamily = true;
                            }
                        }
                        if (!AddedToExistingFamily)
                        {
                            CFFontFamily copyffam = new CFFontFamily(font.eLogfont);
                            // The new family inherits the active state of the family that held the
                            // font.
                            copyffam._active = ffam.active;
                            copyffam.FamilyName = copyffam.FamilyNameGuess; //default the family name to the guessed name
                            newFamilyList.Add(copyffam);
                        }
                    }
                }
            }

            foreach (CFFontFamily ffam in AllFontFamilies)
            {
                for (int i = 0; i < ffam.fonts.Count; i++)
                {
                    if (!string.IsNullOrEmpty(ffam.fonts[i].Filename))
                    {
                        font = ffam.fonts[i];
                        font.FontName = font.FontName;
                        AddedToExistingFamily = false;
                        for (int j = 0; j < newFamilyList.Count; j++)
                        {
                            if (font.FamilyNameGuess.Equals(newFamilyList[j].FamilyNameGuess))
                            {
                                newFamilyList[j].fonts.Add(font);
                                AddedToExistingFamily = true;
                            }
                        }
                        if (!AddedToExistingFamily)
                        {
                            Console.WriteLine("No match for: " + font.Filename);
                        }
                    }
                }
            }

            bool refreshRegistry = true;
            for (int i = 0; i < newFamilyList.Count; i++)
            {
                // The second argument is true here, whereas Scan passes false.
                newFamilyList[i].PopulateFontInfo(refreshRegistry, true);
                refreshRegistry = false;
            }
            // The rebuilt list replaces the shared static list only after every family has been
            // populated.
            AllFontFamilies = newFamilyList;
        }

        /// <summary>
        /// Completion is detected by Scan polling IsBusy, not through this handler.
        /// </summary>
        void FileScannerBGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on the worker thread. It fills FileFonts from the Windows fonts folder and the
        /// configured folders, then populates each font.
        /// </summary>
        void FileScannerBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            ScanForFonts(FoldersToScan, ref FileFonts, true);


            for (int i = 0; i < FileFonts.Count; i++)
            {
                CFFont ff = FileFonts[i];
                ff.PopulateFontInfo();
                if (abortscan)
                {
                    FileScannerBGW.CancelAsync();
                }
                if (FileScannerBGW.CancellationPending)
                    return;
            }
        }

        /// <summary>
        /// Builds the Windows fonts path from the windir environment variable. Configured folders
        /// that equal that path as exact strings are skipped, so the Windows folder is not crawled
        /// twice.
        /// </summary>
        public static void ScanForFonts(StringCollection scanfolders, ref List<CFFont> FontFiles, bool scanWindowsFolder)
        {
            string windir = Environment.GetEnvironmentVariable("windir") + @"\Fonts";

            if (scanWindowsFolder)
                _ScanForFonts(windir, ref FontFiles, true);
            foreach (string folder in scanfolders)
            {
                if (!windir.Equals(folder))
                    _ScanForFonts(folder, ref FontFiles, false);
            }
        }

        /// <summary>
        /// Recursive crawl. A failure while listing files skips only this folder's files, and
        /// subfolders are still visited. A failure while constructing one CFFont skips only that
        /// file.
        /// </summary>
        static void _ScanForFonts(string folder, ref List<CFFont> FontFiles, bool isWinDir)
        {
            if (!Directory.Exists(folder))
                return;

            try
            {

                List<string> TrueTypeFontFiles = new List<string>(Directory.GetFiles(folder, "*.ttf"));
                TrueTypeFontFiles.AddRange(Directory.GetFiles(folder, "*.otf"));

                List<string> pfbFiles = new List<string>(Directory.GetFiles(folder, "*.pfb"));
                List<string> pfmFiles = new List<string>(Directory.GetFiles(folder, "*.pfm"));

                if (Directory.Exists(folder + @"\pfm"))
                {
                    pfmFiles.AddRange(Directory.GetFiles(folder + @"\pfm", "*.pfm"));
                }

                foreach (string pfb_file in pfbFiles)
                {
                    foreach (string pfm_file in pfmFiles)
                    {
                        // Type 1 fonts are paired by base name, ignoring case. A .pfm can come
                        // from this folder or from its pfm subfolder, and one .pfb yields one
                        // entry per matching .pfm.
                        if (Path.GetFileNameWithoutExtension(pfb_file).ToLower().Equals(Path.GetFileNameWithoutExtension(pfm_file).ToLower()))
                        {
                            // For example, Sample.pfb with pfm\SAMPLE.PFM produces the single
                            // string "<folder>\pfm\SAMPLE.PFM|<folder>\Sample.pfb", which CFFont
                            // receives as one path.
                            TrueTypeFontFiles.Add(String.Format("{0}|{1}", pfm_file, pfb_file));
                        }
                    }
                }
                //add all fonts found to the font database

                foreach (string fontfile in TrueTypeFontFiles)
                {
                    try
                    {
                        CFFont font = new CFFont(fontfile);
                        font.isWindowsFont = isWinDir;
                        FontFiles.Add(font);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {

            }

            //then crawl for more files or directories to check
            try
            {

                string[] dirs = Directory.GetDirectories(folder);
                foreach (string dir in dirs)
                {
                    // Each subfolder is crawled with the same isWinDir flag, so every font below
                    // the Windows fonts folder is marked as a Windows font.
                    if (!dir.Equals(folder))
                        _ScanForFonts(dir, ref FontFiles, isWinDir);
                }
            }
            catch { }
        }
    }

    public static class BitmapExtensions
    {
        /// <summary>
        /// Saves the bitmap as a JPEG with quality set to 100.
        /// </summary>
        public static void SaveJPG100(this Bitmap bmp, string filename)
        {
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
            bmp.Save(filename, GetEncoder(ImageFormat.Jpeg), encoderParameters);
        }
        /// <summary>
        /// Same as the filename overload, but writes to the given stream.
        /// </summary>
        public static void SaveJPG100(this Bitmap bmp, Stream stream)
        {
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
            bmp.Save(stream, GetEncoder(ImageFormat.Jpeg), encoderParameters);
        }
        /// <summary>
        /// Searches the installed GDI+ codecs for one whose FormatID equals the format's Guid. It
        /// returns null when no codec matches, and that null is then passed to Bitmap.Save.
        /// </summary>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
