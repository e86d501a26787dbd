/* Stand-in for the two Win32 kernel32 INI calls that Common/INIFileHelper.cs and AppIniFileHelper.cs
 * declare with [DllImport("kernel32")], built as libkernel32.so for Linux. .NET passes their strings
 * as UTF-8 (CharSet.Ansi, the default) and the StringBuilder as a byte buffer of at least `size` bytes.
 * Files are plain INI text: "[section]" lines, "key=value" lines, ';' comments; section and key names
 * match without regard to ASCII case, values are trimmed and lose one pair of enclosing quotes. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { const char *s; size_t n; } span;

static span trim(const char *s, size_t n)
{
    while (n && isspace((unsigned char)*s)) { s++; n--; }
    while (n && isspace((unsigned char)s[n - 1])) n--;
    return (span){ s, n };
}

static int same(span a, const char *b)
{
    return strlen(b) == a.n && strncasecmp(a.s, b, a.n) == 0;
}

static char *load(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    char *buf = NULL;
    *len = 0;
    if (!f) return NULL;
    for (size_t got;;) {
        char *grown = realloc(buf, *len + 4096 + 1);
        if (!grown) { free(buf); fclose(f); return NULL; }
        buf = grown;
        if ((got = fread(buf + *len, 1, 4096, f)) == 0) break;
        *len += got;
    }
    fclose(f);
    buf[*len] = 0;
    return buf;
}

/* Walks the lines of `text` and finds `key` in `section`. Returns 1 and the key line's bounds when it
 * is there; otherwise `sec_end` is the offset just past the section's last non-blank line (-1 when the
 * section is missing). */
static int find(const char *text, size_t len, const char *section, const char *key,
                size_t *line, size_t *line_end, long *sec_end)
{
    int in = 0;
    *sec_end = -1;
    for (size_t pos = len >= 3 && memcmp(text, "\xEF\xBB\xBF", 3) == 0 ? 3 : 0; pos < len;) {  /* BOM */
        size_t end = pos, next;
        while (end < len && text[end] != '\n') end++;
        next = end < len ? end + 1 : end;
        if (end > pos && text[end - 1] == '\r') end--;
        span t = trim(text + pos, end - pos);
        if (t.n && t.s[0] == '[') {
            const char *close = memchr(t.s, ']', t.n);
            in = close && same(trim(t.s + 1, close - t.s - 1), section) && *sec_end < 0;
            if (in) *sec_end = (long)next;
        } else if (in && t.n) {
            *sec_end = (long)next;
            const char *eq = t.s[0] == ';' ? NULL : memchr(t.s, '=', t.n);
            if (eq && same(trim(t.s, eq - t.s), key)) { *line = pos; *line_end = end; return 1; }
        }
        pos = next;
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    size_t len, line, line_end;
    long sec_end;
    span v = { def ? def : "", def ? strlen(def) : 0 };
    if (!ret || size <= 0) return 0;
    char *text = path ? load(path, &len) : NULL;
    if (text && section && key && find(text, len, section, key, &line, &line_end, &sec_end)) {
        const char *eq = memchr(text + line, '=', line_end - line);
        v = trim(eq + 1, text + line_end - eq - 1);
        if (v.n >= 2 && (v.s[0] == '"' || v.s[0] == '\'') && v.s[v.n - 1] == v.s[0]) { v.s++; v.n -= 2; }
    } else {
        v = trim(v.s, v.n);
    }
    size_t n = v.n < (size_t)size - 1 ? v.n : (size_t)size - 1;
    while (n < v.n && n && ((unsigned char)v.s[n] & 0xC0) == 0x80) n--;  /* don't cut a UTF-8 char */
    memcpy(ret, v.s, n);
    ret[n] = 0;
    free(text);
    return (int)n;
}

/* Declared as returning C# long (64 bits). Sets key=val, adding the file, the section or the key when
 * missing. */
int64_t WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    size_t len = 0, line, line_end;
    long sec_end;
    if (!section || !key || !val || !path) return 0;
    char *text = load(path, &len);
    if (!text) text = calloc(1, 1);
    const char *nl = strstr(text, "\r\n") ? "\r\n" : "\n";
    FILE *f = fopen(path, "wb");
    if (!f) { free(text); return 0; }
    if (find(text, len, section, key, &line, &line_end, &sec_end)) {
        size_t eq = (const char *)memchr(text + line, '=', line_end - line) - text + 1;
        fwrite(text, 1, eq, f);
        fputs(val, f);
        fwrite(text + line_end, 1, len - line_end, f);
    } else {
        size_t at = sec_end < 0 ? len : (size_t)sec_end;
        fwrite(text, 1, at, f);
        if (at && text[at - 1] != '\n') fputs(nl, f);
        if (sec_end < 0) fprintf(f, "[%s]%s", section, nl);
        fprintf(f, "%s=%s%s", key, val, nl);
        fwrite(text + at, 1, len - at, f);
    }
    int ok = fclose(f) == 0;
    free(text);
    return ok;
}
