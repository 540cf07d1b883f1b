/*
 * STAND-IN for the Win32 font calls of gdi32.dll and user32.dll, which these machines lack.
 * It exports only what LOGFONThelper calls. MelriVanLibrary.dll.config maps gdi32.dll and
 * user32.dll to this library under Mono; on Windows the real DLLs are used.
 *
 * The font table it keeps:
 *  - the font files in %windir%\Fonts, loaded on the first call (what Windows loads at start);
 *  - the session's fonts (AddFontResourceExW without FR_PRIVATE), kept in %windir%\SessionFonts.txt
 *    so that a later process still sees them, as Windows keeps them until logoff;
 *  - this process's private fonts (FR_PRIVATE).
 * Names are read with fontconfig; for a "file.pfm|file.pfb" pair, from the .pfb.
 * Nothing here listens to WM_FONTCHANGE: the broadcast just returns.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <fontconfig/fontconfig.h>
#include <fontconfig/fcfreetype.h>

#define FR_PRIVATE 0x10
#define MAX_FONTS 4096

typedef uint16_t WCHAR;

typedef struct
{
    int32_t lfHeight, lfWidth, lfEscapement, lfOrientation, lfWeight;
    uint8_t lfItalic, lfUnderline, lfStrikeOut, lfCharSet;
    uint8_t lfOutPrecision, lfClipPrecision, lfQuality, lfPitchAndFamily;
    WCHAR lfFaceName[32];
} LOGFONTW;

typedef struct
{
    LOGFONTW elfLogFont;
    WCHAR elfFullName[64];
    WCHAR elfStyle[32];
    WCHAR elfScript[32];
} ENUMLOGFONTEXW;

typedef int (*FONTENUMPROCW)(const ENUMLOGFONTEXW *, const void *, uint32_t, intptr_t);

static char *windows_fonts[MAX_FONTS];
static int windows_count = -1;
static char *private_fonts[MAX_FONTS];
static int private_count = 0;

/* UTF-16 to UTF-8, with backslashes read as '/' */
static char *to_utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

static void to_wchar(const char *s, WCHAR *out, int size)
{
    int n = 0;
    while (*s && n < size - 1)
    {
        uint32_t c = (unsigned char)*s++;
        if (c >= 0xF0) { c = (c & 0x07) << 18; c |= (*s++ & 0x3F) << 12; c |= (*s++ & 0x3F) << 6; c |= *s++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 0x0F) << 12; c |= (*s++ & 0x3F) << 6; c |= *s++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= *s++ & 0x3F; }
        if (c >= 0x10000)
        {
            if (n + 2 >= size) break;
            c -= 0x10000;
            out[n++] = 0xD800 + (c >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = (WCHAR)c;
    }
    out[n] = 0;
}

/* the font set of an entry: a file, or "file.pfm|file.pfb" read from its .pfb */
static FcFontSet *query(const char *entry)
{
    const char *file = strrchr(entry, '|');
    FcFontSet *set = FcFontSetCreate();
    FcFreeTypeQueryAll((const FcChar8 *)(file ? file + 1 : entry), -1, NULL, NULL, set);
    return set;
}

/* the Windows family name of a face: fontconfig's first family, the name that GDI+ (libgdiplus) reads
   for the same file, as GDI and GDI+ read one and the same name on Windows */
static const char *family_name(FcPattern *face)
{
    FcChar8 *name;
    return FcPatternGetString(face, FC_FAMILY, 0, &name) == FcResultMatch ? (const char *)name : NULL;
}

static char *session_file(void)
{
    const char *windir = getenv("windir");
    if (windir == NULL) return NULL;
    char *path = malloc(strlen(windir) + 20);
    sprintf(path, "%s/SessionFonts.txt", windir);
    return path;
}

static int read_session(char **fonts)
{
    int count = 0;
    char line[4096];
    char *path = session_file();
    FILE *f = path ? fopen(path, "r") : NULL;
    free(path);
    if (f == NULL) return 0;
    while (count < MAX_FONTS && fgets(line, sizeof line, f))
    {
        line[strcspn(line, "\n")] = 0;
        if (line[0]) fonts[count++] = strdup(line);
    }
    fclose(f);
    return count;
}

static void write_session(char **fonts, int count)
{
    char *path = session_file();
    FILE *f = path ? fopen(path, "w") : NULL;
    free(path);
    if (f == NULL) return;
    for (int i = 0; i < count; i++) fprintf(f, "%s\n", fonts[i]);
    fclose(f);
}

static void load_windows_fonts(void)
{
    if (windows_count >= 0) return;
    windows_count = 0;
    const char *windir = getenv("windir");
    if (windir == NULL) return;
    char folder[4096];
    snprintf(folder, sizeof folder, "%s/Fonts", windir);
    DIR *dir = opendir(folder);
    if (dir == NULL) return;
    struct dirent *e;
    while ((e = readdir(dir)) != NULL && windows_count < MAX_FONTS)
    {
        if (e->d_name[0] == '.') continue;
        char *path = malloc(strlen(folder) + strlen(e->d_name) + 2);
        sprintf(path, "%s/%s", folder, e->d_name);
        windows_fonts[windows_count++] = path;
    }
    closedir(dir);
}

static int remove_entry(char **fonts, int *count, const char *entry)
{
    for (int i = 0; i < *count; i++)
    {
        if (strcmp(fonts[i], entry) == 0)
        {
            free(fonts[i]);
            memmove(fonts + i, fonts + i + 1, (*count - i - 1) * sizeof(char *));
            (*count)--;
            return 1;
        }
    }
    return 0;
}

int AddFontResourceExW(const WCHAR *name, uint32_t fl, void *res)
{
    load_windows_fonts();
    char *entry = to_utf8(name);
    FcFontSet *set = query(entry);
    int loaded = set->nfont;
    FcFontSetDestroy(set);
    if (loaded == 0) { free(entry); return 0; }
    if (fl & FR_PRIVATE)
    {
        if (private_count < MAX_FONTS) private_fonts[private_count++] = entry;
        return loaded;
    }
    char *session[MAX_FONTS];
    int count = read_session(session);
    if (count < MAX_FONTS) session[count++] = entry;
    write_session(session, count);
    for (int i = 0; i < count; i++) free(session[i]);
    return loaded;
}

int RemoveFontResourceExW(const WCHAR *name, uint32_t fl, void *res)
{
    load_windows_fonts();
    char *entry = to_utf8(name);
    int removed;
    if (fl & FR_PRIVATE)
    {
        removed = remove_entry(private_fonts, &private_count, entry);
    }
    else
    {
        char *session[MAX_FONTS];
        int count = read_session(session);
        removed = remove_entry(session, &count, entry);
        if (removed) write_session(session, count);
        for (int i = 0; i < count; i++) free(session[i]);
    }
    free(entry);
    return removed;
}

int EnumFontFamiliesExW(void *hdc, const LOGFONTW *lf, FONTENUMPROCW proc, intptr_t lParam, uint32_t flags)
{
    load_windows_fonts();
    char *session[MAX_FONTS];
    int session_count = read_session(session);
    char **lists[] = { windows_fonts, session, private_fonts };
    int counts[] = { windows_count, session_count, private_count };
    char *seen[MAX_FONTS];
    int seen_count = 0, ret = 1;

    for (int l = 0; l < 3 && ret; l++)
    {
        for (int i = 0; i < counts[l] && ret; i++)
        {
            FcFontSet *set = query(lists[l][i]);
            for (int j = 0; j < set->nfont && ret; j++)
            {
                const char *family = family_name(set->fonts[j]);
                int known = family == NULL;
                for (int k = 0; k < seen_count && !known; k++) known = strcmp(seen[k], family) == 0;
                if (known || seen_count >= MAX_FONTS) continue;
                seen[seen_count++] = strdup(family);

                ENUMLOGFONTEXW elf;
                memset(&elf, 0, sizeof elf);
                elf.elfLogFont.lfCharSet = lf->lfCharSet;
                elf.elfLogFont.lfWeight = 400;
                to_wchar(family, elf.elfLogFont.lfFaceName, 32);
                to_wchar(family, elf.elfFullName, 64);
                ret = proc(&elf, NULL, 0, lParam);
            }
            FcFontSetDestroy(set);
        }
    }
    for (int k = 0; k < seen_count; k++) free(seen[k]);
    for (int i = 0; i < session_count; i++) free(session[i]);
    return ret;
}

void *GetDC(void *hwnd)
{
    return (void *)1;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    return 1;
}

int PostMessageW(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
    return 1;
}
