/* Stand-in for kernel32.dll: what xbPerfView's Win32APIs calls. LoadLibraryA loads a shared library (dlopen; a Windows DLL does
   not load here: 0). FormatMessageA (FORMAT_MESSAGE_FROM_SYSTEM): there is no Windows message table here, so the message is
   the code itself ("Error 0x80004005."). */
#include <stdio.h>
#include <stdint.h>
#include <dlfcn.h>

uint32_t LoadLibraryA(const char *name) { return (uint32_t)(uintptr_t)dlopen(name, RTLD_NOW); }

uint32_t FormatMessageA(uint32_t flags, const void *source, uint32_t id, uint32_t language, char *buf, uint32_t size, void *args)
{
    int n = snprintf(buf, size, "Error 0x%08X.", id);
    return n < 0 || (uint32_t)n >= size ? 0 : n;
}
