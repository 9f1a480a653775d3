/*
 * Stand-in for the Windows API functions that the program calls from kernel32.dll, user32.dll
 * and Shell32, used when the program runs under Mono on Linux (Mono has none of them).
 * Built by src/sellavio.csproj into libsellaviowin32.so beside sellavio.exe; the dllmap entries
 * in src/App.config (sellavio.exe.config) send those DllImports here.
 *
 * kernel32 does the real work on files:
 *   GetPrivateProfileString / WritePrivateProfileString  (IniFile)
 *   CopyFileEx                                           (CopyFileEx)
 * user32 / Shell32 are plain stand-ins for the keyboard, the display and the shell:
 *   keybd_event, PostMessage, RegisterHotKey, UnregisterHotKey (SystemHotKey),
 *   EnumDisplaySettings, ChangeDisplaySettings (DisplaySettings), ExtractIconEx, DestroyIcon (IconFile).
 *
 * Strings arrive as Mono marshals them on Linux: ANSI and Auto mean UTF-8 (char *), Unicode
 * means UTF-16 (uint16_t *). Windows error numbers are left in errno, which Mono saves after a
 * SetLastError=true call and hands to Marshal.GetLastWin32Error / new Win32Exception().
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* Windows error numbers used here */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_GEN_FAILURE 31
#define ERROR_SHARING_VIOLATION 32
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_DISK_FULL 112
#define ERROR_REQUEST_ABORTED 1235
#define ERROR_INVALID_CURSOR_HANDLE 1402
#define ERROR_HOTKEY_ALREADY_REGISTERED 1409
#define ERROR_HOTKEY_NOT_REGISTERED 1419

static int win32_error(int e, int creating)
{
    switch (e) {
    case ENOENT: return creating ? ERROR_PATH_NOT_FOUND : ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EISDIR: case EROFS: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    case ENOSPC: return ERROR_DISK_FULL;
    case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
    default: return ERROR_GEN_FAILURE;
    }
}

/* ------------------------------------------------------------------ INI files (kernel32) */

static pthread_mutex_t ini_lock = PTHREAD_MUTEX_INITIALIZER;

/* The whole file in memory; a missing file reads as absent. */
static char *load_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    size_t cap = 4096, n = 0, r;
    char *data = malloc(cap + 1);
    while (data && (r = fread(data + n, 1, cap - n, f)) > 0) {
        n += r;
        if (n == cap) { char *d = realloc(data, (cap *= 2) + 1); if (!d) free(data); data = d; }
    }
    fclose(f);
    if (data) data[n] = 0;
    *len = n;
    return data;
}

enum line_kind { LINE_BLANK, LINE_COMMENT, LINE_SECTION, LINE_KEY };

/* One parsed line: [start, next) is the whole line with its line ending. */
struct line {
    const char *start, *next;
    enum line_kind kind;
    const char *name, *name_end;    /* section or key name, spaces dropped */
    const char *value, *value_end;  /* key value, spaces and enclosing quotes dropped; NULL without '=' */
};

static int is_blank(char c) { return c == ' ' || c == '\t'; }

static void trim(const char **s, const char **e)
{
    while (*s < *e && is_blank(**s)) (*s)++;
    while (*e > *s && (is_blank((*e)[-1]) || (*e)[-1] == '\r')) (*e)--;
}

/* Parses the line at p (p < end) and returns it. */
static struct line parse_line(const char *p, const char *end)
{
    struct line l = { p, NULL, LINE_BLANK, NULL, NULL, NULL, NULL };
    const char *eol = memchr(p, '\n', end - p);
    l.next = eol ? eol + 1 : end;
    const char *s = p, *e = eol ? eol : end;
    trim(&s, &e);
    if (s == e) return l;
    if (*s == ';') { l.kind = LINE_COMMENT; return l; }
    if (*s == '[') {
        const char *close = memchr(s, ']', e - s);
        l.kind = LINE_SECTION;
        l.name = s + 1;
        l.name_end = close ? close : e;
        trim(&l.name, &l.name_end);
        return l;
    }
    l.kind = LINE_KEY;
    const char *eq = memchr(s, '=', e - s);
    l.name = s;
    l.name_end = eq ? eq : e;
    trim(&l.name, &l.name_end);
    if (eq) {
        l.value = eq + 1;
        l.value_end = e;
        trim(&l.value, &l.value_end);
        if (l.value_end - l.value >= 2 && (*l.value == '"' || *l.value == '\'') && l.value_end[-1] == *l.value) {
            l.value++;
            l.value_end--;
        }
    }
    return l;
}

static int name_is(const struct line *l, const char *name)
{
    size_t n = strlen(name);
    const char *s = name, *e = name + n;
    trim(&s, &e);
    return (size_t)(l->name_end - l->name) == (size_t)(e - s) && strncasecmp(l->name, s, e - s) == 0;
}

/* Finds the first [section]; on success *hdr is its header line and *body_end the start of the
 * next section header (or the end of the file). */
static int find_section(const char *data, const char *end, const char *section, struct line *hdr, const char **body_end)
{
    for (const char *p = data; p < end;) {
        struct line l = parse_line(p, end);
        p = l.next;
        if (l.kind != LINE_SECTION || !name_is(&l, section)) continue;
        *hdr = l;
        while (p < end) {
            struct line k = parse_line(p, end);
            if (k.kind == LINE_SECTION) break;
            p = k.next;
        }
        *body_end = p;
        return 1;
    }
    return 0;
}

static int find_key(const char *from, const char *to, const char *key, struct line *out)
{
    for (const char *p = from; p < to;) {
        struct line l = parse_line(p, to);
        p = l.next;
        if (l.kind == LINE_KEY && name_is(&l, key)) { *out = l; return 1; }
    }
    return 0;
}

/* Copies one string into the caller's buffer of n bytes: truncated to n-1, NUL-terminated,
 * returns the bytes copied without the NUL. */
static uint32_t copy_string(char *buf, uint32_t n, const char *s, size_t len)
{
    if (len > (size_t)n - 1) len = n - 1;
    memcpy(buf, s, len);
    buf[len] = 0;
    return (uint32_t)len;
}

/* A list of names, each ended by a NUL and the list by one more. On overflow the list is cut,
 * ended by two NULs, and n-2 is returned, as Windows does. */
struct name_list { char *buf; uint32_t n; uint64_t pos; int full; };

static void list_add(struct name_list *nl, const char *s, size_t len)
{
    if (nl->full) return;
    if (nl->pos + len + 2 > nl->n) {
        uint64_t room = nl->n - 2 > nl->pos ? nl->n - 2 - nl->pos : 0;
        memcpy(nl->buf + nl->pos, s, room < len ? room : len);
        nl->full = 1;
        return;
    }
    memcpy(nl->buf + nl->pos, s, len);
    nl->pos += len;
    nl->buf[nl->pos++] = 0;
}

static uint32_t list_end(struct name_list *nl)
{
    if (nl->full) {
        nl->buf[nl->n - 2] = nl->buf[nl->n - 1] = 0;
        return nl->n - 2;
    }
    nl->buf[nl->pos] = 0;
    return (uint32_t)nl->pos;
}

static uint32_t copy_default(char *buf, uint32_t n, const char *def)
{
    const char *s = def ? def : "", *e = s + strlen(s);
    while (e > s && is_blank(e[-1])) e--;   /* trailing blanks of the default are dropped */
    return copy_string(buf, n, s, e - s);
}

/* size is a DWORD, which C# passes as an int (-1 from IniFile.Read). */
EXPORT int32_t GetPrivateProfileString(const char *section, const char *key, const char *def,
                                       char *buffer, int32_t size, const char *path)
{
    uint32_t n = (uint32_t)size, ret;
    if (!buffer || n == 0) return 0;
    pthread_mutex_lock(&ini_lock);
    size_t len = 0;
    char *data = path ? load_file(path, &len) : NULL;
    const char *end = data ? data + len : NULL;
    struct line hdr, kl;
    const char *body_end;

    if (!section) {
        /* section names */
        struct name_list nl = { buffer, n, 0, 0 };
        if (n < 2) { buffer[0] = 0; ret = 0; goto out; }
        for (const char *p = data; p && p < end;) {
            struct line l = parse_line(p, end);
            p = l.next;
            if (l.kind == LINE_SECTION) list_add(&nl, l.name, l.name_end - l.name);
        }
        ret = list_end(&nl);
    } else if (!data || !find_section(data, end, section, &hdr, &body_end)) {
        ret = copy_default(buffer, n, def);
    } else if (!key) {
        /* key names of the section; an empty list gives the default */
        struct name_list nl = { buffer, n, 0, 0 };
        if (n < 2) { buffer[0] = 0; ret = 0; goto out; }
        for (const char *p = hdr.next; p < body_end;) {
            struct line l = parse_line(p, body_end);
            p = l.next;
            if (l.kind == LINE_KEY) list_add(&nl, l.name, l.name_end - l.name);
        }
        ret = nl.pos == 0 && !nl.full ? copy_default(buffer, n, def) : list_end(&nl);
    } else if (find_key(hdr.next, body_end, key, &kl) && kl.value) {
        ret = copy_string(buffer, n, kl.value, kl.value_end - kl.value);
    } else {
        ret = copy_default(buffer, n, def);
    }
out:
    free(data);
    pthread_mutex_unlock(&ini_lock);
    return (int32_t)ret;
}

/* Writes head + middle + tail over path. */
static int save_file(const char *path, const char *a, size_t alen, const char *mid, size_t mlen,
                     const char *b, size_t blen)
{
    FILE *f = fopen(path, "wb");
    if (!f) { errno = win32_error(errno, 1); return 0; }
    int ok = fwrite(a, 1, alen, f) == alen && fwrite(mid, 1, mlen, f) == mlen && fwrite(b, 1, blen, f) == blen;
    int e = errno;
    if (fclose(f) != 0 && ok) { ok = 0; e = errno; }
    if (!ok) { errno = win32_error(e, 1); return 0; }
    return 1;
}

EXPORT int32_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section && !key && !value) return 1;   /* "flush the cache": nothing is cached here */
    if (!section || !path) { errno = ERROR_INVALID_PARAMETER; return 0; }
    pthread_mutex_lock(&ini_lock);
    size_t len = 0;
    char *data = load_file(path, &len);
    if (!data) data = calloc(1, 1), len = 0;
    const char *end = data + len;
    /* new lines end the way the file's first line does; CRLF for a new file */
    const char *lf = memchr(data, '\n', len);
    const char *nl = !lf || (lf > data && lf[-1] == '\r') ? "\r\n" : "\n";
    int ok = 1;
    struct line hdr, kl;
    const char *body_end;
    int have = find_section(data, end, section, &hdr, &body_end);

    if (!key) {
        /* remove the section with its keys */
        if (have) ok = save_file(path, data, hdr.start - data, "", 0, body_end, end - body_end);
    } else if (!value) {
        /* remove the key */
        if (have && find_key(hdr.next, body_end, key, &kl))
            ok = save_file(path, data, kl.start - data, "", 0, kl.next, end - kl.next);
    } else if (have && find_key(hdr.next, body_end, key, &kl)) {
        /* replace the value in place, keeping the key's spelling and the line ending */
        const char *eol = kl.next;
        while (eol > kl.start && (eol[-1] == '\n' || eol[-1] == '\r')) eol--;
        size_t nlen = kl.name_end - kl.name, vlen = strlen(value);
        char *mid = malloc(nlen + vlen + 2);
        memcpy(mid, kl.name, nlen);
        mid[nlen] = '=';
        memcpy(mid + nlen + 1, value, vlen);
        ok = save_file(path, data, kl.start - data, mid, nlen + 1 + vlen, eol, end - eol);
        free(mid);
    } else {
        /* a new key: after the section's last non-blank line, or in a new section at the end */
        const char *at = end;
        int need_nl = len > 0 && end[-1] != '\n';
        if (have) {
            at = hdr.next;
            for (const char *p = hdr.next; p < body_end;) {
                struct line l = parse_line(p, body_end);
                p = l.next;
                if (l.kind != LINE_BLANK) at = p;
            }
            need_nl = at[-1] != '\n';
        }
        size_t size = strlen(section) + strlen(key) + strlen(value) + 16;
        char *mid = malloc(size);
        int m = have ? snprintf(mid, size, "%s%s=%s%s", need_nl ? nl : "", key, value, nl)
                     : snprintf(mid, size, "%s[%s]%s%s=%s%s", need_nl ? nl : "", section, nl, key, value, nl);
        ok = save_file(path, data, at - data, mid, m, at, end - at);
        free(mid);
    }
    int e = errno;
    free(data);
    pthread_mutex_unlock(&ini_lock);
    errno = e;
    return ok;
}

/* ------------------------------------------------------------------ CopyFileEx (kernel32) */

#define COPY_FILE_FAIL_IF_EXISTS 0x1
#define CALLBACK_CHUNK_FINISHED 0
#define CALLBACK_STREAM_SWITCH 1
#define PROGRESS_CONTINUE 0
#define PROGRESS_CANCEL 1
#define PROGRESS_STOP 2
#define PROGRESS_QUIET 3
#define COPY_CHUNK (1024 * 1024)

typedef uint32_t (*copy_progress)(int64_t total_size, int64_t total_done, int64_t stream_size,
                                  int64_t stream_done, uint32_t stream_number, uint32_t reason,
                                  void *source, void *destination, void *data);

EXPORT int32_t CopyFileEx(const char *source, const char *destination, copy_progress progress,
                          void *data, const int32_t *cancel, uint32_t flags)
{
    struct stat st, dst;
    int err = 0, sfd = -1, dfd = -1, remove_dest = 0;
    char *buf = NULL;
    if (!source || !destination) { errno = ERROR_INVALID_PARAMETER; return 0; }

    sfd = open(source, O_RDONLY);
    if (sfd < 0) { errno = win32_error(errno, 0); return 0; }
    if (fstat(sfd, &st) != 0 || S_ISDIR(st.st_mode)) { err = ERROR_ACCESS_DENIED; goto fail; }
    /* copying a file onto itself would empty it; Windows refuses since the source is open */
    if (stat(destination, &dst) == 0 && dst.st_dev == st.st_dev && dst.st_ino == st.st_ino) {
        err = (flags & COPY_FILE_FAIL_IF_EXISTS) ? ERROR_FILE_EXISTS : ERROR_SHARING_VIOLATION;
        goto fail;
    }
    dfd = open(destination, O_WRONLY | O_CREAT | ((flags & COPY_FILE_FAIL_IF_EXISTS) ? O_EXCL : O_TRUNC), 0666);
    if (dfd < 0) { err = win32_error(errno, 1); goto fail; }
    remove_dest = 1;
    if (!(buf = malloc(COPY_CHUNK))) { err = ERROR_NOT_ENOUGH_MEMORY; goto fail; }

    int64_t total = st.st_size, done = 0;
    uint32_t reason = CALLBACK_STREAM_SWITCH;
    for (;;) {
        if (progress) {
            /* the stream switch comes first, then one call per finished chunk */
            switch (progress(total, done, total, done, 1, reason, (void *)(intptr_t)sfd, (void *)(intptr_t)dfd, data)) {
            case PROGRESS_CANCEL: err = ERROR_REQUEST_ABORTED; goto fail;
            case PROGRESS_STOP: err = ERROR_REQUEST_ABORTED; remove_dest = 0; goto fail;
            case PROGRESS_QUIET: progress = NULL; break;
            }
        }
        if (cancel && *cancel) { err = ERROR_REQUEST_ABORTED; goto fail; }
        if (reason == CALLBACK_CHUNK_FINISHED && done >= total) break;
        ssize_t r;
        do r = read(sfd, buf, COPY_CHUNK); while (r < 0 && errno == EINTR);
        if (r < 0) { err = win32_error(errno, 0); goto fail; }
        /* an empty file still gets one finished chunk, so the caller sees completion */
        if (r == 0 && !(reason == CALLBACK_STREAM_SWITCH && total == 0)) break;
        for (ssize_t w = 0; w < r;) {
            ssize_t k = write(dfd, buf + w, r - w);
            if (k < 0 && errno == EINTR) continue;
            if (k < 0) { err = win32_error(errno, 1); goto fail; }
            w += k;
        }
        done += r;
        if (done > total) total = done;
        reason = CALLBACK_CHUNK_FINISHED;
    }

    /* like Windows, the copy keeps the source's attributes and last write time */
    struct timespec times[2] = { st.st_atim, st.st_mtim };
    fchmod(dfd, st.st_mode & 07777);
    futimens(dfd, times);
    int closed = close(dfd);
    dfd = -1;
    if (closed != 0) { err = win32_error(errno, 1); goto fail; }
    free(buf);
    close(sfd);
    errno = 0;
    return 1;

fail:
    free(buf);
    if (sfd >= 0) close(sfd);
    if (dfd >= 0) close(dfd);
    if (remove_dest) unlink(destination);
    errno = err;
    return 0;
}

/* ------------------------------------------------------------------ keyboard (user32) */

EXPORT void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extra)
{
    (void)vk; (void)scan; (void)flags; (void)extra;   /* there is no keyboard to press */
}

EXPORT int32_t PostMessage(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;   /* accepted; no Windows queue to post to */
    return 1;
}

#define MOD_NOREPEAT 0x4000

struct hotkey { void *hwnd; int32_t id; uint32_t modifiers; uint32_t vk; struct hotkey *next; };
static struct hotkey *hotkeys;

EXPORT int32_t RegisterHotKey(void *hwnd, int32_t id, uint32_t modifiers, uint8_t vk)
{
    modifiers &= ~MOD_NOREPEAT;
    for (struct hotkey *h = hotkeys; h; h = h->next)
        if (h->modifiers == modifiers && h->vk == vk) { errno = ERROR_HOTKEY_ALREADY_REGISTERED; return 0; }
    struct hotkey *h = malloc(sizeof *h);
    if (!h) { errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
    *h = (struct hotkey){ hwnd, id, modifiers, vk, hotkeys };
    hotkeys = h;
    return 1;
}

EXPORT int32_t UnregisterHotKey(void *hwnd, int32_t id)
{
    for (struct hotkey **p = &hotkeys; *p; p = &(*p)->next) {
        if ((*p)->hwnd == hwnd && (*p)->id == id) {
            struct hotkey *h = *p;
            *p = h->next;
            free(h);
            return 1;
        }
    }
    errno = ERROR_HOTKEY_NOT_REGISTERED;
    return 0;
}

/* ------------------------------------------------------------------ display (user32) */

/* Mirrors Bribevan.DisplaySettings.DEVMODE as Mono marshals it (no CharSet: ANSI, so each
 * ByValTStr is 32 bytes): 156 bytes, the size of DEVMODEA. dmBitsPerPel is a short there and is
 * followed by 2 bytes of padding, which puts dmPelsWidth at 108 as in DEVMODEA. */
struct devmode {
    char dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int32_t dmFields;
    int32_t dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    int16_t dmLogPixels, dmBitsPerPel;
    int32_t dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    int32_t dmPanningWidth, dmPanningHeight;
};
_Static_assert(sizeof(struct devmode) == 156, "DEVMODE layout");

#define ENUM_CURRENT_SETTINGS (-1)
#define ENUM_REGISTRY_SETTINGS (-2)
#define CDS_UPDATEREGISTRY 1
#define CDS_TEST 2
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADMODE (-2)
#define DM_POSITION 0x20
#define DM_DISPLAYORIENTATION 0x80
#define DM_BITSPERPEL 0x40000
#define DM_PELSWIDTH 0x80000
#define DM_PELSHEIGHT 0x100000
#define DM_DISPLAYFLAGS 0x200000
#define DM_DISPLAYFREQUENCY 0x400000
#define DISPLAY_NAME "\\\\.\\DISPLAY1"

struct mode { int32_t width, height, bits, frequency, orientation, x, y, flags; };

/* the one stand-in display: the modes it supports (32 bits, 60 Hz) */
static const int32_t sizes[][2] = {
    { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 },
    { 1366, 768 }, { 1600, 900 }, { 1920, 1080 },
};
#define MODE_COUNT (int32_t)(sizeof sizes / sizeof sizes[0])
static struct mode current = { 1024, 768, 32, 60, 0, 0, 0, 0 };
static struct mode registry = { 1024, 768, 32, 60, 0, 0, 0, 0 };

static int supported(const struct mode *m)
{
    int turned = m->orientation == 1 || m->orientation == 3;
    if (m->bits != 32 || m->frequency != 60 || m->orientation < 0 || m->orientation > 3) return 0;
    for (int i = 0; i < MODE_COUNT; i++)
        if (sizes[i][0] == (turned ? m->height : m->width) && sizes[i][1] == (turned ? m->width : m->height)) return 1;
    return 0;
}

EXPORT int32_t EnumDisplaySettings(const char *device, int32_t mode_number, struct devmode *dm)
{
    struct mode m;
    if (!dm || (device && *device && strcasecmp(device, DISPLAY_NAME) != 0)) return 0;
    if (mode_number == ENUM_CURRENT_SETTINGS) m = current;
    else if (mode_number == ENUM_REGISTRY_SETTINGS) m = registry;
    else if (mode_number >= 0 && mode_number < MODE_COUNT)
        m = (struct mode){ sizes[mode_number][0], sizes[mode_number][1], 32, 60, 0, 0, 0, 0 };
    else return 0;
    memset(dm->dmDeviceName, 0, sizeof dm->dmDeviceName);
    strcpy(dm->dmDeviceName, DISPLAY_NAME);
    dm->dmSpecVersion = 0x0401;
    dm->dmDriverExtra = 0;
    dm->dmFields = DM_POSITION | DM_DISPLAYORIENTATION | DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT
                 | DM_DISPLAYFLAGS | DM_DISPLAYFREQUENCY;
    dm->dmPositionX = m.x;
    dm->dmPositionY = m.y;
    dm->dmDisplayOrientation = m.orientation;
    dm->dmDisplayFixedOutput = 0;
    dm->dmBitsPerPel = (int16_t)m.bits;
    dm->dmPelsWidth = m.width;
    dm->dmPelsHeight = m.height;
    dm->dmDisplayFlags = m.flags;
    dm->dmDisplayFrequency = m.frequency;
    return 1;
}

EXPORT int32_t ChangeDisplaySettings(const struct devmode *dm, int32_t flags)
{
    struct mode m = current;
    if (!dm) { current = registry; return DISP_CHANGE_SUCCESSFUL; }   /* back to the stored mode */
    if (dm->dmFields & DM_PELSWIDTH) m.width = dm->dmPelsWidth;
    if (dm->dmFields & DM_PELSHEIGHT) m.height = dm->dmPelsHeight;
    if (dm->dmFields & DM_BITSPERPEL) m.bits = dm->dmBitsPerPel;
    if (dm->dmFields & DM_DISPLAYFREQUENCY) m.frequency = dm->dmDisplayFrequency;
    if (dm->dmFields & DM_DISPLAYORIENTATION) m.orientation = dm->dmDisplayOrientation;
    if (dm->dmFields & DM_DISPLAYFLAGS) m.flags = dm->dmDisplayFlags;
    if (dm->dmFields & DM_POSITION) { m.x = dm->dmPositionX; m.y = dm->dmPositionY; }
    if (!supported(&m)) return DISP_CHANGE_BADMODE;
    if (flags & CDS_TEST) return DISP_CHANGE_SUCCESSFUL;
    current = m;
    if (flags & CDS_UPDATEREGISTRY) registry = m;
    return DISP_CHANGE_SUCCESSFUL;
}

/* ------------------------------------------------------------------ icons (Shell32, user32) */

/* The file name is UTF-16 (CharSet.Unicode). No file holds icons here. */
EXPORT uint32_t ExtractIconEx(const uint16_t *file, int32_t index, void **large, void **small, int32_t count)
{
    (void)file; (void)index; (void)large; (void)small; (void)count;
    return 0;
}

EXPORT int32_t DestroyIcon(void *icon)
{
    (void)icon;   /* no icon handle was ever given out */
    errno = ERROR_INVALID_CURSOR_HANDLE;
    return 0;
}
