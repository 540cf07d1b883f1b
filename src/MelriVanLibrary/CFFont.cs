/*
 * Represents one font file, or a pair of files written as "first|second", and derives its display
 * name, family guess and Windows install state from it. A font is built either from a filename
 * string, which the first constructor splits into Filename and SecondaryFilename, or from an
 * enumerated LOGFONT record that has no file. PopulateFontInfo then resolves FontName, and the
 * FontName setter keeps FamilyNameGuess in step with it. UpdateInstalled turns the font into a
 * registry value name with Family2RegistryName and compares the file stored there with Filename.
 * GetConcatFilename rebuilds the '|' form that LOGFONThelper and the XML config take.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using Microsoft.Win32;

namespace MelriVanLibrary
{
    /// <summary>
    /// Most state sits in public fields and properties that CFFontFamily reads and writes directly,
    /// so the install and active flags here can be changed from outside this class.
    /// </summary>
    public class CFFont
    {
        [Description("The name of the font")]
        [Category("Names")]
        public string FontName
        {
            get { return _FontName; }
            // Every assignment recomputes FamilyNameGuess, so the guess never lags behind the
            // name. This includes the reset to string.Empty in PopulateFontInfo.
            set
            {
                _FontName = value;
                FamilyNameGuess = CFFontFamily.CalculateMostLikelyFamilyName(_FontName);
            }
        }

        private string _FontName;
        public string FamilyNameGuess;

        [Category("Drive")]
        [Description("The font filename")]
        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// Set by UpdateInstalled to the registry value when the file names match, and by
        /// CFFontFamily.PopulateFontInfo to the whole matched value string.
        /// </summary>
        [Category("Drive")]
        [Description("Installed match filename")]
        public string WindowsFilename
        {
            get;
            set;
        }
        
        public CFFontFamily CFFamily;
        public bool installed
        {
            get;
            set;
        }

        public bool strikethrough;
        public bool underline;      

        /// <summary>
        /// Family2RegistryName picks the registry style suffix from this list, and PopulateFontInfo
        /// adds Regular to it.
        /// </summary>
        public List<FontStyle> FontStyles
        {
            get;
            set;
        }

        public bool valid;
        public bool tempactive;
        /// <summary>
        /// Starts empty, so a single-file font gives IsNullOrEmpty true wherever the code chooses
        /// between one file and a pair.
        /// </summary>
        public string SecondaryFilename = string.Empty;
        public bool isWindowsFont;
        public bool visible;

        /// <summary>
        /// A '|' splits the argument, and empty parts are dropped. "a.pfm|a.pfb" gives Filename
        /// "a.pfm" and SecondaryFilename "a.pfb". For "a.ttf|" only one part remains, so
        /// filenames[1] throws and the empty catch keeps Filename "a.ttf" with no secondary.
        /// </summary>
        public CFFont(string filename)
        {
            if (filename.Contains("|"))
            {
                char[] delimiters = new char[] { '|' };
                string[] filenames = filename.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    this.Filename = filenames[0];
                    this.SecondaryFilename = filenames[1];
                }
                catch
                {

                }
            }
            else
            {
                this.Filename = filename;
            }
            this.FontStyles = new List<FontStyle>();
        }

        /// <summary>
        /// The empty Filename marks this font as not backed by a file. CFFontFamily tests that with
        /// IsNullOrEmpty before letting install or active state change, and skips such fonts when
        /// activating, copying or deleting.
        /// </summary>
        public CFFont(LOGFONThelper.ENUMLOGFONTEX myELogFont)
        {
            this.eLogfont = myELogFont;
            this.valid = true;
            this.FontStyles = new List<FontStyle>();
            this.Filename = "";
            this.visible = true;
        }

        public LOGFONThelper.ENUMLOGFONTEX eLogfont;

        /// <summary>
        /// Returns at once for an empty Filename. Each call appends another Regular to FontStyles
        /// and resets installed to false, so UpdateInstalled or CFFontFamily.PopulateFontInfo must
        /// run afterwards to restore the real install state.
        /// </summary>
        public void PopulateFontInfo()
        {
            if (Filename.Equals(string.Empty)) return;
            // Clearing the name first means the emptiness checks below only see a name found
            // during this call.
            FontName = string.Empty;
            
            bool isTrueType = true;

            if (Filename.ToLower().EndsWith(".pfm"))
            {
                // For .pfm files the name is looked up by the bare file name, for example "abc"
                // from "C:\f\abc.pfm". The false isTrueType flag is then passed on to the fallback
                // below.
                FontName = AdobeFontNames.FindNameByPrefix(Path.GetFileNameWithoutExtension(Filename));
                isTrueType = false;
            }

            if (FontName.Equals(string.Empty))
            {
                // For a pair, the lookup reads SecondaryFilename instead of Filename.
                FontName = LOGFONThelper.GetFontFamilyName((string.IsNullOrEmpty(SecondaryFilename)) ? 
                    Filename : SecondaryFilename, isTrueType);
            }
            
            // An empty name from both lookups marks the font invalid, but it is still given a
            // style and left visible.
            if (FontName.Equals(string.Empty)) this.valid = false;

            FontStyles.Add(FontStyle.Regular);

            installed = false;
            visible = true;
        }

        /// <summary>
        /// Reads the HKLM Fonts key value named by Family2RegistryName. The font counts as
        /// installed only if the file name in that value equals Filename's file name, ignoring
        /// case: value "arial.ttf" matches "D:\in\Arial.TTF". Any exception is swallowed, leaving
        /// installed false.
        /// </summary>
        public void UpdateInstalled()
        {
            installed = false;

            string nameTT = Family2RegistryName(this);
            RegistryKey LocalMachine = Registry.LocalMachine;
            try
            {
                RegistryKey ourKey = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
                if (ourKey != null)
                {
                    string FontPath = (string)ourKey.GetValue(nameTT);
                    ourKey.Close();

                    if (string.IsNullOrEmpty(FontPath))
                    {
                        installed = false;
                    }
                    else if (Path.GetFileName(Filename).ToLower().Equals(Path.GetFileName(FontPath.ToLower())))
                    {
                        installed = true;
                        WindowsFilename = FontPath;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Examples with FontName "Foo": a .ttf with Bold and Italic gives "Foo Bold Italic
        /// (TrueType)", and an empty style list gives "Foo (TrueType)". A .pfb or .pfm gives "Foo
        /// (Type 1)". A .fon or any other extension gives plain "Foo". The first test also accepts
        /// a single combined Bold|Italic entry.
        /// </summary>
        public static string Family2RegistryName(CFFont font)
        {
            string Style = string.Empty;
            string ext = Path.GetExtension(font.Filename).ToLower();

            if (ext.Equals(".ttf") || ext.Equals(".otf"))
            {
                if (font.FontStyles.Count == 0) return font.FontName + " (TrueType)";
                if (font.FontStyles.Contains(FontStyle.Italic | FontStyle.Bold) ||
                    (font.FontStyles.Contains(FontStyle.Italic) && font.FontStyles.Contains(FontStyle.Bold)))
                {
                    Style = " Bold Italic";
                }
                else if (font.FontStyles.Contains(FontStyle.Italic))
                {
                    Style = " Italic";
                }
                else if (font.FontStyles.Contains(FontStyle.Bold))
                {
                    Style = " Bold";
                }
                else if (font.FontStyles.Contains(FontStyle.Regular))
                {
                    Style = string.Empty;
                }
                return font.FontName + Style+ " (TrueType)";
            }
            else if (ext.Equals(".pfb") || ext.Equals(".pfm"))
            {
                return font.FontName + " (Type 1)";
            }
            else if (ext.Equals(".fon"))
            {
                return font.FontName;
            }

            return font.FontName;
        }
        
        internal string GetConcatFilename()
        {
            return this.GetOtherFolderConcatFilename(string.Empty);
        }

        /// <summary>
        /// The folder prefixes both parts. With "D:\f\", "a.pfm" and "a.pfb" this gives
        /// "D:\f\a.pfm|D:\f\a.pfb", and with an empty folder just "a.pfm|a.pfb".
        /// </summary>
        internal string GetOtherFolderConcatFilename(string otherfolder)
        {
            string fn = otherfolder + this.Filename;
            if (!string.IsNullOrEmpty(this.SecondaryFilename))
            {
                fn += "|" + otherfolder + this.SecondaryFilename;
            }
            return fn;
        }
    }
}
