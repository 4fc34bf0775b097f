/*
 * Stand-in for ole32's CoCreateInstance of the shell link object on Linux (see winapi.c): an
 * object whose IShellLinkW getters and IPersistFile::Load read a real .lnk file in the
 * MS-SHLLINK layout (header, LinkInfo, StringData). Only the slots IOSystem calls do work; the
 * others answer E_NOTIMPL.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef uint32_t DWORD;
typedef int32_t HRESULT;
typedef struct { DWORD a; uint16_t b, c; uint8_t d[8]; } GUID;
#define EXPORT __attribute__((visibility("default")))
#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)

static const GUID CLSID_ShellLink = { 0x00021401, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IShellLinkW = { 0x000214F9, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPersist = { 0x0000010C, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPersistFile = { 0x0000010B, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

typedef struct shell_link {
	void **shell_vtable;   /* IShellLinkW */
	void **persist_vtable; /* IPersistFile */
	int references;
	WCHAR *path, *description, *working_directory, *arguments, *icon_location;
	int icon_index, show_command;
	uint16_t hotkey;
} shell_link;

#define FROM_SHELL(p) ((shell_link *)(p))
#define FROM_PERSIST(p) ((shell_link *)((char *)(p) - offsetof(shell_link, persist_vtable)))

static WCHAR empty[1];

static void clear(shell_link *link)
{
	WCHAR **texts[] = { &link->path, &link->description, &link->working_directory, &link->arguments, &link->icon_location };
	for (int i = 0; i < 5; i++) { if (*texts[i] != empty) free(*texts[i]); *texts[i] = empty; }
	link->icon_index = link->show_command = link->hotkey = 0;
}

static HRESULT query_interface(shell_link *link, const GUID *iid, void **out)
{
	if (out == NULL) return E_POINTER;
	if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, &IID_IShellLinkW, sizeof(GUID))) *out = &link->shell_vtable;
	else if (!memcmp(iid, &IID_IPersistFile, sizeof(GUID)) || !memcmp(iid, &IID_IPersist, sizeof(GUID))) *out = &link->persist_vtable;
	else { *out = NULL; return E_NOINTERFACE; }
	link->references++;
	return S_OK;
}

static DWORD release(shell_link *link)
{
	int left = --link->references;
	if (left == 0) { clear(link); free(link); }
	return left;
}

static HRESULT copy_text(const WCHAR *text, WCHAR *out, int cch)
{
	int i = 0;
	if (out == NULL || cch <= 0) return E_POINTER;
	for (; text[i] && i < cch - 1; i++) out[i] = text[i];
	out[i] = 0;
	return S_OK;
}

/* IShellLinkW */
static HRESULT shell_query(void *self, const GUID *iid, void **out) { return query_interface(FROM_SHELL(self), iid, out); }
static DWORD shell_add_ref(void *self) { return ++FROM_SHELL(self)->references; }
static DWORD shell_release(void *self) { return release(FROM_SHELL(self)); }
static HRESULT get_path(void *self, WCHAR *out, int cch, void *find_data, DWORD flags)
{
	if (find_data) memset(find_data, 0, 592);
	return copy_text(FROM_SHELL(self)->path, out, cch);
}
static HRESULT get_description(void *self, WCHAR *out, int cch) { return copy_text(FROM_SHELL(self)->description, out, cch); }
static HRESULT get_working_directory(void *self, WCHAR *out, int cch) { return copy_text(FROM_SHELL(self)->working_directory, out, cch); }
static HRESULT get_arguments(void *self, WCHAR *out, int cch) { return copy_text(FROM_SHELL(self)->arguments, out, cch); }
static HRESULT get_hotkey(void *self, uint16_t *out) { if (!out) return E_POINTER; *out = FROM_SHELL(self)->hotkey; return S_OK; }
static HRESULT get_show_command(void *self, int *out) { if (!out) return E_POINTER; *out = FROM_SHELL(self)->show_command; return S_OK; }
static HRESULT get_icon_location(void *self, WCHAR *out, int cch, int *index)
{
	if (!index) return E_POINTER;
	*index = FROM_SHELL(self)->icon_index;
	return copy_text(FROM_SHELL(self)->icon_location, out, cch);
}
static HRESULT not_implemented(void) { return E_NOTIMPL; }

/* IPersistFile */
static HRESULT persist_query(void *self, const GUID *iid, void **out) { return query_interface(FROM_PERSIST(self), iid, out); }
static DWORD persist_add_ref(void *self) { return ++FROM_PERSIST(self)->references; }
static DWORD persist_release(void *self) { return release(FROM_PERSIST(self)); }

static uint32_t u32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t u16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }

/* A null-terminated text at offset within [0, end): UTF-16 when wide, else single bytes. */
static WCHAR *text_at(const uint8_t *data, size_t offset, size_t end, int wide)
{
	size_t n = 0, unit = wide ? 2 : 1;
	while (offset + (n + 1) * unit <= end && (wide ? u16(data + offset + n * 2) : data[offset + n])) n++;
	if (offset + (n + 1) * unit > end) return NULL;
	WCHAR *out = malloc((n + 1) * sizeof(WCHAR));
	for (size_t i = 0; i < n; i++) out[i] = wide ? u16(data + offset + i * 2) : data[offset + i];
	out[n] = 0;
	return out;
}

static WCHAR *join(WCHAR *a, WCHAR *b)
{
	size_t na = 0, nb = 0;
	while (a[na]) na++;
	while (b[nb]) nb++;
	WCHAR *out = malloc((na + nb + 1) * sizeof(WCHAR));
	memcpy(out, a, na * sizeof(WCHAR));
	memcpy(out + na, b, (nb + 1) * sizeof(WCHAR));
	free(a);
	free(b);
	return out;
}

/* Fills the link from an MS-SHLLINK file; 0 when the file is not a whole shell link. */
static int parse(shell_link *link, const uint8_t *data, size_t size)
{
	enum { HAS_ID_LIST = 0x1, HAS_LINK_INFO = 0x2, IS_UNICODE = 0x80 };
	if (size < 76 || u32(data) != 76 || memcmp(data + 4, &CLSID_ShellLink, 16) != 0) return 0;
	uint32_t flags = u32(data + 20);
	link->icon_index = (int)u32(data + 56);
	link->show_command = (int)u32(data + 60);
	link->hotkey = u16(data + 64);
	size_t at = 76;
	if (flags & HAS_ID_LIST) {
		if (at + 2 > size) return 0;
		at += 2 + u16(data + at);
	}
	if (flags & HAS_LINK_INFO) {
		if (at + 28 > size) return 0;
		const uint8_t *info = data + at;
		size_t info_size = u32(info), header_size = u32(info + 4), end = at + info_size;
		if (info_size < 28 || end > size) return 0;
		if (u32(info + 8) & 1) {
			int wide = header_size >= 0x24 && info_size >= 0x24 && u32(info + 28) != 0;
			size_t base = wide ? u32(info + 28) : u32(info + 16);
			size_t suffix = wide && header_size >= 0x24 ? u32(info + 32) : u32(info + 24);
			WCHAR *path = text_at(data, at + base, end, wide);
			WCHAR *rest = suffix ? text_at(data, at + suffix, end, wide) : NULL;
			if (path == NULL) { free(rest); return 0; }
			link->path = rest ? join(path, rest) : path;
		}
		at = end;
	}
	WCHAR **texts[] = { &link->description, NULL, &link->working_directory, &link->arguments, &link->icon_location };
	for (int i = 0; i < 5; i++) {
		if (!(flags & (0x4u << i))) continue;
		if (at + 2 > size) return 0;
		size_t count = u16(data + at), unit = (flags & IS_UNICODE) ? 2 : 1;
		at += 2;
		if (at + count * unit > size) return 0;
		if (texts[i]) {
			WCHAR *text = malloc((count + 1) * sizeof(WCHAR));
			for (size_t j = 0; j < count; j++) text[j] = unit == 2 ? u16(data + at + j * 2) : data[at + j];
			text[count] = 0;
			*texts[i] = text;
		}
		at += count * unit;
	}
	return 1;
}

extern char *iosystem_map_path(const WCHAR *w);

static HRESULT persist_load(void *self, const WCHAR *file_name, DWORD mode)
{
	shell_link *link = FROM_PERSIST(self);
	char *path = file_name ? iosystem_map_path(file_name) : NULL;
	FILE *file = path ? fopen(path, "rb") : NULL;
	free(path);
	if (file == NULL) return E_FAIL;
	uint8_t *data = NULL;
	size_t size = 0, n;
	uint8_t chunk[65536];
	while ((n = fread(chunk, 1, sizeof(chunk), file)) > 0) {
		data = realloc(data, size + n);
		memcpy(data + size, chunk, n);
		size += n;
	}
	fclose(file);
	clear(link);
	int ok = parse(link, data, size);
	free(data);
	if (!ok) { clear(link); return E_FAIL; }
	return S_OK;
}

static void *shell_vtable[] = {
	shell_query, shell_add_ref, shell_release,
	get_path, not_implemented /* GetIDList */, not_implemented /* SetIDList */,
	get_description, not_implemented /* SetDescription */,
	get_working_directory, not_implemented /* SetWorkingDirectory */,
	get_arguments, not_implemented /* SetArguments */,
	get_hotkey, not_implemented /* SetHotkey */,
	get_show_command, not_implemented /* SetShowCmd */,
	get_icon_location, not_implemented /* SetIconLocation */,
	not_implemented /* SetRelativePath */, not_implemented /* Resolve */, not_implemented /* SetPath */
};

static void *persist_vtable[] = {
	persist_query, persist_add_ref, persist_release,
	not_implemented /* GetClassID */, not_implemented /* IsDirty */,
	persist_load, not_implemented /* Save */, not_implemented /* SaveCompleted */, not_implemented /* GetCurFile */
};

EXPORT HRESULT CoCreateInstance(const GUID *clsid, void *outer, DWORD context, const GUID *iid, void **out)
{
	if (out == NULL) return E_POINTER;
	*out = NULL;
	if (clsid == NULL || memcmp(clsid, &CLSID_ShellLink, sizeof(GUID)) != 0) return (HRESULT)0x80040154; /* REGDB_E_CLASSNOTREG */
	if (outer != NULL) return (HRESULT)0x80040110; /* CLASS_E_NOAGGREGATION */
	shell_link *link = calloc(1, sizeof(shell_link));
	link->shell_vtable = shell_vtable;
	link->persist_vtable = persist_vtable;
	link->references = 1;
	clear(link);
	HRESULT result = query_interface(link, iid, out);
	release(link);
	return result;
}
