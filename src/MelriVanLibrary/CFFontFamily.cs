/*
 * Groups CFFont entries under one family name and drives their installation, activation,
 * uninstallation and deletion on Windows. The installed and active setters only take effect after
 * PopulateFontInfo has set CanChangeInstallStatus or CanChangeActiveStatus, which it does when any
 * font has a file. They then call InstallFont or UninstallFont, or move files between
 * LOGFONThelper's private and system font lists and record the change in CFXMLConfig. A static
 * FontRegistry cache of the HKLM Fonts values is filled by ReadFontsRegistry, shared by all
 * families, and used to match file names in PopulateFontInfo and UnregisterFont. Registry changes
 * need the administrator role; without it the code shows a message and may open the Windows font
 * tools instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;

namespace MelriVanLibrary
{
    public class CFFontFamily : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Static, so changing it alters every later CalculateMostLikelyFamilyName call. At 0 only
        /// one trailing symbol and surrounding spaces are stripped. At 1 the '@' prefix and style
        /// words go too, and at 2 weight and width words as well.
        /// </summary>
        public static int maplevel = 2;
        const int FR_PRIVATE = 0x10;
        const int FR_NOT_ENUM = 0x20;

        /// <summary>
        /// Maps registry value names to their data, for example "Foo (TrueType)" to "foo.ttf", or a
        /// Type 1 entry to "foo.pfm|foo.pfb". It is filled only by ReadFontsRegistry.
        /// </summary>
        public static Dictionary<string, string> FontRegistry = new Dictionary<string, string>();

        /// <summary>
        /// Results of the install, uninstall and delete calls. SUCCESS is 0 and the rest follow in
        /// order.
        /// </summary>
        public enum INSTALLRESULT
        {
            SUCCESS=0,
            ALREADY_INSTALLED,
            NOT_INSTALLED,
            FILE_COPY_ERROR,
            REGISTRY_WRITE_ERROR,
            REGISTRY_READ_ERROR,
            UNAUTHORIZED_ACCESS_ERROR,
            GENERAL_ERROR
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [DisplayName("Font family")]
        [Description("The name of the font family")]
        [Category("Information")]
        public string FamilyNameGuess { set; get; }

        private string _FamilyName = "";
        public string FamilyName {
            // Like CFFont.FontName, each assignment recomputes FamilyNameGuess.
            set
            {
                _FamilyName = value;
                this.FamilyNameGuess = CalculateMostLikelyFamilyName(_FamilyName);
            }
            get {return this._FamilyName;}
        }
        
        private bool _installed = false;
        [Category("Information")]
        [Description("Is the font installed in Windows?")]
        [DisplayName("Installed")]
        public bool installed
        {
            get { return _installed; }
            // Ignored unless CanChangeInstallStatus is set. The new value is stored first and
            // reverted when the operation fails. Installing passes true so InstallFont shows no
            // admin notice, and keeps the flag on SUCCESS or ALREADY_INSTALLED. Uninstalling
            // reverts on any other result and, for an access error, offers the control panel fonts
            // page, blocking until it closes.
            set
            {
                if (CanChangeInstallStatus)
                {
                    _installed = value;
                    // Reads the property, which now returns the value just stored in _installed.
                    if (installed)
                    {
                        CFFontFamily.INSTALLRESULT ret = InstallFont(true);
                        if (ret != INSTALLRESULT.SUCCESS && ret != INSTALLRESULT.ALREADY_INSTALLED) _installed = false;
                    }
                    else
                    {
                        CFFontFamily.INSTALLRESULT ret = 
                            this.UninstallFont();
                        if (ret != CFFontFamily.INSTALLRESULT.SUCCESS)
                        {
                            _installed = true;
                            if (ret == INSTALLRESULT.UNAUTHORIZED_ACCESS_ERROR)
                            {
                                if (MessageBox.Show(
                                    "You need to run LanriLio as Administrator to uninstall fonts.\r\nWould you like to open the control panel instead?",
                                    "Sorry, not enough rights", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                                    == DialogResult.Yes)
                                {
                                    Process pr = Process.Start("control.exe", "fonts");
                                    pr.WaitForExit();
                                }
                            }
                            else
                            {
                                MessageBox.Show(
                                    "An error occured trying to uninstall the font.",
                                    "Error deleting font",
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                }
            }
        }

        public bool _active = false;
        [DisplayName("Active")]
        [Description("Is the font active in Windows?")]
        [Category("Information")]
        public bool active
        {
            get { return _active; }
            // Ignored unless CanChangeActiveStatus is set, and fonts without a file are skipped.
            // Activating moves each file pair from the private font list to the system active
            // fonts and records an ActiveFont entry. Deactivating does the reverse and removes the
            // entry. tempactive marks fonts held only as private fonts. Each config call loads and
            // saves the XML file.
            set
            {
                if (this.CanChangeActiveStatus)
                {
                    this._active = value;

                    foreach (CFFont f in this.fonts)
                    {
                        if (!string.IsNullOrEmpty(f.Filename))
                        {
                            if (active)
                            {
                                LOGFONThelper.RemoveFromPrivateFonts(f.GetConcatFilename());
                                LOGFONThelper.AddToSystemActiveFonts(f.GetConcatFilename(), true);
                                f.tempactive = false;
                                CFXMLConfig c = new CFXMLConfig();
                                c.Add("ActiveFont", f.GetConcatFilename());
                            }
                            else
                            {
                                LOGFONThelper.AddToPrivateFonts(f.GetConcatFilename());
                                LOGFONThelper.RemoveFromPublicSystemFonts(f.GetConcatFilename(), true);
                                f.tempactive = true;
                                CFXMLConfig c = new CFXMLConfig();
                                c.Remove("ActiveFont", f.GetConcatFilename());
                            }
                        }
                    }
                }
            }
        }

        [Description("Folder")]
        [DisplayName("Folder")]
        [Category("Information")]
        public string Folder
        {
            // Returns the directory of the first font with a filename, or "" when the list is null
            // or no font has a file.
            get
            {
                if (this.fonts == null) return "";
                foreach (CFFont F in fonts)
                {
                    if (!string.IsNullOrEmpty(F.Filename))
                    {
                        return Path.GetDirectoryName(F.Filename);
                    }
                }
                return "";
            }
        }

        [Description("Sample")]
        [DisplayName("Sample")]
        [Category("Information")]
        public bool sample
        {
            set;
            get;
        }

        /// <summary>
        /// Both stay false until PopulateFontInfo finds a font with a filename, so a family built
        /// only from enumerated fonts cannot be toggled.
        /// </summary>
        public bool CanChangeInstallStatus = false;
        public bool CanChangeActiveStatus = false;
        /// <summary>
        /// Starts true so the first PopulateFontInfo call runs. Later calls run only if it is set
        /// again or force is passed.
        /// </summary>
        public bool dirty = true;
        public bool CleanWhenMachineReboots = true;

        [Category("Information")]
        [Description("Fonts in this family")]
        public List<CFFont> fonts = new List<CFFont>();

        /// <summary>
        /// The family is named from the LOGFONT face name and starts with one file-less font built
        /// from the same record.
        /// </summary>
        public CFFontFamily(LOGFONThelper.ENUMLOGFONTEX myELogFont)
        {
            this.FamilyName = myELogFont.elfLogFont.lfFaceName;
            this.active = true;
            this.fonts.Add(new CFFont(myELogFont));
        }

        /// <summary>
        /// The administrator path copies each font's files into %windir%\Fonts and registers them.
        /// Any early return leaves earlier fonts copied and registered but the installed flags
        /// untouched. Unlike Family2RegistryName, the value name here carries no style word, and
        /// .otf files also get "(TrueType)". An IOException maps to ALREADY_INSTALLED and any other
        /// exception to GENERAL_ERROR.
        /// </summary>
        public INSTALLRESULT InstallFont(bool ShownAdminWarning)
        {
            INSTALLRESULT Ret = INSTALLRESULT.SUCCESS;
            string WindowsFontsFolder = string.Empty;

            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                try
                {
                    // Ends with a backslash so bare file names can be appended directly.
                    WindowsFontsFolder = Environment.GetEnvironmentVariable("windir") + @"\Fonts\";
                    foreach (CFFont Font in fonts)
                    {
                        if (!string.IsNullOrEmpty(Font.Filename))
                        {
                            // A file with the same name already in the Fonts folder is not
                            // overwritten; the copy is skipped.
                            if (!File.Exists(WindowsFontsFolder + Path.GetFileName(Font.Filename)))
                            {
                                File.Copy(Font.Filename, WindowsFontsFolder + Path.GetFileName(Font.Filename));
                            }
                            
                            if (!string.IsNullOrEmpty(Font.SecondaryFilename) &&
                                !File.Exists(WindowsFontsFolder + Path.GetFileName(Font.SecondaryFilename)))
                            {
                                File.Copy(Font.SecondaryFilename, WindowsFontsFolder + Path.GetFileName(Font.SecondaryFilename));
                            }

                            // Only the main file's presence is checked after copying; a missing
                            // secondary file is not reported here.
                            if (!File.Exists(WindowsFontsFolder + Path.GetFileName(Font.Filename)))
                            {
                                return INSTALLRESULT.FILE_COPY_ERROR;
                            }

                            string FontNameTT = Font.FontName + " (TrueType)";
                            if (Font.Filename.ToLower().EndsWith(".pfb") || Font.Filename.ToLower().EndsWith(".pfm"))
                            {
                                FontNameTT = Font.FontName + " (Type 1)";
                            }

                            RegistryKey LocalMachine = Registry.LocalMachine;
                            try
                            {
                                // Opened read-only just to test whether a value with this name
                                // already exists; a missing key counts as a read error.
                                RegistryKey reg = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
                                if (reg == null)
                                {
                                    return INSTALLRESULT.REGISTRY_READ_ERROR;
                                }
                                string FontPath =
                                    (string)reg.GetValue(FontNameTT);
                                reg.Close();

                                if (!string.IsNullOrEmpty(FontPath))
                                {
                                    Ret = INSTALLRESULT.ALREADY_INSTALLED;
                                    // This font is neither activated nor written again, but the
                                    // loop goes on. Ret stays ALREADY_INSTALLED even if later
                                    // fonts are registered.
                                    continue;
                                }

                            }
                            catch
                            {
                                return INSTALLRESULT.REGISTRY_READ_ERROR;
                            }

                            LOGFONThelper.AddToSystemActiveFonts(Font.GetConcatFilename(), true);

                            try
                            {
                                // CreateSubKey opens the key writable, creating it if absent. A
                                // failure here ends the whole install with REGISTRY_WRITE_ERROR.
                                RegistryKey ourKey = LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
                                // Only file names are stored, relative to the Fonts folder:
                                // "foo.ttf", or "foo.pfm|foo.pfb" for a pair.
                                ourKey.SetValue(FontNameTT, 
                                    Path.GetFileName(Font.Filename) + 
                                    (string.IsNullOrEmpty(Font.SecondaryFilename)?
                                    string.Empty :
                                    "|" + Path.GetFileName(Font.SecondaryFilename)));
                                ourKey.Close();
                            }
                            catch
                            {
                                return INSTALLRESULT.REGISTRY_WRITE_ERROR;
                            }
                        }
                    }
                    // Reached only when no font caused an early return, including when every font
                    // was already registered.
                    _installed = true;
                    foreach (CFFont Font in fonts)
                    {
                        Font.installed = true;
                    }
                }
                
                catch (IOException ex)
                {
                    Console.WriteLine("Exception: Font probably already exists:"+ex);
                    Ret = INSTALLRESULT.ALREADY_INSTALLED;
                }

                catch (Exception ex)
                {
                    Console.WriteLine("Exception: What now? " + ex);
                    Ret = INSTALLRESULT.GENERAL_ERROR;
                }
            }
            else
            {
                // The notice shows only when the caller passes false. The assignment below changes
                // just the local copy of the parameter, so the caller's value stays the same.
                if (ShownAdminWarning == false)
                {
                    MessageBox.Show(
                        "LanriLio will now launch the Windows Font Installer for each font file. " +
                        "For a smoother font installation experience, run LanriLio in administrator mode next time.",
                        @"Just so you know...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    ShownAdminWarning = true;
                    Ret = INSTALLRESULT.SUCCESS;
                }

                // Each primary file opens with its default shell handler, and the code waits for
                // each before the next. SecondaryFilename is never opened, and the result is
                // whatever Ret holds, SUCCESS here.
                foreach (CFFont Font in fonts)
                {
                    if (!string.IsNullOrEmpty(Font.Filename))
                    {
                        Process p = Process.Start(Font.Filename);
                        p.WaitForExit();
                    }
                }
            }
            return Ret;
        }

        public INSTALLRESULT UninstallFont()
        {
            return UninstallFont(this);
        }

        /// <summary>
        /// Refreshes FontRegistry, then deletes every registry value whose first or second '|' part
        /// has the same file name as any font, ignoring case. "foo.pfm|foo.pfb" matches Filename
        /// "D:\in\Foo.PFB". Only the registry value is deleted; the cached entry stays until the
        /// next refresh. Once the admin check passes it returns SUCCESS, even when a deletion
        /// failed.
        /// </summary>
        public static INSTALLRESULT UnregisterFont(ref CFFontFamily FF)
        {
            if (!(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(
                 WindowsBuiltInRole.Administrator)))
            {
                if (MessageBox.Show("You need to run LanriLio as Administrator to delete fonts.\r\nWould you like to open the control panel instead?",
                    "Sorry, not enough rights", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == DialogResult.Yes)
                {
                    Process pr = Process.Start("control.exe", "fonts");
                    pr.WaitForExit();
                }
                return INSTALLRESULT.GENERAL_ERROR;
            }

            CFFontFamily.ReadFontsRegistry(true);

            char[] delimiters = new char[] { '|' };
            bool deleted = false;

            foreach (CFFont f in FF.fonts)
            {
                foreach (string s in FontRegistry.Keys)
                {
                    string[] AFilenames = FontRegistry[s].ToLower().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (AFilenames.Length == 0) continue;

                    if (Path.GetFileName(AFilenames[0]).Equals(Path.GetFileName(f.Filename).ToLower()) ||
                        (AFilenames.Length > 1 && Path.GetFileName(AFilenames[1]).Equals(Path.GetFileName(f.Filename).ToLower())))
                    {
                        try
                        {
                            RegistryKey LocalMachine = Registry.LocalMachine;

                            RegistryKey ourKey = LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
                            ourKey.DeleteValue(s);
                            ourKey.Close();

                            FF._installed = false;

                            deleted = true;
                        }
                        catch
                        {
                            Console.WriteLine("Couldn't delete key: " + s);
                        }
                    }
                }
            }

            // If nothing was deleted the family is treated as still installed. Every font is still
            // marked uninstalled and removed from the system font list below.
            if (!deleted) FF._installed = true;

            foreach (CFFont font in FF.fonts)
            {
                font.installed = false;
                LOGFONThelper.RemoveFromPublicSystemFonts(font.GetConcatFilename(), false);
            }
            LOGFONThelper.NotifyWindows();
            return INSTALLRESULT.SUCCESS;
        }

        /// <summary>
        /// The role is checked here first, so callers get UNAUTHORIZED_ACCESS_ERROR and
        /// UnregisterFont's own prompt is not reached along this path.
        /// </summary>
        static public INSTALLRESULT UninstallFont(CFFontFamily FF)
        {
            if (!(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(
                 WindowsBuiltInRole.Administrator)))
            {
                return INSTALLRESULT.UNAUTHORIZED_ACCESS_ERROR;
            }

            return UnregisterFont(ref FF);
        }

        /// <summary>
        /// Unregisters first, then deletes each font's files, removes its ActiveFont entry and
        /// drops it from the list. An access error returns at once and leaves the remaining fonts
        /// in place. Other failures set GENERAL_ERROR, keep the font and move on.
        /// </summary>
        static public INSTALLRESULT DeleteFont(CFFontFamily FF)
        {
            if (!(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(
                 WindowsBuiltInRole.Administrator)))
            {
                return CFFontFamily.INSTALLRESULT.UNAUTHORIZED_ACCESS_ERROR;
            }

            INSTALLRESULT ret = CFFontFamily.UnregisterFont(ref FF);
            
            for (int fontcount=0; fontcount < FF.fonts.Count; fontcount++)
            {
                CFFont f = FF.fonts[fontcount];
                try
                {
                    if (!string.IsNullOrEmpty(f.Filename))
                    {
                        File.Delete(f.Filename);
                        if (!string.IsNullOrEmpty(f.SecondaryFilename))
                        {
                            File.Delete(f.SecondaryFilename);
                        }
                        CFXMLConfig c = new CFXMLConfig();
                        c.Remove("ActiveFont", f.GetConcatFilename());
                        
                        FF.fonts.RemoveAt(fontcount);
                        // RemoveAt shifts the next font into this index, so stepping back keeps it
                        // from being skipped. Fonts without a filename are never removed.
                        fontcount--;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    return CFFontFamily.INSTALLRESULT.UNAUTHORIZED_ACCESS_ERROR;
                }
                catch
                {
                    Console.WriteLine("Couldn't uninstall " + f.Filename);
                    ret = CFFontFamily.INSTALLRESULT.GENERAL_ERROR;
                }
            }
            return ret;
        }

        

        /// <summary>
        /// Runs only when dirty or forced. With refresh, the registry cache is reloaded and each
        /// font checks its exact registry name through UpdateInstalled. Fonts still not installed
        /// are then matched by file name against every cached value. The family counts as installed
        /// if any font is.
        /// </summary>
        public void PopulateFontInfo(bool refresh, bool force)
        {
            if (dirty == false && force==false) return;
            dirty = false;

            CFFontFamily.ReadFontsRegistry(refresh);
            this._installed = false;
            
            for (int i = 0; i < fonts.Count; i++)
            {
                CFFont Font = fonts[i];
                if (refresh) Font.UpdateInstalled();

                if (!string.IsNullOrEmpty(Font.Filename))
                {
                    CanChangeActiveStatus = true;
                    CanChangeInstallStatus = true;
                }
                char[] delimiters = new char[] { '|' };
                try
                {
                    if (Font.installed == false)
                    {
                        // Matching uses only the registry data, not the value name, so a file
                        // counts as installed under whatever name it was registered. The first
                        // match sets WindowsFilename to the whole value, for example
                        // "foo.pfm|foo.pfb".
                        foreach (string s in FontRegistry.Values)
                        {
                            string[] Filenames = s.ToLower().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            if (Filenames.Length == 0) continue;

                            if (Path.GetFileName(Filenames[0]).Equals(Path.GetFileName(Font.Filename).ToLower()) ||
                                (Filenames.Length > 1 && Path.GetFileName(Filenames[1]).Equals(Path.GetFileName(Font.Filename).ToLower())))
                            {
                                if (Font.installed == false)
                                {
                                    Font.installed = true;
                                    Font.WindowsFilename = s;
                                }
                            }
                        }
                    }
                    if (Font.installed)
                    {
                        this._installed = true;
                    }
                }
                catch
                {

                }
            }
        }

        private static void ReadFontsRegistry(bool refresh)
        {
            // Reloads only when the cache is empty or a refresh is asked for. It clears first so
            // values deleted from the registry disappear from the cache.
            if (FontRegistry.Count == 0 || refresh==true)
            {
                FontRegistry.Clear();
                RegistryKey LocalMachine = Registry.LocalMachine;
                RegistryKey ourKey = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
                string[] names = ourKey.GetValueNames();
                foreach (string name in names)
                {
                    FontRegistry.Add(name, ourKey.GetValue(name).ToString());
                }
                ourKey.Close();
            }
        }

        /// <summary>
        /// Orders by FamilyName. Anything that is not a CFFontFamily, null included, throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            CFFontFamily Other = obj as CFFontFamily;

            if (Other != null)
            {
                return this.FamilyName.CompareTo(Other.FamilyName);
            }
            throw new ArgumentException("Other object not CFFontFamily");
        }

        /// <summary>
        /// Each suffix test runs once, in order, on the lowered name. "Arial Bold Italic" loses "
        /// italic" but not " bold", because the bold test ran first, giving "arial bold".
        /// "Foo-Roman" gives "foo", and at level 2 "Baz Light" gives "baz".
        /// </summary>
        public static string CalculateMostLikelyFamilyName(string name)
        {
            string fam = name.ToLower();

            if (fam.StartsWith("@") && maplevel >= 1) fam = fam.Substring(1);

            if (maplevel >= 1)
            {
                if (fam.EndsWith(" r") || fam.EndsWith(" h") ||
                    fam.EndsWith(" m") || fam.EndsWith(" b") ||
                    fam.EndsWith(" i") || fam.EndsWith(" l"))
                {
                    // Drops a single-letter style suffix together with its space: "garamond b"
                    // becomes "garamond".
                    fam = fam.Substring(0, fam.Length - 2);
                }
                if (fam.EndsWith(" el") ||
                    fam.EndsWith(" e.") ||
                    fam.EndsWith(" j."))
                {
                    fam = fam.Substring(0, fam.Length - 3);
                }
            }
            if (maplevel >= 1)
            {
                if (fam.EndsWith(" regular")) fam = fam.Substring(0, fam.Length - 8);
                if (fam.EndsWith(" bold")) fam = fam.Substring(0, fam.Length - 5);
                if (fam.EndsWith(" italic")) fam = fam.Substring(0, fam.Length - 7);
                if (fam.EndsWith("bolditalic")) fam = fam.Substring(0, fam.Length - 10);
                if (fam.EndsWith("oblique")) fam = fam.Substring(0, fam.Length - 7);
                if (fam.EndsWith("book")) fam = fam.Substring(0, fam.Length - 4);
                if (fam.EndsWith("-roman")) fam = fam.Substring(0, fam.Length - 6);
                // Removes one separator left over by an earlier strip, for example "foo-" from
                // "foo-book", so the tests after it see a clean ending.
                if (fam.EndsWith(" ") || fam.EndsWith("-")) fam = fam.Substring(0, fam.Length - 1);
                if (fam.EndsWith("demi")) fam = fam.Substring(0, fam.Length - 4);
            }
            if (maplevel >= 2)
            {
                if (fam.EndsWith(" black")) fam = fam.Substring(0, fam.Length - 6);
                if (fam.EndsWith(" light")) fam = fam.Substring(0, fam.Length - 6);
                if (fam.EndsWith(" semibold")) fam = fam.Substring(0, fam.Length - 9);
                if (fam.EndsWith(" smbd")) fam = fam.Substring(0, fam.Length - 5);
                if (fam.EndsWith(" cond")) fam = fam.Substring(0, fam.Length - 5);
                if (fam.EndsWith(" light")) fam = fam.Substring(0, fam.Length - 6);
                if (fam.EndsWith(" sketch")) fam = fam.Substring(0, fam.Length - 6);
                if (fam.EndsWith(" tilt")) fam = fam.Substring(0, fam.Length - 5);
            }
            // Strips one trailing symbol at every maplevel; Trim then removes any spaces still
            // left at either end.
            if (fam.EndsWith("-") || fam.EndsWith(">") || fam.EndsWith("<") || fam.EndsWith("+") || fam.EndsWith("*") || fam.EndsWith("$")) fam = fam.Substring(0, fam.Length - 1);

            return fam.Trim();
        }
    }
}
