/* Stand-in for the Windows DLLs ZW.NET calls via P/Invoke: kernel32's
 * GetPrivateProfileStringW / WritePrivateProfileStringW and user32's SetForegroundWindow.
 * Built as libzwwin32.so by win32.targets; Mono reaches it through the dllmap entries in
 * src/ZW.NET.dll.config. API strings are UTF-16; INI files are UTF-8 on disk (a UTF-8 BOM is
 * skipped on read and kept on write). '\' in file names is taken as '/'.
 * Section and key names match case-insensitively (ASCII letters only). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *p; size_t n, cap; } buf;

static void put(buf *b, const char *s, size_t n)
{
    if (!b->p || b->n + n + 1 > b->cap) {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}

static void insert(buf *b, size_t at, const char *s)
{
    size_t n = strlen(s), tail = b->n - at;
    put(b, s, n); /* grows the buffer; the bytes are moved into place below */
    memmove(b->p + at + n, b->p + at, tail);
    memcpy(b->p + at, s, n);
}

/* NUL-terminated UTF-16 to a new UTF-8 string (NULL stays NULL); bad surrogates become U+FFFD. */
static char *to_utf8(const uint16_t *w)
{
    buf b = {0};
    if (!w) return NULL;
    put(&b, "", 0);
    for (; *w; w++) {
        uint32_t c = *w;
        unsigned char u[4];
        size_t n;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00);
            w++;
        } else if (c >= 0xD800 && c < 0xE000) {
            c = 0xFFFD;
        }
        if (c < 0x80) { u[0] = c; n = 1; }
        else if (c < 0x800) { u[0] = 0xC0 | c >> 6; u[1] = 0x80 | (c & 0x3F); n = 2; }
        else if (c < 0x10000) { u[0] = 0xE0 | c >> 12; u[1] = 0x80 | (c >> 6 & 0x3F); u[2] = 0x80 | (c & 0x3F); n = 3; }
        else { u[0] = 0xF0 | c >> 18; u[1] = 0x80 | (c >> 12 & 0x3F); u[2] = 0x80 | (c >> 6 & 0x3F); u[3] = 0x80 | (c & 0x3F); n = 4; }
        put(&b, (const char *)u, n);
    }
    return b.p;
}

/* n bytes of UTF-8 to UTF-16 in o (room for n units is enough); bad bytes become U+FFFD. */
static size_t utf16_from(const char *s, size_t n, uint16_t *o)
{
    static const uint32_t least[] = { 0, 0x80, 0x800, 0x10000 };
    const unsigned char *p = (const unsigned char *)s, *e = p + n;
    size_t k = 0;
    while (p < e) {
        uint32_t c = *p++;
        int more, i, ok;
        if (c < 0x80) more = 0;
        else if (c >= 0xC2 && c < 0xE0) { c &= 0x1F; more = 1; }
        else if (c >= 0xE0 && c < 0xF0) { c &= 0x0F; more = 2; }
        else if (c >= 0xF0 && c < 0xF5) { c &= 0x07; more = 3; }
        else { o[k++] = 0xFFFD; continue; }
        ok = e - p >= more;
        for (i = 0; ok && i < more; i++) ok = (p[i] & 0xC0) == 0x80;
        if (!ok) { o[k++] = 0xFFFD; continue; }
        for (i = 0; i < more; i++) c = c << 6 | (p[i] & 0x3F);
        p += more;
        if (c < least[more] || c > 0x10FFFF || (c >= 0xD800 && c < 0xE000)) c = 0xFFFD;
        if (c >= 0x10000) {
            c -= 0x10000;
            o[k++] = 0xD800 | c >> 10;
            o[k++] = 0xDC00 | (c & 0x3FF);
        } else {
            o[k++] = c;
        }
    }
    return k;
}

/* Copies UTF-8 text into the caller's buffer: at most size-1 units plus a NUL. When list is set
 * the text is NUL-separated names; a truncated list ends in two NULs and gives size-2, as Windows. */
static int copy_out(const char *s, size_t n, uint16_t *dst, int size, int list)
{
    uint16_t *w;
    size_t k;
    if (!dst || size <= 0) return 0;
    w = malloc((n + 1) * sizeof *w);
    k = utf16_from(s, n, w);
    if (k + 1 > (size_t)size) {
        k = (size_t)(list ? (size >= 2 ? size - 2 : 0) : size - 1);
        if (list && size >= 2) dst[size - 1] = 0;
    }
    memcpy(dst, w, k * sizeof *w);
    dst[k] = 0;
    if (list && k == 0 && size >= 2) dst[1] = 0;
    free(w);
    return (int)k;
}

static int blank(char c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n'; }

static void trim(const char **s, size_t *n)
{
    while (*n && blank(**s)) { (*s)++; (*n)--; }
    while (*n && blank((*s)[*n - 1])) (*n)--;
}

static int is_blank(const char *s, size_t n)
{
    trim(&s, &n);
    return n == 0;
}

/* In place, for the names the caller passes. */
static char *trim_str(char *s)
{
    const char *t = s;
    size_t n;
    if (!s) return s;
    n = strlen(s);
    trim(&t, &n);
    memmove(s, t, n);
    s[n] = 0;
    return s;
}

static int lower(int c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

static int same(const char *a, size_t an, const char *b)
{
    size_t i;
    if (strlen(b) != an) return 0;
    for (i = 0; i < an; i++)
        if (lower((unsigned char)a[i]) != lower((unsigned char)b[i])) return 0;
    return 1;
}

enum { OTHER, SECTION, KEY };
typedef struct { int kind; const char *name, *val; size_t nlen, vlen; } line_t;

/* "[name]" is a section, "name=value" a key (both trimmed); anything else, ";" comments too, is OTHER. */
static line_t parse(const char *s, size_t n)
{
    line_t l = { OTHER, NULL, NULL, 0, 0 };
    const char *c;
    trim(&s, &n);
    if (n && *s == '[') {
        if ((c = memchr(s, ']', n)) != NULL) {
            l.kind = SECTION; l.name = s + 1; l.nlen = c - s - 1;
            trim(&l.name, &l.nlen);
        }
    } else if (n && *s != ';' && (c = memchr(s, '=', n)) != NULL) {
        l.kind = KEY; l.name = s; l.nlen = c - s; l.val = c + 1; l.vlen = s + n - c - 1;
        trim(&l.name, &l.nlen);
        trim(&l.val, &l.vlen);
    }
    return l;
}

static char *to_path(const uint16_t *file)
{
    char *p = to_utf8(file), *q;
    for (q = p; q && *q; q++) if (*q == '\\') *q = '/';
    return p;
}

/* Reads the whole file; *text skips a UTF-8 BOM (*bom set). NULL when it cannot be read. */
static char *load(const char *path, const char **text, size_t *n, int *bom)
{
    buf b = {0};
    char chunk[65536];
    size_t got;
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    put(&b, "", 0);
    while ((got = fread(chunk, 1, sizeof chunk, f)) > 0) put(&b, chunk, got);
    fclose(f);
    *bom = b.n >= 3 && memcmp(b.p, "\xEF\xBB\xBF", 3) == 0;
    *text = b.p + (*bom ? 3 : 0);
    *n = b.n - (*bom ? 3 : 0);
    return b.p;
}

/* Next line of text[*pos..n): start and length without the line break; *pos moves past it. */
static const char *next_line(const char *text, size_t n, size_t *pos, size_t *len)
{
    const char *s = text + *pos, *e = memchr(s, '\n', n - *pos);
    size_t l = e ? (size_t)(e - s) : n - *pos;
    *pos += l + (e ? 1 : 0);
    *len = l && s[l - 1] == '\r' ? l - 1 : l;
    return s;
}

int GetPrivateProfileStringW(const uint16_t *app, const uint16_t *key, const uint16_t *def,
                             uint16_t *ret, int size, const uint16_t *file)
{
    char *sec = trim_str(to_utf8(app)), *k = trim_str(to_utf8(key)), *path = to_path(file);
    const char *text = NULL, *val = NULL;
    size_t n = 0, pos = 0, len, vlen = 0;
    int bom, in = 0, r;
    char *data = load(path, &text, &n, &bom);
    buf names = {0};
    put(&names, "", 0);
    while (data && pos < n && !val) {
        const char *s = next_line(text, n, &pos, &len);
        line_t l = parse(s, len);
        if (l.kind == SECTION) {
            if (in) break; /* only the first matching section counts */
            if (!sec) { put(&names, l.name, l.nlen); put(&names, "", 1); }
            in = sec && same(l.name, l.nlen, sec);
        } else if (l.kind == KEY && in) {
            if (!k) { put(&names, l.name, l.nlen); put(&names, "", 1); }
            else if (same(l.name, l.nlen, k)) { val = l.val; vlen = l.vlen; }
        }
    }
    if (!sec || !k) {
        r = copy_out(names.p, names.n, ret, size, 1);
    } else if (val) {
        if (vlen >= 2 && (val[0] == '"' || val[0] == '\'') && val[vlen - 1] == val[0]) { val++; vlen -= 2; }
        r = copy_out(val, vlen, ret, size, 0);
    } else {
        char *d = to_utf8(def);
        const char *t = d ? d : "";
        size_t dn = strlen(t);
        while (dn && t[dn - 1] == ' ') dn--; /* Windows drops trailing blanks of the default */
        r = copy_out(t, dn, ret, size, 0);
        free(d);
    }
    free(names.p); free(data); free(sec); free(k); free(path);
    return r;
}

/* A NULL key deletes the section, a NULL value deletes the key; the file and section are
 * created when missing. Other lines are kept as they are. */
int WritePrivateProfileStringW(const uint16_t *app, const uint16_t *key, const uint16_t *str,
                               const uint16_t *file)
{
    char *sec = trim_str(to_utf8(app)), *k = trim_str(to_utf8(key)), *v = to_utf8(str), *path = to_path(file);
    const char *text = "", *nl = "\r\n";
    size_t n = 0, pos = 0, len, at = 0;
    int bom = 0, in = 0, seen = 0, done = 0, changed = 0, ok = 1;
    char *data = load(path, &text, &n, &bom);
    buf out = {0}, kv = {0};
    FILE *f;
    if (!path || !*path || !sec) {
        ok = !sec && !k && !v && path; /* (NULL, NULL, NULL, file) only flushes on Windows */
        goto end;
    }
    if (data && memchr(text, '\n', n) && !strstr(text, "\r\n")) nl = "\n";
    if (k && v) { put(&kv, k, strlen(k)); put(&kv, "=", 1); put(&kv, v, strlen(v)); put(&kv, nl, strlen(nl)); }
    put(&out, bom ? "\xEF\xBB\xBF" : "", bom ? 3 : 0);
    while (pos < n) {
        size_t start = pos;
        const char *s = next_line(text, n, &pos, &len);
        line_t l = parse(s, len);
        if (l.kind == SECTION) {
            if (in && !done && kv.p) { insert(&out, at, kv.p); changed = 1; }
            if (in) done = 1;
            in = !seen && same(l.name, l.nlen, sec);
            seen |= in;
            if (in && !k) { changed = 1; continue; } /* deleting the section: drop its header */
        } else if (in) {
            if (!k) continue; /* ... and its lines */
            if (l.kind == KEY && !done && same(l.name, l.nlen, k)) {
                done = changed = 1;
                if (kv.p) { put(&out, kv.p, kv.n); at = out.n; }
                continue;
            }
        }
        put(&out, s, pos - start); /* the line as it was, with its own line break */
        if (s[pos - start - 1] != '\n') put(&out, nl, strlen(nl)); /* the last one may lack it */
        if (in && !is_blank(s, len)) at = out.n; /* a new key goes after the section's last line */
    }
    if (in && !done && kv.p) { insert(&out, at, kv.p); changed = 1; }
    if (!seen && kv.p) {
        put(&out, "[", 1); put(&out, sec, strlen(sec)); put(&out, "]", 1); put(&out, nl, strlen(nl));
        put(&out, kv.p, kv.n);
        changed = 1;
    }
    if (changed) {
        f = fopen(path, "wb");
        ok = f && fwrite(out.p, 1, out.n, f) == out.n;
        if (f && fclose(f) != 0) ok = 0;
    }
end:
    free(out.p); free(kv.p); free(data); free(sec); free(k); free(v); free(path);
    return ok;
}

int SetForegroundWindow(void *hwnd)
{
    (void)hwnd;
    return 1;
}
