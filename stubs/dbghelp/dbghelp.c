/* Stand-in for dbghelp.dll (Windows' symbol engine), as xbPerfView's SymAPIs (SymFromAddr, SymGetModuleInfo64) and the xbdm
   stand-in (SymLoadModuleEx, SymUnloadModule64, SymGetLineFromAddr64) call it. One symbol session: the process handle is ignored.
   There are no PDBs here: the symbol file a module names (its PDB path) is a plain text map, one symbol a line:
       <rva> <size> <name> [<line> <source file>]
   rva and size in hex (0x optional), rva = the symbol's address minus the module's base; the source file is the rest of the line.
   Blank lines and lines starting with '#' are skipped. Example:   1000 40 UpdateFrame 12 d:\game\main.cpp   */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef struct { uint32_t rva, size, line; char *name, *file; } Sym;
typedef struct { uint64_t base; uint32_t size; int count; Sym *syms; char name[32], pdb[256]; } Module;

/* leading fields of IMAGEHLP_MODULE64 (the ones filled), SYMBOL_INFO and IMAGEHLP_LINE64 as Windows lays them out */
typedef struct { uint32_t SizeOfStruct; uint64_t BaseOfImage; uint32_t ImageSize, TimeDateStamp, CheckSum, NumSyms, SymType;
                 char ModuleName[32], ImageName[256], LoadedImageName[256], LoadedPdbName[256]; } IMAGEHLP_MODULE64;
typedef struct { uint32_t SizeOfStruct, TypeIndex; uint64_t Reserved[2]; uint32_t Index, Size; uint64_t ModBase; uint32_t Flags;
                 uint64_t Value, Address; uint32_t Register, Scope, Tag, NameLen, MaxNameLen; char Name[1]; } SYMBOL_INFO;
typedef struct { uint32_t SizeOfStruct; void *Key; uint32_t LineNumber; char *FileName; uint64_t Address; } IMAGEHLP_LINE64;

static Module *mods;
static int nmods;

static Module *find_module(uint64_t addr)
{
    for (int i = 0; i < nmods; i++)
        if (addr >= mods[i].base && addr < mods[i].base + mods[i].size) return &mods[i];
    return NULL;
}

static Sym *find_sym(uint64_t addr, Module **pm)
{
    Module *m = find_module(addr);
    Sym *best = NULL;
    if (!m) return NULL;
    for (int i = 0; i < m->count; i++) {
        Sym *s = &m->syms[i];
        if (s->rva <= addr - m->base && (!best || s->rva > best->rva)) best = s;
    }
    if (best && best->size && addr - m->base >= (uint64_t)best->rva + best->size) best = NULL;
    *pm = m;
    return best;
}

int SymUnloadModule64(void *process, uint64_t base)
{
    for (int i = 0; i < nmods; i++) {
        if (mods[i].base != base) continue;
        for (int j = 0; j < mods[i].count; j++) { free(mods[i].syms[j].name); free(mods[i].syms[j].file); }
        free(mods[i].syms);
        mods[i] = mods[--nmods];
        return 1;
    }
    return 0;
}

/* reads the text map imageName (the module's symbol file); returns the base, or 0 when the map cannot be read */
uint64_t SymLoadModuleEx(void *process, void *file, const char *imageName, const char *moduleName, uint64_t base, uint32_t size,
                         void *data, uint32_t flags)
{
    char line[1024], name[512];
    FILE *f = imageName ? fopen(imageName, "r") : NULL;
    if (!f) return 0;
    SymUnloadModule64(process, base);
    mods = realloc(mods, (nmods + 1) * sizeof *mods);
    Module *m = &mods[nmods++];
    memset(m, 0, sizeof *m);
    m->base = base;
    m->size = size;
    snprintf(m->name, sizeof m->name, "%s", moduleName ? moduleName : "");
    snprintf(m->pdb, sizeof m->pdb, "%s", imageName);
    while (fgets(line, sizeof line, f)) {
        Sym s = { 0 };
        int end = 0, at = 0;
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '#' || sscanf(line, "%x %x %511s%n", &s.rva, &s.size, name, &end) < 3) continue;
        if (sscanf(line + end, " %u %n", &s.line, &at) == 1 && line[end + at]) s.file = strdup(line + end + at);
        s.name = strdup(name);
        m->syms = realloc(m->syms, (m->count + 1) * sizeof(Sym));
        m->syms[m->count++] = s;
    }
    fclose(f);
    return base;
}

int SymFromAddr(uint32_t process, uint64_t address, uint64_t *displacement, SYMBOL_INFO *info)
{
    Module *m;
    Sym *s = find_sym(address, &m);
    if (!s) return 0;
    snprintf(info->Name, info->MaxNameLen, "%s", s->name);
    info->NameLen = strlen(info->Name);
    info->Size = s->size;
    info->ModBase = m->base;
    info->Address = m->base + s->rva;
    *displacement = address - info->Address;
    return 1;
}

int SymGetModuleInfo64(uint32_t process, uint64_t address, IMAGEHLP_MODULE64 *info)
{
    Module *m = find_module(address);
    if (!m) return 0;
    info->BaseOfImage = m->base;
    info->ImageSize = m->size;
    snprintf(info->ModuleName, sizeof info->ModuleName, "%s", m->name);
    snprintf(info->ImageName, sizeof info->ImageName, "%s", m->name);
    snprintf(info->LoadedPdbName, sizeof info->LoadedPdbName, "%s", m->pdb);
    return 1;
}

int SymGetLineFromAddr64(void *process, uint64_t address, uint32_t *displacement, IMAGEHLP_LINE64 *line)
{
    Module *m;
    Sym *s = find_sym(address, &m);
    if (!s || !s->file) return 0;
    line->LineNumber = s->line;
    line->FileName = s->file;
    line->Address = m->base + s->rva;
    *displacement = (uint32_t)(address - line->Address);
    return 1;
}
