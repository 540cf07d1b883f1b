/*
 * Wraps the GDI and user32 calls the library uses for fonts: it enumerates the fonts Windows has
 * loaded, reads a font file's family name, and loads or unloads font files either for this process
 * only or for the whole session. The structs mirror the native LOGFONT and ENUMLOGFONTEX layouts
 * so that the enumeration callback can marshal them. Each Add call pairs with the Remove call that
 * uses the same private or public flag. NotifyWindows can announce public changes to all top-level
 * windows.
 */
using System;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MelriVanLibrary
{
    public static class LOGFONThelper
    {
        /// <summary>
        /// Loads a font for this process only, and GDI drops it when the process ends, so no
        /// system-wide state is left behind.
        /// </summary>
        const uint FR_PRIVATE = 0x10;
        const byte DEFAULT_CHARSET = 1;
        const uint WM_FONTCHANGE = 0x001D;
        static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        /// <summary>
        /// The field order and the fixed 32-character face name must match the native layout, or
        /// the marshalled struct is read at the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }

        /// <summary>
        /// The native callback passes this struct by reference, and its three name fields have
        /// fixed lengths of 64, 32 and 32 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ENUMLOGFONTEX
        {
            public LOGFONT elfLogFont;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string elfFullName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string elfStyle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string elfScript;
        }

        public delegate bool LogfontCallback(ENUMLOGFONTEX lpelfe);
        delegate int EnumFontExDelegate(ref ENUMLOGFONTEX lpelfe, IntPtr lpntme, uint FontType, IntPtr lParam);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern int EnumFontFamiliesExW(IntPtr hdc, ref LOGFONT lpLogfont, EnumFontExDelegate lpEnumFontFamExProc, IntPtr lParam, uint dwFlags);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern int AddFontResourceExW(string lpszFilename, uint fl, IntPtr pdv);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern int RemoveFontResourceExW(string lpFileName, uint fl, IntPtr pdv);

        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        static extern bool PostMessageW(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        //hands each font family loaded in Windows to the callback, until it returns false
        public static void StartLogfontScanning(LogfontCallback callback)
        {
            // DEFAULT_CHARSET with an empty face name asks GDI to enumerate fonts of every name
            // rather than one named family.
            LOGFONT lf = new LOGFONT();
            lf.lfCharSet = DEFAULT_CHARSET;
            lf.lfFaceName = string.Empty;
            EnumFontExDelegate proc = delegate(ref ENUMLOGFONTEX lpelfe, IntPtr lpntme, uint FontType, IntPtr lParam)
            {
                // A nonzero return lets GDI go on and zero stops the enumeration, so a false from
                // the callback ends the scan early.
                return callback(lpelfe) ? 1 : 0;
            };

            // The screen's device context is enough for enumeration, and it is released in finally
            // even if the callback throws.
            IntPtr hdc = GetDC(IntPtr.Zero);
            try
            {
                EnumFontFamiliesExW(hdc, ref lf, proc, IntPtr.Zero, 0);
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, hdc);
                // Native code calls back into proc during EnumFontFamiliesExW, so proc is kept
                // reachable until that call has returned.
                GC.KeepAlive(proc);
            }
        }

        //the name of the font in the file; isTrueType is false for a Type 1 font, which GDI+ can't open
        public static string GetFontFamilyName(string file, bool isTrueType)
        {
            try
            {
                if (!isTrueType)
                {
                    // Type 1 files are read as text and the PostScript /FamilyName entry is taken:
                    // for example, "/FamilyName (Demo Sans) readonly def" yields "Demo Sans".
                    Match m = Regex.Match(File.ReadAllText(file), @"/FamilyName\s*\(([^)]*)\)");
                    return m.Success ? m.Groups[1].Value : string.Empty;
                }
                using (PrivateFontCollection pfc = new PrivateFontCollection())
                {
                    pfc.AddFontFile(file);
                    // Only the first family in the collection is returned.
                    return pfc.Families[0].Name;
                }
            }
            catch
            {
                // Any failure, such as an unreadable file or one GDI+ rejects, gives an empty name
                // instead of an exception.
                return string.Empty;
            }
        }

        public static int AddToPrivateFonts(string file)
        {
            // Returns the number of fonts added, or zero on failure.
            return AddFontResourceExW(file, FR_PRIVATE, IntPtr.Zero);
        }

        public static int RemoveFromPrivateFonts(string file)
        {
            // The flag must match the one used when the font was added, or the private font is not
            // removed.
            return RemoveFontResourceExW(file, FR_PRIVATE, IntPtr.Zero);
        }

        public static int AddToSystemActiveFonts(string file, bool notify)
        {
            // A zero flag makes the font visible to every process in the session until it is
            // removed or the session ends.
            int ret = AddFontResourceExW(file, 0, IntPtr.Zero);
            if (notify) NotifyWindows();
            return ret;
        }

        public static int RemoveFromPublicSystemFonts(string file, bool notify)
        {
            int ret = RemoveFontResourceExW(file, 0, IntPtr.Zero);
            if (notify) NotifyWindows();
            return ret;
        }

        public static void NotifyWindows()
        {
            // PostMessageW queues the broadcast and returns without waiting for the windows to
            // handle it.
            PostMessageW(HWND_BROADCAST, WM_FONTCHANGE, UIntPtr.Zero, IntPtr.Zero);
        }
    }
}
