/* Stand-in for xbdm.dll, the Xbox 360 debug manager, as xbPerfView calls it (003_tools DmAPIs.cs, SymAPIs.cs).
   Nothing goes over a network: the console is the stand-in console (the team's CONSOLE.md):
     root = $XBOX_STANDIN_DIR, else $TMPDIR (or /tmp) + "/xbox-standin"; the current console is the name DmSetXboxNameNoRegister
     gave, else the first line of <root>/default (which DmSetXboxName writes); console N is the folder <root>/N/ and exists iff
     that folder does (else console calls give XBDM_CANNOTCONNECT); "drive:\dir\file" on it is <root>/N/<drive lower-cased>/dir/file.
   What a title would answer or produce is read from files a test or a person put in the console folder:
   - a text command C (DmSendCommand; DmIsFastCAPEnabled sends "capctrl fastcapenabled", DmGetXbeInfoEx "xbeinfo running") is
     answered by the file <root>/N/replies/<C>: its first line is the response line (e.g. "200- OK"), whose code gives the result
     as xbdm's do (2xx -> 0x02DA0000 + code-200, 4xx -> 0x82DA0000 + code-400); further lines are the body of a multi-line reply
     (xbeinfo: a line name="<launch path>"). No such file: "407- unknown command" (XBDM_INVALIDCMD), as when nothing on the
     console handles C.
   - profiling: DmStartProfiling(path) writes <root>/N/profile.cap, the capture the title's profiler makes, to path
     (xe:\xbperfview.cap -> <root>/N/xe/xbperfview.cap); without it: XBDM_CAPNOTENABLED.
   Symbols are handed to the dbghelp stand-in (libdbghelp.so; the PDB path names its text map). Ordinals #1/#2 (DmBinaryCompress,
   DmBinaryDecompress; Mono binds EntryPoint "#1" as that symbol name) are raw deflate through zlib: output size, 0 on failure. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>
#include <zlib.h>

#define XBDM_NOERR            0x02DA0000
#define XBDM_UNDEFINED        (int)0x82DA0000
#define XBDM_NOSUCHFILE       (int)0x82DA0002
#define XBDM_INVALIDCMD       (int)0x82DA0007
#define XBDM_CANNOTCREATE     (int)0x82DA000D
#define XBDM_CANNOTACCESS     (int)0x82DA000E
#define XBDM_PROFILENOTSTARTED (int)0x82DA0018
#define XBDM_INVALIDCAPCFG    (int)0x82DA0022
#define XBDM_CAPNOTENABLED    (int)0x82DA0023
#define XBDM_CANNOTCONNECT    (int)0x82DA0100
#define XBDM_CONNECTIONLOST   (int)0x82DA0101
#define XBDM_BUFFER_TOO_SMALL (int)0x82DA0105
#define XBDM_NOXBOXNAME       (int)0x82DA0108
#define XBDM_NOERRORSTRING    (int)0x82DA0109

/* the dbghelp stand-in */
typedef struct { uint32_t SizeOfStruct; void *Key; uint32_t LineNumber; char *FileName; uint64_t Address; } IMAGEHLP_LINE64;
uint64_t SymLoadModuleEx(void *, void *, const char *, const char *, uint64_t, uint32_t, void *, uint32_t);
int SymUnloadModule64(void *, uint64_t);
int SymGetLineFromAddr64(void *, uint64_t, uint32_t *, IMAGEHLP_LINE64 *);
#define SYM_PROCESS ((void *)(uintptr_t)0xF0F0F0F0)

typedef struct { unsigned char guid[16]; uint32_t age; char path[260]; } DM_PDB_SIGNATURE;
typedef struct { char LaunchPath[261]; uint32_t TimeStamp, CheckSum, StackSize; } DM_XBE;
typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

static char unregistered_name[256];

static void root(char *buf, size_t n)
{
    const char *r = getenv("XBOX_STANDIN_DIR"), *t = getenv("TMPDIR");
    if (r && *r) snprintf(buf, n, "%s", r);
    else snprintf(buf, n, "%s/xbox-standin", t && *t ? t : "/tmp");
}

static void xbox_name(char *buf, size_t n)
{
    char p[4096];
    FILE *f;
    buf[0] = 0;
    if (unregistered_name[0]) { snprintf(buf, n, "%s", unregistered_name); return; }
    root(p, sizeof p);
    strncat(p, "/default", sizeof p - strlen(p) - 1);
    if ((f = fopen(p, "r"))) {
        if (!fgets(buf, n, f)) buf[0] = 0;
        buf[strcspn(buf, "\r\n")] = 0;
        fclose(f);
    }
}

/* <root>/N/<rel> on the current console N; 0 when there is no such console */
static int console_path(char *buf, size_t n, const char *rel)
{
    char r[2048], name[256];
    struct stat st;
    xbox_name(name, sizeof name);
    root(r, sizeof r);
    snprintf(buf, n, "%s/%s", r, name);
    if (!name[0] || stat(buf, &st) || !S_ISDIR(st.st_mode)) return 0;
    snprintf(buf + strlen(buf), n - strlen(buf), "/%s", rel);
    return 1;
}

/* console path "drive:\dir\file" -> <root>/N/drive/dir/file */
static int map_path(char *buf, size_t n, const char *path)
{
    char rel[1024];
    size_t i = 0;
    const char *colon = strchr(path, ':');
    for (const char *p = path; *p && i < sizeof rel - 1; p++)
        if (p != colon) rel[i++] = *p == '\\' ? '/' : colon && p < colon ? tolower((unsigned char)*p) : *p;
    rel[i] = 0;
    return console_path(buf, n, rel);
}

/* 0 copied, -1 no source, -2 cannot write the target */
static int copy_file(const char *from, const char *to)
{
    char b[65536];
    size_t got;
    FILE *in = fopen(from, "rb"), *out;
    if (!in) return -1;
    if (!(out = fopen(to, "wb"))) { fclose(in); return -2; }
    while ((got = fread(b, 1, sizeof b, in)) > 0) fwrite(b, 1, got, out);
    fclose(in);
    return fclose(out) ? -2 : 0;
}

/* answers command from <console>/replies/<command>; *body (if asked) is left at the lines after the response line */
static int send_command(const char *command, char *resp, size_t n, FILE **body)
{
    char p[4096];
    FILE *f;
    int code;
    if (body) *body = NULL;
    resp[0] = 0;
    if (!console_path(p, sizeof p, "replies/")) return XBDM_CANNOTCONNECT;
    strncat(p, command, sizeof p - strlen(p) - 1);
    if (!(f = fopen(p, "r"))) snprintf(resp, n, "407- unknown command");
    else if (!fgets(resp, n, f)) resp[0] = 0;
    resp[strcspn(resp, "\r\n")] = 0;
    if (body) *body = f;
    else if (f) fclose(f);
    code = atoi(resp);
    return code >= 400 ? (int)(0x82DA0000u + code - 400) : XBDM_NOERR + code - 200;
}

int DmSendCommand(int connection, const char *command, char *response, uint32_t *size)
{
    char line[1024];
    int hr = send_command(command, line, sizeof line, NULL);
    if (response && *size) snprintf(response, *size, "%s", line);
    return hr;
}

int DmIsFastCAPEnabled(void)
{
    char line[1024];
    return send_command("capctrl fastcapenabled", line, sizeof line, NULL);
}

int DmGetXbeInfoEx(const char *name, DM_XBE *xbe, uint32_t flags)
{
    char command[300], line[1024], *p;
    FILE *body;
    int hr;
    if (name) snprintf(command, sizeof command, "xbeinfo name=\"%s\"", name);
    else snprintf(command, sizeof command, "xbeinfo running");
    hr = send_command(command, line, sizeof line, &body);
    while (body && fgets(line, sizeof line, body))
        if ((p = strstr(line, "name=\""))) {
            p += 6;
            p[strcspn(p, "\"")] = 0;
            snprintf(xbe->LaunchPath, sizeof xbe->LaunchPath, "%s", p);
        }
    if (body) fclose(body);
    return hr;
}

int DmGetXboxName(char *buf, uint32_t *size)
{
    char name[256];
    xbox_name(name, sizeof name);
    if (*size) buf[0] = 0;
    if (!name[0]) return XBDM_NOXBOXNAME;
    if (strlen(name) >= *size) return XBDM_BUFFER_TOO_SMALL;
    strcpy(buf, name);
    *size = strlen(name);
    return XBDM_NOERR;
}

int DmSetXboxNameNoRegister(const char *name)
{
    snprintf(unregistered_name, sizeof unregistered_name, "%s", name ? name : "");
    return XBDM_NOERR;
}

int DmSetXboxName(const char *name)
{
    char p[4096];
    FILE *f;
    root(p, sizeof p);
    mkdir(p, 0777);
    strncat(p, "/default", sizeof p - strlen(p) - 1);
    if (!(f = fopen(p, "w"))) return XBDM_CANNOTCREATE;
    fprintf(f, "%s\n", name ? name : "");
    fclose(f);
    unregistered_name[0] = 0;
    return XBDM_NOERR;
}

int DmTranslateErrorA(int hr, char *buf, int size)
{
    static const struct { int hr; const char *text; } texts[] = {
        { XBDM_UNDEFINED, "An undefined error has occurred." },
        { XBDM_NOSUCHFILE, "The file or directory does not exist." },
        { XBDM_INVALIDCMD, "The command is not supported by the console." },
        { XBDM_CANNOTCREATE, "The file cannot be created." },
        { XBDM_CANNOTACCESS, "The file cannot be accessed." },
        { XBDM_PROFILENOTSTARTED, "Profiling has not been started." },
        { XBDM_INVALIDCAPCFG, "The profiling configuration is not valid." },
        { XBDM_CAPNOTENABLED, "The running title does not have profiling enabled." },
        { XBDM_CANNOTCONNECT, "Cannot connect to the Xbox development kit." },
        { XBDM_CONNECTIONLOST, "The connection to the Xbox development kit was lost." },
        { XBDM_NOXBOXNAME, "No Xbox development kit name has been set." },
    };
    if (size > 0) buf[0] = 0;
    for (size_t i = 0; i < sizeof texts / sizeof texts[0]; i++)
        if (texts[i].hr == hr) {
            snprintf(buf, size, "%s", texts[i].text);
            return XBDM_NOERR;
        }
    return XBDM_NOERRORSTRING;
}

int DmDeleteFile(const char *path, int isDirectory)
{
    char p[4096];
    if (!map_path(p, sizeof p, path)) return XBDM_CANNOTCONNECT;
    if ((isDirectory ? rmdir(p) : unlink(p)) == 0) return XBDM_NOERR;
    return errno == ENOENT ? XBDM_NOSUCHFILE : XBDM_CANNOTACCESS;
}

int DmReceiveFileA(const char *localName, const char *remoteName)
{
    char p[4096];
    if (!map_path(p, sizeof p, remoteName)) return XBDM_CANNOTCONNECT;
    switch (copy_file(p, localName)) {
    case 0: return XBDM_NOERR;
    case -1: return XBDM_NOSUCHFILE;
    default: return XBDM_CANNOTCREATE;
    }
}

int DmSetProfilingOptions(uint32_t flags)
{
    char p[4096];
    return console_path(p, sizeof p, "") ? XBDM_NOERR : XBDM_CANNOTCONNECT;
}

int DmStartProfiling(const char *logFile, uint32_t bufferSize)
{
    char from[4096], to[4096];
    if (!console_path(from, sizeof from, "profile.cap") || !map_path(to, sizeof to, logFile)) return XBDM_CANNOTCONNECT;
    switch (copy_file(from, to)) {
    case 0: return XBDM_NOERR;
    case -1: return XBDM_CAPNOTENABLED;
    default: return XBDM_CANNOTCREATE;
    }
}

int DmStopProfiling(void)
{
    char p[4096];
    return console_path(p, sizeof p, "") ? XBDM_NOERR : XBDM_CANNOTCONNECT;
}

int DmGetSystemTime(SYSTEMTIME *st)
{
    char p[4096];
    struct timespec ts;
    struct tm tm;
    if (!console_path(p, sizeof p, "")) return XBDM_CANNOTCONNECT;
    clock_gettime(CLOCK_REALTIME, &ts);
    gmtime_r(&ts.tv_sec, &tm);
    *st = (SYSTEMTIME){ tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_wday, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec,
                        ts.tv_nsec / 1000000 };
    return XBDM_NOERR;
}

int DmLoadSymbolsForModuleEx(const char *name, uint32_t base, uint32_t size, uint32_t timeStamp, const DM_PDB_SIGNATURE *sig)
{
    return SymLoadModuleEx(SYM_PROCESS, NULL, sig->path, name, base, size, NULL, 0) ? XBDM_NOERR : XBDM_NOSUCHFILE;
}

int DmUnloadSymbolsForModule(uint32_t base)
{
    return SymUnloadModule64(SYM_PROCESS, base) ? XBDM_NOERR : XBDM_UNDEFINED;
}

int DmGetSourceLineFromAddress(uint32_t address, char *fileName, uint32_t size, uint32_t *lineNumber)
{
    IMAGEHLP_LINE64 line = { sizeof line };
    uint32_t displacement;
    if (!SymGetLineFromAddr64(SYM_PROCESS, address, &displacement, &line)) return XBDM_UNDEFINED;
    snprintf(fileName, size, "%s", line.FileName);
    *lineNumber = line.LineNumber;
    return XBDM_NOERR;
}

static int zlib_pass(int compress, const void *in, int inSize, void *out, int outSize)
{
    z_stream z = { 0 };
    int done;
    if ((compress ? deflateInit2(&z, 9, Z_DEFLATED, -15, 8, Z_DEFAULT_STRATEGY) : inflateInit2(&z, -15)) != Z_OK) return 0;
    z.next_in = (Bytef *)in;
    z.avail_in = inSize;
    z.next_out = out;
    z.avail_out = outSize;
    done = (compress ? deflate(&z, Z_FINISH) : inflate(&z, Z_FINISH)) == Z_STREAM_END;
    if (compress) deflateEnd(&z); else inflateEnd(&z);
    return done ? (int)z.total_out : 0;
}

int DmBinaryCompress(const void *in, int inSize, void *out, int outSize) __asm__("\"#1\"");
int DmBinaryCompress(const void *in, int inSize, void *out, int outSize) { return zlib_pass(1, in, inSize, out, outSize); }

int DmBinaryDecompress(const void *in, int inSize, void *out, int outSize) __asm__("\"#2\"");
int DmBinaryDecompress(const void *in, int inSize, void *out, int outSize) { return zlib_pass(0, in, inSize, out, outSize); }
