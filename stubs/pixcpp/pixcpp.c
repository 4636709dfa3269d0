/* Stand-in for pixcpp.dll, PIX's native capture-processing core: the entry points of 004_Pix/src/XDashboard/PixCppInterface.cs
   that PIX calls (cdecl; a C# bool is a 4-byte int, strings are UTF-8, delegates are function pointers). It keeps what it is given
   (capture words, render data, an image from the analysis console) and answers later calls from that. What needs the Xbox 360 GPU
   or Direct3D's shader tools (the front buffer, textures, reassembling a shader) is not here: those calls report nothing and
   return false (GeneratePDBFromDisassembly makes only a source map, below).

   Capture (SetCaptureData): the words GpuDoc gathers from the GpuData opcodes of a .pix2, as BinaryReader reads them (stored
   little-endian). Records follow one another up to a 0 word or the end: a header word kind << 24 | n, then n words. A string is
   its UTF-8 bytes, a 0 byte, zero bytes up to a whole word; a float is one word of IEEE bits. An event's records come before its
   EVENT record, which closes the event; events are numbered 0, 1, ... SetCaptureData fails on an unknown kind or a record that
   runs past the end or lacks its words.
      1 EVENT     name                                    GetEventNames: eventCB(name)
      2 BEGIN     name                                    opens a group: hierarchyCB(true, false, name)
      3 END       -                                       closes it: hierarchyCB(false, false, "")
      4 MARKER    name                                    hierarchyCB(false, true, name)
      5 STAT      type, value (float)                     GetImmediateStatistics: statCB(event, type, value)
      6 STATE     type (GetStateType), name, value, format ("<tree level><B bold|N>", or "" for none)
                  GetState, CommandDisassembly (2): the event's own records. Other types: every name of that type in the capture,
                  in first-seen order, with the value of its last record up to the event ("" before any) and its first format.
      7 SHADER    isVertex (0/1), text                    GetShaderText: the last vertex and pixel shader up to the event, plain or RTF
      8 WARNING   event (-1: scene), priority, fatal (0/1), text       GetWarnings: asciiCB
      9 RWARNING  event, priority, p0..p5 (floats), id (Strings key)   GetWarnings: resourceCB
     10 OVERVIEW  event, priority, p0..p5 (floats), id                 GetOverview
                  An id PixWarning_* or PixOverview_* is an item of the analysis (PixieItems): the analysis console's pixie
                  (stubs/XDevkit/Pixie.cs) reports it after F5, GetWarnings and GetOverview pass over it; they report the rest.
     11 UPDB      path                                    GetUpdbPaths
     12 PRELOAD   words                                   GetPreLoadData: all PRELOAD words in order
   SaveAsXML lists the CommandDisassembly records and events in order; SaveAsRTL writes the capture words as given.
   Render data (SetRenderData(data, end, start): words start..end-1; or SetCaptureData's renderData): kept, given back by GetRenderData.
   Image (SetPixcppImage): the analysis console's image response: big-endian words [1] status (0 ok), [2] size (not 0), [3] key =
   image type << 16 | event & 0xffff, [4] width, [5] height, [6] format, [7] enabled, [8] depth; from byte 36 the pixels,
   little-endian words, 2 a pixel for formats 5, 7, 12, 15. GetPixcppImage(type, event) answers when they match the key, as 8888
   pixels; ConvertPixelToFloat reads it; SaveImageToDDS writes it as A8R8G8B8. Formats converted: colour 8_8_8_8 (0, 1),
   2_10_10_10 (2, 10), 32_FLOAT (14), 32_32_FLOAT (15); depth 24_8 (0). No details or histogram are reported.
   Crash dump (ProcessCrashDump): the word 0x98BADCFE, a word n, n bytes of mini dump, then the full dump; written to
   <dir>/<base>_mini.dmp and <dir>/<base>_full.dmp, whose paths go to miniOutput and fullOutput. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*HierarchyCallback)(int, int, const char *);
typedef void (*EventNameCallback)(const char *);
typedef int (*StatCallback)(int, uint32_t, float);
typedef void (*WordsCallback)(int, const uint32_t *); /* RenderDataCallback, PreLoadDataCallback */
typedef void (*GeneratePDBCallback)(int, uint8_t *);
typedef void (*StateCallback)(const char *, const char *, const char *);
typedef void (*ShaderTextCallback)(const char *, int, int);
typedef void (*PixcppImageCallback)(int, const uint32_t *, int, int, int, int);
typedef int (*TextureCallback)(int, uint32_t, int, int, int, int, uint32_t *);
typedef int (*TextureDetailsCallback)(uint32_t, uint32_t, int, const char *, int, int, int, int, int, uint32_t, uint32_t);
typedef void (*PixcppImageDetailsCallback)(const char *, const char *);
typedef void (*PixcppHistogramCallback)(int, float *);
typedef void (*ResourceWarningCallback)(const char *, int, int, float, float, float, float, float, float);
typedef void (*AsciiWarningCallback)(const char *, int, int, int);
typedef void (*ProgressCallback)(int);

enum { EVENT = 1, BEGIN, END, MARKER, STAT, STATE, SHADER, WARNING, RWARNING, OVERVIEW, UPDB, PRELOAD, KINDS };
static const int fixedWords[KINDS] = { 0, 0, 0, 0, 0, 2, 1, 1, 3, 8, 8, 0, 0 };
static const int stringCount[KINDS] = { 0, 1, 1, 0, 1, 0, 3, 1, 1, 1, 1, 1, 0 };

typedef struct { int kind, ev, n; const uint32_t *w; const char *s[3]; } Record;
static Record *recs;
static int nrec, nevents;
static uint32_t *cap, *render, *image;
static int capn, rendern, haveImage;
enum { KEY, WIDTH, HEIGHT, FORMAT, ENABLED, DEPTH };
static uint32_t img[6];

static float flt(uint32_t u) { float f; memcpy(&f, &u, 4); return f; }
static uint32_t be(const uint8_t *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }

static void keep(uint32_t **dst, int *n, const void *src, int from, int to)
{
	free(*dst); *dst = NULL; *n = 0;
	if (src && from >= 0 && to > from) {
		*n = to - from;
		*dst = malloc(4 * (size_t)*n);
		memcpy(*dst, (const char *)src + 4 * (size_t)from, 4 * (size_t)*n);
	}
}

static int parse(void)
{
	int ev = 0;
	nrec = 0;
	recs = realloc(recs, sizeof *recs * (capn + 1));
	for (int i = 0; i < capn && cap[i]; ) {
		uint32_t k = cap[i] >> 24, n = cap[i] & 0xffffff;
		if (k >= KINDS || n > (uint32_t)(capn - i - 1) || n < (uint32_t)fixedWords[k])
			return nrec = nevents = 0;
		Record *r = &recs[nrec++];
		r->kind = k; r->ev = ev; r->n = n; r->w = cap + i + 1;
		const char *p = (const char *)(r->w + fixedWords[k]), *end = (const char *)(r->w + n);
		for (int s = 0; s < stringCount[k]; s++) {
			const char *z = memchr(p, 0, end - p);
			if (!z)
				return nrec = nevents = 0;
			r->s[s] = p;
			p += ((z - p) / 4 + 1) * 4;
		}
		ev += k == EVENT;
		i += 1 + n;
	}
	nevents = ev;
	return 1;
}

uint32_t Ping(void) { return (uint32_t)getpid(); }

int SetCaptureData(const uint32_t *data, int dwordCount, int dwordOffset, const uint32_t *renderData, int renderDataCount)
{
	keep(&cap, &capn, data, dwordOffset, dwordCount);
	keep(&render, &rendern, renderData, 0, renderDataCount);
	haveImage = 0;
	return parse();
}

int SetRenderData(const void *renderData, int renderDataCount, int offset)
{
	keep(&render, &rendern, renderData, offset, renderDataCount);
	return renderData && offset >= 0 && renderDataCount >= offset;
}

void GetRenderData(WordsCallback cb)
{
	if (render)
		cb(rendern, render);
}

void GetEventNames(EventNameCallback eventCB, HierarchyCallback hierarchyCB)
{
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == EVENT) eventCB(r->s[0]);
		else if (r->kind == BEGIN) hierarchyCB(1, 0, r->s[0]);
		else if (r->kind == END) hierarchyCB(0, 0, "");
		else if (r->kind == MARKER) hierarchyCB(0, 1, r->s[0]);
}

void GetImmediateStatistics(StatCallback statCB)
{
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == STAT)
			statCB(r->ev, r->w[0], flt(r->w[1]));
}

static void State(StateCallback cb, Record *r, const char *value)
{
	cb(r->s[0], value, *r->s[2] ? r->s[2] : NULL);
}

int GetState(int eventId, int type, StateCallback stateCB)
{
	if (eventId < 0 || eventId >= nevents)
		return 0;
	for (Record *r = recs; r < recs + nrec; r++) {
		if (r->kind != STATE || r->w[0] != (uint32_t)type)
			continue;
		if (type == 2) {
			if (r->ev == eventId)
				State(stateCB, r, r->s[1]);
			continue;
		}
		Record *q = recs;
		while (q->kind != STATE || q->w[0] != r->w[0] || strcmp(q->s[0], r->s[0]))
			q++;
		if (q != r)
			continue;
		const char *value = "";
		for (; q < recs + nrec && q->ev <= eventId; q++)
			if (q->kind == STATE && q->w[0] == r->w[0] && !strcmp(q->s[0], r->s[0]))
				value = q->s[1];
		State(stateCB, r, value);
	}
	return 1;
}

void GetShaderText(int eventId, ShaderTextCallback cb, int isRichText)
{
	for (int vertex = 1; vertex >= 0; vertex--) {
		const char *text = NULL;
		for (Record *r = recs; r < recs + nrec && r->ev <= eventId; r++)
			if (r->kind == SHADER && (r->w[0] != 0) == vertex)
				text = r->s[0];
		if (text && !isRichText)
			cb(text, 0, vertex);
		else if (text) { /* as RTF: \ { } escaped, a line break is \line */
			char *rtf = malloc(strlen(text) * 8 + 64), *o = rtf + sprintf(rtf, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Courier New;}}\\f0\\fs18 ");
			for (const char *c = text; *c; c++)
				o += *c == '\n' ? sprintf(o, "\\line\r\n") : sprintf(o, "%s%c", strchr("\\{}", *c) ? "\\" : "", *c);
			strcpy(o, "}");
			cb(rtf, 1, vertex);
			free(rtf);
		}
	}
}

static void Resource(ResourceWarningCallback cb, Record *r)
{
	cb(r->s[0], (int)r->w[0], (int)r->w[1], flt(r->w[2]), flt(r->w[3]), flt(r->w[4]), flt(r->w[5]), flt(r->w[6]), flt(r->w[7]));
}

void GetWarnings(AsciiWarningCallback asciiWarningCallback, ResourceWarningCallback resourceWarningCallback)
{
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == WARNING) asciiWarningCallback(r->s[0], (int)r->w[0], (int)r->w[1], r->w[2] != 0);
		else if (r->kind == RWARNING && strncmp(r->s[0], "PixWarning_", 11)) Resource(resourceWarningCallback, r);
}

void GetOverview(ResourceWarningCallback resourceWarningCallback)
{
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == OVERVIEW && strncmp(r->s[0], "PixOverview_", 12))
			Resource(resourceWarningCallback, r);
}

void GetUpdbPaths(EventNameCallback cb)
{
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == UPDB)
			cb(r->s[0]);
}

void GetPreLoadData(WordsCallback cb)
{
	int n = 0;
	uint32_t *words = malloc(4 * (size_t)capn + 4);
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == PRELOAD)
			for (int i = 0; i < r->n; i++)
				words[n++] = r->w[i];
	cb(n, words);
	free(words);
}

static void Xml(FILE *f, const char *s)
{
	for (; *s; s++)
		if (*s == '<') fputs("&lt;", f);
		else if (*s == '&') fputs("&amp;", f);
		else if (*s == '"') fputs("&quot;", f);
		else fputc(*s, f);
}

void SaveAsXML(const char *fileName, const char *pixFileName)
{
	FILE *f = fopen(fileName, "w");
	if (!f)
		return;
	fputs("<?xml version=\"1.0\"?>\n<pix file=\"", f); Xml(f, pixFileName); fputs("\">\n", f);
	for (Record *r = recs; r < recs + nrec; r++)
		if (r->kind == STATE && r->w[0] == 2) {
			fputs("  <command name=\"", f); Xml(f, r->s[0]); fputs("\" value=\"", f); Xml(f, r->s[1]); fputs("\"/>\n", f);
		} else if (r->kind == EVENT) {
			fprintf(f, "  <event id=\"%d\" name=\"", r->ev); Xml(f, r->s[0]); fputs("\"/>\n", f);
		}
	fputs("</pix>\n", f);
	fclose(f);
}

void SaveAsRTL(const char *fileName)
{
	FILE *f = fopen(fileName, "wb");
	if (!f)
		return;
	fwrite(cap, 4, capn, f);
	fclose(f);
}

static int wordsPerPixel(uint32_t format, int depth) { return !depth && (format == 5 || format == 7 || format == 12 || format == 15) ? 2 : 1; }

/* c: alpha, red, green, blue */
static int Pixel(const uint32_t *v, int depth, uint32_t format, float *c)
{
	uint32_t u = v[0];
	if (depth) {
		if (format != 0)
			return 0;
		c[0] = (u & 255) / 255.0f; c[1] = c[2] = c[3] = (u >> 8) / 16777215.0f;
	} else if (format <= 1) {
		c[0] = (u >> 24) / 255.0f; c[1] = (u >> 16 & 255) / 255.0f; c[2] = (u >> 8 & 255) / 255.0f; c[3] = (u & 255) / 255.0f;
	} else if (format == 2 || format == 10) {
		c[0] = (u >> 30) / 3.0f; c[1] = (u >> 20 & 1023) / 1023.0f; c[2] = (u >> 10 & 1023) / 1023.0f; c[3] = (u & 1023) / 1023.0f;
	} else if (format == 14 || format == 15) {
		c[0] = 1; c[1] = flt(u); c[2] = format == 15 ? flt(v[1]) : 0; c[3] = 0;
	} else
		return 0;
	return 1;
}

static uint32_t Byte(float f) { return !(f > 0) ? 0 : f >= 1 ? 255 : (uint32_t)(f * 255 + 0.5f); }

static int ConvertImageTo8888(int width, int height, uint32_t format, int isDepthFormat, const uint32_t *source, uint32_t *dest)
{
	float c[4];
	for (long i = 0; i < (long)width * height; i++) {
		if (!Pixel(source + i * wordsPerPixel(format, isDepthFormat), isDepthFormat, format, c))
			return 0;
		dest[i] = Byte(c[0]) << 24 | Byte(c[1]) << 16 | Byte(c[2]) << 8 | Byte(c[3]);
	}
	return 1;
}

int ConvertPixelValueToFloat(const uint32_t *value, int isDepth, uint32_t format, float *alpha, float *red, float *green, float *blue)
{
	float c[4];
	if (!Pixel(value, isDepth, format, c))
		return 0;
	*alpha = c[0]; *red = c[1]; *green = c[2]; *blue = c[3];
	return 1;
}

int ConvertPixelToFloat(int u, int v, float *alpha, float *red, float *green, float *blue, int *isDepth, uint32_t *format, int texture)
{
	if (texture || !haveImage || !img[ENABLED] || u < 0 || v < 0 || (uint32_t)u >= img[WIDTH] || (uint32_t)v >= img[HEIGHT])
		return 0;
	*isDepth = img[DEPTH] != 0;
	*format = img[FORMAT];
	return ConvertPixelValueToFloat(image + ((long)v * img[WIDTH] + u) * wordsPerPixel(img[FORMAT], img[DEPTH]), img[DEPTH], img[FORMAT], alpha, red, green, blue);
}

int SetPixcppImage(const uint8_t *data, int dataByteCount)
{
	haveImage = 0;
	free(image); image = NULL;
	if (!data || dataByteCount < 36 || be(data + 4) != 0 || be(data + 8) == 0)
		return 0;
	for (int i = 0; i < 6; i++)
		img[i] = be(data + 12 + 4 * i);
	long long words = img[ENABLED] ? (long long)img[WIDTH] * img[HEIGHT] * wordsPerPixel(img[FORMAT], img[DEPTH]) : 0;
	if (36 + 4 * words > dataByteCount)
		return 0;
	image = malloc(4 * words + 4);
	memcpy(image, data + 36, 4 * words);
	return haveImage = 1;
}

int GetPixcppImage(PixcppImageCallback imageCB, PixcppImageDetailsCallback detailsCB, PixcppHistogramCallback histogramCB, int type,
	int eventNumber, int histogramEnabled, int left, int right, int samples)
{
	if (!haveImage || img[KEY] != ((uint32_t)type << 16 | (eventNumber & 0xffff)))
		return 0;
	int n = img[ENABLED] ? img[WIDTH] * img[HEIGHT] : 0;
	uint32_t *argb = malloc(4 * (size_t)n + 4);
	int converted = n && ConvertImageTo8888(img[WIDTH], img[HEIGHT], img[FORMAT], img[DEPTH], image, argb);
	imageCB(n, converted ? argb : image, n != 0, n != 0, img[WIDTH], img[HEIGHT]);
	free(argb);
	return 1;
}

int SaveImageToDDS(const char *filename)
{
	if (!haveImage || !img[ENABLED])
		return 0;
	uint32_t n = img[WIDTH] * img[HEIGHT], *argb = malloc(4 * (size_t)n + 4);
	/* "DDS ", header size, CAPS|HEIGHT|WIDTH|PITCH|PIXELFORMAT, height, width, pitch; pixel format: size, RGB|ALPHAPIXELS, bits,
	   masks; caps TEXTURE */
	uint32_t h[32] = { 0x20534444, 124, 0x100f, img[HEIGHT], img[WIDTH], img[WIDTH] * 4 };
	h[19] = 32; h[20] = 0x41; h[22] = 32; h[23] = 0xff0000; h[24] = 0xff00; h[25] = 0xff; h[26] = 0xff000000; h[27] = 0x1000;
	FILE *f = NULL;
	int ok = ConvertImageTo8888(img[WIDTH], img[HEIGHT], img[FORMAT], img[DEPTH], image, argb) && (f = fopen(filename, "wb"))
		&& fwrite(h, 4, 32, f) == 32 && fwrite(argb, 4, n, f) == n;
	if (f)
		ok = !fclose(f) && ok;
	free(argb);
	return ok;
}

static int WriteDump(char *path, const char *dir, const char *base, const char *kind, const uint8_t *bytes, size_t n)
{
	snprintf(path, 4096, "%s/%s_%s.dmp", dir, base, kind); /* CrashDumpView gives 4096-character buffers */
	FILE *f = fopen(path, "wb");
	if (!f)
		return 0;
	int ok = fwrite(bytes, 1, n, f) == n;
	return !fclose(f) && ok;
}

int ProcessCrashDump(ProgressCallback progressCB, const char *sourceFile, const char *destDirectory, const char *destBasename,
	char *miniOutput, char *fullOutput)
{
	FILE *f = fopen(sourceFile, "rb");
	if (!f)
		return 0;
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	uint8_t *d = malloc(size + 8);
	rewind(f);
	int ok = size >= 8 && fread(d, 1, size, f) == (size_t)size;
	fclose(f);
	uint32_t magic = 0, n = 0;
	if (ok) {
		memcpy(&magic, d, 4);
		memcpy(&n, d + 4, 4);
	}
	ok = ok && magic == 0x98BADCFE && n <= (uint32_t)(size - 8);
	progressCB(0);
	ok = ok && WriteDump(miniOutput, destDirectory, destBasename, "mini", d + 8, n);
	progressCB(50);
	ok = ok && WriteDump(fullOutput, destDirectory, destBasename, "full", d + 8 + n, size - 8 - n);
	progressCB(100);
	free(d);
	return ok;
}

void GetAboutInfo(char *version, char *copyright, char *warning)
{
	/* MainWindow.AboutHelp gives 1024-character buffers */
	snprintf(version, 1024, "pixcpp stand-in 1.0");
	snprintf(copyright, 1024, "The pixcpp stand-in is written for this project; PIX and the original pixcpp.dll are Microsoft's.");
	snprintf(warning, 1024, "This pixcpp stands in for PIX's native core: it reads captures in the simple layout written at the top "
		"of stubs/pixcpp/pixcpp.c and renders no images.");
}

/* The front buffer and textures need the Xbox 360 GPU; reassembly, D3D's tools. */
int GetFrontBuffer(int eventId, PixcppImageCallback imageCB, PixcppImageDetailsCallback detailsCB, int scaleToWidth, int scaleToHeight,
	int videoWidth, int videoHeight) { return 0; }
int GetTexture(int eventId, int pixelShader, uint32_t samplerIndex, uint32_t arrayIndex, uint32_t mipIndex, uint32_t flags,
	TextureCallback textureCallback) { return 0; }
int GetTextureDetails(int eventId, int pixelShader, uint32_t samplerIndex, uint32_t arrayIndex, uint32_t mipIndex, uint32_t flags,
	TextureDetailsCallback textureCallback) { textureCallback(0, 1, 0, "", 0, 0, 0, 0, 0, 0, 0); return 0; } /* flags 1: no texture */
int SaveTextureToDDS(int eventId, int pixelShader, uint32_t samplerIndex, uint32_t arrayIndex, uint32_t mipIndex, uint32_t flags,
	const char *filename) { return 0; }

/* GeneratePDBFromDisassembly: the UPDB XML that PIX's PDB reads (<shader-pdb>), from the disassembly text alone. Its one file is
   the text itself (path "", the debugger's Disassembly tab), the tool "Assembler". The first line that is not blank or a comment
   (// or ;) names the target and the pdbHint; each later line is one instruction, pc 0, 1, ... mapped to its line number, except
   config, def* and dcl* lines. No constants or variables. E_FAIL when no instruction is found. */
static const char *Word(const char *s, char *w)
{
	int n = 0;
	while (*s == ' ' || *s == '\t' || *s == '\r')
		s++;
	for (; *s && !strchr(" \t\r\n", *s); s++)
		if (n < 63)
			w[n++] = *s;
	w[n] = 0;
	while (*s && *s++ != '\n')
		;
	return s;
}

int GeneratePDBFromDisassembly(GeneratePDBCallback pdbCB, const char *disassembly)
{
	char target[64] = "", w[64], *xml = NULL;
	size_t size = 0;
	int n = 0, line = 1, *lines;
	if (!disassembly || !(lines = malloc(sizeof(int) * (strlen(disassembly) + 1))))
		return (int)0x80004005;
	for (const char *s = disassembly; *s; line++) {
		s = Word(s, w);
		if (!*w || !strncmp(w, "//", 2) || *w == ';')
			continue;
		if (!*target)
			strcpy(target, w);
		else if (strcmp(w, "config") && strncmp(w, "def", 3) && strncmp(w, "dcl", 3))
			lines[n++] = line;
	}
	FILE *f = open_memstream(&xml, &size);
	fputs("<?xml version=\"1.0\"?>\n<shader-pdb version=\"2712\" pdbHint=\"", f); Xml(f, target);
	fputs("\">\n<files>\n<file id=\"0\" path=\"\">", f); Xml(f, disassembly);
	fputs("</file>\n</files>\n<tool name=\"Assembler\"/>\n<shaders>\n<shader target=\"", f); Xml(f, target);
	fputs("\" pdbHint=\"", f); Xml(f, target); fputs("\">\n<sourcemap>\n", f);
	for (int pc = 0; pc < n; pc++)
		fprintf(f, "<statement pc=\"%d\" file=\"0\" line=\"%d\"/>\n", pc, lines[pc]);
	fputs("</sourcemap>\n</shader>\n</shaders>\n</shader-pdb>\n", f);
	fclose(f);
	if (n)
		pdbCB((int)size, (uint8_t *)xml);
	free(lines);
	free(xml);
	return n ? 0 : (int)0x80004005;
}
