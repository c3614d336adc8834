/*
 * Stand-in for the two Win32 calls the project declares, loaded under Mono through the dllmap in
 * ReadWriteIniFile.dll.config and AlriLin.dll.config.
 * GetPrivateProfileString (kernel32) reads an INI file for real: the section and key are matched
 * without regard to case, spaces around names and values are dropped, as are quotes around a
 * value; a missing file, section or key gives the default. The value is cut to size - 1 characters
 * and the count copied is returned. Strings are UTF-16, as Mono passes CharSet.Unicode; the path's
 * backslashes are read as slashes.
 * IsWindow (user32): there are no windows on this machine, so no handle is one.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef uint16_t wchar;

static char *to_utf8(const wchar *s)
{
    size_t n = 0, o = 0;
    while (s && s[n]) n++;
    char *r = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | (c >> 6); r[o++] = 0x80 | (c & 0x3F); }
        else { r[o++] = 0xE0 | (c >> 12); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    r[o] = 0;
    return r;
}

/* Copies UTF-8 text into the UTF-16 buffer, at most size - 1 characters; returns the count. */
static int copy_out(const char *s, wchar *out, int size)
{
    int n = 0;
    if (size <= 0) return 0;
    while (*s && n < size - 1) {
        unsigned char c = (unsigned char)*s;
        unsigned v;
        if (c < 0x80) { v = c; s += 1; }
        else if ((c & 0xE0) == 0xC0 && s[1]) { v = ((c & 0x1F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (s[1] && s[2]) { v = ((c & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else break;
        out[n++] = (wchar)v;
    }
    out[n] = 0;
    return n;
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

int GetPrivateProfileString(const wchar *section, const wchar *key, const wchar *def,
                            wchar *value, int size, const wchar *path)
{
    char *sec = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *p = to_utf8(path);
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    char *found = NULL, line[4096];
    int in_section = 0;
    FILE *f = fopen(p, "r");
    while (f && !found && fgets(line, sizeof line, f)) {
        char *t = trim(line);
        if (*t == '[') {
            char *e = strchr(t, ']');
            if (e) *e = 0;
            in_section = strcasecmp(trim(t + 1), sec) == 0;
        } else if (in_section && *t != ';' && *t != '#') {
            char *eq = strchr(t, '=');
            if (!eq) continue;
            *eq = 0;
            if (strcasecmp(trim(t), k) != 0) continue;
            char *v = trim(eq + 1);
            size_t n = strlen(v);
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = 0; v++; }
            found = strdup(v);
        }
    }
    if (f) fclose(f);
    int n = copy_out(found ? found : d, value, size);
    free(found); free(sec); free(k); free(d); free(p);
    return n;
}

int IsWindow(void *hwnd)
{
    (void)hwnd;
    return 0;
}
