/*
 * Stand-in for the Windows API on Linux: the kernel32, user32, shell32 and ole32 functions that
 * IOSystem calls, done over POSIX. IOSystem.dll.config sends those libraries here under Mono.
 * Paths lose a leading \\?\, turn \ into /, and a drive X: maps to the folder named by the
 * environment variable IOSYSTEM_DRIVE_X (C: defaults to /). The profile folders of
 * SHGetSpecialFolderPathW lie under IOSYSTEM_PROFILE (default $HOME) and IOSYSTEM_COMMON_PROFILE
 * (default C:\Users\Public). Plain stand-ins: the version calls report one fixed Windows 10
 * workstation, device notifications are kept but no device ever arrives, and ExitWindowsEx shuts
 * nothing down but prints what it got to standard error.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/statfs.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef uint32_t DWORD;
typedef int BOOL;
typedef void *HANDLE;
#define INVALID_HANDLE ((HANDLE)(intptr_t)-1)
#define EXPORT __attribute__((visibility("default")))

static __thread DWORD last_error;

EXPORT DWORD GetLastError(void) { return last_error; }

static DWORD error_from_errno(int e)
{
	switch (e) {
	case 0: return 0;
	case ENOENT: return 2;
	case ENOTDIR: return 3;
	case EACCES: case EPERM: case EISDIR: case EROFS: return 5;
	case EBADF: return 6;
	case ENOMEM: return 8;
	case EEXIST: return 80;
	case ENOSPC: return 112;
	case ENOTEMPTY: return 145;
	case EXDEV: return 17;
	case ENAMETOOLONG: return 206;
	default: return 31;
	}
}

static BOOL fail(DWORD error) { last_error = error; return 0; }
static BOOL fail_errno(void) { return fail(error_from_errno(errno)); }

/* ---------- strings and paths ---------- */

static size_t wlen(const WCHAR *w) { size_t n = 0; while (w[n]) n++; return n; }

static char *to_utf8(const WCHAR *w)
{
	size_t n = wlen(w), o = 0;
	char *s = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) s[o++] = (char)c;
		else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
		else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
	}
	s[o] = 0;
	return s;
}

/* Writes s as UTF-16 into w, at most cch units with the terminator; returns the units written. */
static size_t to_utf16(const char *s, WCHAR *w, size_t cch)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t o = 0;
	if (cch == 0) return 0;
	while (*p && o + 1 < cch) {
		uint32_t c = *p++;
		if (c >= 0xF0) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
		else if (c >= 0xE0) { c = ((c & 15) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
		else if (c >= 0xC0) { c = ((c & 31) << 6) | (p[0] & 0x3F); p += 1; }
		if (c >= 0x10000) {
			if (o + 2 >= cch) break;
			c -= 0x10000;
			w[o++] = 0xD800 + (c >> 10);
			w[o++] = 0xDC00 + (c & 0x3FF);
		} else w[o++] = (WCHAR)c;
	}
	w[o] = 0;
	return o;
}

static const char *drive_root(char letter)
{
	char name[] = "IOSYSTEM_DRIVE_X";
	name[15] = letter;
	const char *root = getenv(name);
	if (root == NULL && letter == 'C') root = "/";
	return root;
}

/* The POSIX path of a Windows path, or NULL (ERROR_PATH_NOT_FOUND) for an unmapped drive. */
static char *map_path(const WCHAR *w)
{
	char *s = to_utf8(w), *p = s, *out;
	if (strncmp(p, "\\\\?\\", 4) == 0) p += 4;
	for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
	if (((p[0] >= 'A' && p[0] <= 'Z') || (p[0] >= 'a' && p[0] <= 'z')) && p[1] == ':') {
		const char *root = drive_root(p[0] & ~0x20);
		if (root == NULL) { free(s); last_error = 3; return NULL; }
		p += 2;
		while (*p == '/') p++;
		size_t n = strlen(root);
		out = malloc(n + strlen(p) + 2);
		sprintf(out, "%s%s%s", root, (n && root[n - 1] == '/') ? "" : "/", p);
	} else out = strdup(p);
	free(s);
	size_t n = strlen(out);
	while (n > 1 && out[n - 1] == '/') out[--n] = 0;
	return out;
}

/* ---------- handles ---------- */

enum { KIND_FILE = 1, KIND_FIND, KIND_MAPPING, KIND_NOTIFY, KIND_GLOBAL };
#define HANDLE_MAGIC 0x57494E48

typedef struct {
	int magic, kind, fd;
	/* find */
	DIR *dir;
	char *folder, *pattern;
	/* mapping */
	char *shm_name;
	size_t size;
	int creator;
	/* global memory */
	void *memory;
	int locks;
} record;

static record *new_record(int kind)
{
	record *r = calloc(1, sizeof(record));
	r->magic = HANDLE_MAGIC;
	r->kind = kind;
	r->fd = -1;
	return r;
}

static record *get_record(HANDLE h, int kind)
{
	record *r = h;
	if (h == NULL || h == INVALID_HANDLE || r->magic != HANDLE_MAGIC || (kind && r->kind != kind)) {
		last_error = 6;
		return NULL;
	}
	return r;
}

static void free_record(record *r) { r->magic = 0; free(r); }

EXPORT BOOL CloseHandle(HANDLE h)
{
	record *r = get_record(h, 0);
	if (r == NULL || r->kind == KIND_FIND || r->kind == KIND_GLOBAL) return fail(6);
	if (r->fd >= 0) close(r->fd);
	if (r->kind == KIND_MAPPING) {
		if (r->creator) shm_unlink(r->shm_name);
		free(r->shm_name);
	}
	free_record(r);
	return 1;
}

/* ---------- files ---------- */

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define FILE_FLAG_BACKUP_SEMANTICS 0x02000000u

static int read_only(const struct stat *st) { return (st->st_mode & 0222) == 0; }

EXPORT HANDLE CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, HANDLE template)
{
	char *path = map_path(name);
	struct stat st;
	int mode, fd;
	if (path == NULL) return INVALID_HANDLE;
	int exists = stat(path, &st) == 0;
	if (exists && S_ISDIR(st.st_mode)) {
		if (!(flags & FILE_FLAG_BACKUP_SEMANTICS)) { free(path); last_error = 5; return INVALID_HANDLE; }
		fd = open(path, O_RDONLY | O_DIRECTORY);
	} else {
		if (exists && (access & GENERIC_WRITE) && read_only(&st)) { free(path); last_error = 5; return INVALID_HANDLE; }
		mode = (access & GENERIC_WRITE) ? ((access & GENERIC_READ) ? O_RDWR : O_WRONLY) : O_RDONLY;
		switch (disposition) {
		case 1: mode |= O_CREAT | O_EXCL; break;
		case 2: mode |= O_CREAT | O_TRUNC; break;
		case 4: mode |= O_CREAT; break;
		case 5: mode |= O_TRUNC; break;
		}
		fd = open(path, mode, 0666);
	}
	free(path);
	if (fd < 0) { fail_errno(); return INVALID_HANDLE; }
	record *r = new_record(KIND_FILE);
	r->fd = fd;
	last_error = 0;
	return r;
}

EXPORT BOOL ReadFile(HANDLE h, void *buffer, DWORD count, DWORD *done, void *overlapped)
{
	record *r = get_record(h, KIND_FILE);
	DWORD total = 0;
	if (done) *done = 0;
	if (r == NULL) return 0;
	while (total < count) {
		ssize_t n = read(r->fd, (char *)buffer + total, count - total);
		if (n < 0 && errno == EINTR) continue;
		if (n < 0) { if (done) *done = total; return fail_errno(); }
		if (n == 0) break;
		total += (DWORD)n;
	}
	if (done) *done = total;
	return 1;
}

EXPORT BOOL WriteFile(HANDLE h, const void *buffer, DWORD count, DWORD *done, void *overlapped)
{
	record *r = get_record(h, KIND_FILE);
	DWORD total = 0;
	if (done) *done = 0;
	if (r == NULL) return 0;
	while (total < count) {
		ssize_t n = write(r->fd, (const char *)buffer + total, count - total);
		if (n < 0 && errno == EINTR) continue;
		if (n <= 0) { if (done) *done = total; return n < 0 ? fail_errno() : fail(112); }
		total += (DWORD)n;
	}
	if (done) *done = total;
	return 1;
}

EXPORT BOOL SetFilePointerEx(HANDLE h, int64_t distance, int64_t *position, DWORD method)
{
	record *r = get_record(h, KIND_FILE);
	if (r == NULL) return 0;
	if (method > 2) return fail(87);
	off_t at = lseek(r->fd, distance, method == 0 ? SEEK_SET : method == 1 ? SEEK_CUR : SEEK_END);
	if (at < 0) return fail(errno == EINVAL ? 131 : error_from_errno(errno));
	if (position) *position = at;
	return 1;
}

EXPORT DWORD SetFilePointer(HANDLE h, int32_t low, int32_t *high, DWORD method)
{
	int64_t distance = high ? (((int64_t)*high << 32) | (uint32_t)low) : low, at;
	if (!SetFilePointerEx(h, distance, &at, method)) return 0xFFFFFFFFu;
	if (high) *high = (int32_t)(at >> 32);
	last_error = 0;
	return (DWORD)at;
}

EXPORT BOOL SetEndOfFile(HANDLE h)
{
	record *r = get_record(h, KIND_FILE);
	if (r == NULL) return 0;
	off_t at = lseek(r->fd, 0, SEEK_CUR);
	if (at < 0 || ftruncate(r->fd, at) != 0) return fail_errno();
	return 1;
}

EXPORT BOOL FlushFileBuffers(HANDLE h)
{
	record *r = get_record(h, KIND_FILE);
	if (r == NULL) return 0;
	if (fsync(r->fd) != 0 && errno != EINVAL && errno != EROFS) return fail_errno();
	return 1;
}

EXPORT BOOL GetFileSizeEx(HANDLE h, int64_t *size)
{
	record *r = get_record(h, KIND_FILE);
	struct stat st;
	if (r == NULL) return 0;
	if (fstat(r->fd, &st) != 0) return fail_errno();
	*size = st.st_size;
	return 1;
}

EXPORT BOOL DeleteFileW(const WCHAR *name)
{
	char *path = map_path(name);
	struct stat st;
	if (path == NULL) return 0;
	int ok = lstat(path, &st) == 0;
	if (ok && (S_ISDIR(st.st_mode) || read_only(&st))) { free(path); return fail(5); }
	ok = ok && unlink(path) == 0;
	free(path);
	return ok ? 1 : fail_errno();
}

EXPORT BOOL MoveFileW(const WCHAR *from, const WCHAR *to)
{
	char *source = map_path(from), *dest = map_path(to);
	struct stat st;
	int ok = 0;
	if (source && dest) {
		if (lstat(dest, &st) == 0) last_error = 183;
		else if (rename(source, dest) == 0) ok = 1;
		else fail_errno();
	}
	free(source);
	free(dest);
	return ok;
}

EXPORT BOOL CreateDirectoryW(const WCHAR *name, void *security)
{
	char *path = map_path(name);
	if (path == NULL) return 0;
	int ok = mkdir(path, 0777) == 0;
	free(path);
	if (!ok) return errno == EEXIST ? fail(183) : errno == ENOENT ? fail(3) : fail_errno();
	return 1;
}

EXPORT BOOL RemoveDirectoryW(const WCHAR *name)
{
	char *path = map_path(name);
	struct stat st;
	if (path == NULL) return 0;
	int ok = stat(path, &st) == 0;
	if (ok && read_only(&st)) { free(path); return fail(5); }
	ok = ok && rmdir(path) == 0;
	free(path);
	return ok ? 1 : fail(errno == ENOTDIR ? 267 : error_from_errno(errno));
}

static DWORD attributes_of(const char *path, const struct stat *st)
{
	const char *name = strrchr(path, '/');
	DWORD value = 0;
	name = name ? name + 1 : path;
	if (S_ISDIR(st->st_mode)) value |= 0x10;
	if (read_only(st)) value |= 0x1;
	if (name[0] == '.' && strcmp(name, ".") != 0 && strcmp(name, "..") != 0) value |= 0x2;
	return value ? value : 0x80;
}

EXPORT DWORD GetFileAttributesW(const WCHAR *name)
{
	char *path = map_path(name);
	struct stat st;
	if (path == NULL) return 0xFFFFFFFFu;
	if (stat(path, &st) != 0) { fail_errno(); free(path); return 0xFFFFFFFFu; }
	DWORD value = attributes_of(path, &st);
	free(path);
	return value;
}

EXPORT BOOL SetFileAttributesW(const WCHAR *name, DWORD attributes)
{
	char *path = map_path(name);
	struct stat st;
	if (path == NULL) return 0;
	int ok = stat(path, &st) == 0;
	if (ok) ok = chmod(path, (attributes & 0x1) ? (st.st_mode & 07555) : (st.st_mode | 0200)) == 0;
	free(path);
	return ok ? 1 : fail_errno();
}

/* ---------- find ---------- */

typedef struct { DWORD low, high; } FILETIME;
typedef struct {
	DWORD attributes;
	FILETIME creation, access, write;
	DWORD size_high, size_low, reserved0, reserved1;
	WCHAR name[260], alternate[14];
} FIND_DATA;

static FILETIME filetime_of(struct timespec t)
{
	uint64_t v = ((uint64_t)t.tv_sec + 11644473600ull) * 10000000ull + (uint64_t)t.tv_nsec / 100;
	FILETIME f = { (DWORD)v, (DWORD)(v >> 32) };
	return f;
}

static int find_next(record *r, FIND_DATA *data)
{
	struct dirent *e;
	while ((e = readdir(r->dir)) != NULL) {
		if (fnmatch(r->pattern, e->d_name, 0) != 0) continue;
		char *path = malloc(strlen(r->folder) + strlen(e->d_name) + 2);
		struct stat st;
		sprintf(path, "%s/%s", r->folder, e->d_name);
		int ok = stat(path, &st) == 0 || lstat(path, &st) == 0;
		if (ok) {
			memset(data, 0, sizeof(*data));
			data->attributes = attributes_of(path, &st);
			data->creation = filetime_of(st.st_ctim);
			data->access = filetime_of(st.st_atim);
			data->write = filetime_of(st.st_mtim);
			if (!S_ISDIR(st.st_mode)) {
				data->size_high = (DWORD)((uint64_t)st.st_size >> 32);
				data->size_low = (DWORD)st.st_size;
			}
			to_utf16(e->d_name, data->name, 260);
		}
		free(path);
		if (ok) return 1;
	}
	return 0;
}

static void find_free(record *r)
{
	if (r->dir) closedir(r->dir);
	free(r->folder);
	free(r->pattern);
	free_record(r);
}

EXPORT HANDLE FindFirstFileW(const WCHAR *name, FIND_DATA *data)
{
	char *path = map_path(name), *slash;
	if (path == NULL) return INVALID_HANDLE;
	record *r = new_record(KIND_FIND);
	slash = strrchr(path, '/');
	if (slash == NULL) { r->folder = strdup("."); r->pattern = strdup(path); }
	else { r->pattern = strdup(slash + 1); *slash = 0; r->folder = strdup(slash == path ? "/" : path); }
	free(path);
	if (strcmp(r->pattern, "*.*") == 0) r->pattern[1] = 0;
	r->dir = opendir(r->folder);
	if (r->dir == NULL) { last_error = errno == ENOENT ? 3 : error_from_errno(errno); find_free(r); return INVALID_HANDLE; }
	if (!find_next(r, data)) { find_free(r); last_error = 2; return INVALID_HANDLE; }
	return r;
}

EXPORT BOOL FindNextFileW(HANDLE h, FIND_DATA *data)
{
	record *r = get_record(h, KIND_FIND);
	if (r == NULL) return 0;
	return find_next(r, data) ? 1 : fail(18);
}

EXPORT BOOL FindClose(HANDLE h)
{
	record *r = get_record(h, KIND_FIND);
	if (r == NULL) return 0;
	find_free(r);
	return 1;
}

/* ---------- volumes ---------- */

static char volume_labels[26][33];

/* The mapped folder of a root such as C:\, or NULL for a drive with no folder. */
static char *map_root(const WCHAR *root)
{
	if (root == NULL) { WCHAR c[] = { 'C', ':', '\\', 0 }; return map_path(c); }
	return map_path(root);
}

EXPORT DWORD GetLogicalDrives(void)
{
	DWORD mask = 0;
	for (int i = 0; i < 26; i++) if (drive_root('A' + i)) mask |= 1u << i;
	return mask;
}

EXPORT DWORD GetDriveTypeW(const WCHAR *root)
{
	char *path = map_root(root);
	struct statfs fs;
	if (path == NULL) return 1;
	int ok = statfs(path, &fs) == 0;
	free(path);
	if (!ok) return 1;
	switch ((unsigned long)fs.f_type) {
	case 0x01021994: case 0x858458f6: return 6;                         /* tmpfs, ramfs: DRIVE_RAMDISK */
	case 0x6969: case 0xFF534D42: case 0x517B: case 0xFE534D42: return 4; /* nfs, cifs, smb: DRIVE_REMOTE */
	case 0x9660: case 0x15013346: return 5;                             /* iso9660, udf: DRIVE_CDROM */
	default: return 3;                                                  /* DRIVE_FIXED */
	}
}

static int drive_index(const WCHAR *root)
{
	if (root == NULL) return 2;
	WCHAR c = root[0] & ~0x20;
	return (c >= 'A' && c <= 'Z' && root[1] == ':') ? c - 'A' : -1;
}

EXPORT BOOL GetVolumeInformationW(const WCHAR *root, WCHAR *name, DWORD name_size, DWORD *serial, DWORD *max_component,
	DWORD *flags, WCHAR *fs_name, DWORD fs_name_size)
{
	char *path = map_root(root);
	struct statfs fs;
	if (path == NULL) return 0;
	int ok = statfs(path, &fs) == 0;
	free(path);
	if (!ok) return fail_errno();
	int drive = drive_index(root);
	if (name) to_utf16(drive >= 0 ? volume_labels[drive] : "", name, name_size);
	if (serial) { uint32_t id[2]; memcpy(id, &fs.f_fsid, sizeof(id)); *serial = id[0] ^ id[1]; }
	if (max_component) *max_component = (DWORD)fs.f_namelen;
	if (flags) *flags = 0x7; /* case-sensitive search, case-preserved names, Unicode on disk */
	if (fs_name) to_utf16(fs.f_type == 0x01021994 ? "tmpfs" : fs.f_type == 0xEF53 ? "ext4" : "posix", fs_name, fs_name_size);
	return 1;
}

EXPORT BOOL SetVolumeLabelW(const WCHAR *root, const WCHAR *name)
{
	char *path = map_root(root), *label;
	int drive = drive_index(root);
	if (path == NULL) return 0;
	free(path);
	if (drive < 0) return fail(123);
	label = name ? to_utf8(name) : strdup("");
	snprintf(volume_labels[drive], sizeof(volume_labels[drive]), "%s", label);
	free(label);
	return 1;
}

/* ---------- named file mappings, over POSIX shared memory ---------- */

typedef struct view { void *address; size_t size; struct view *next; } view;
static view *views;

static char *shm_name_of(const WCHAR *name)
{
	char *s = to_utf8(name), *out = malloc(strlen(s) + 11);
	for (char *c = s; *c; c++) if (*c == '/' || *c == '\\') *c = '_';
	sprintf(out, "/iosystem_%s", s);
	free(s);
	return out;
}

EXPORT HANDLE CreateFileMappingW(HANDLE file, void *security, DWORD protect, DWORD size_high, DWORD size_low, const WCHAR *name)
{
	size_t size = ((size_t)size_high << 32) | size_low;
	if (file != INVALID_HANDLE || name == NULL || size == 0) { last_error = 87; return NULL; }
	record *r = new_record(KIND_MAPPING);
	r->shm_name = shm_name_of(name);
	r->fd = shm_open(r->shm_name, O_RDWR | O_CREAT | O_EXCL, 0600);
	if (r->fd >= 0) {
		if (ftruncate(r->fd, size) != 0) { fail_errno(); shm_unlink(r->shm_name); CloseHandle(r); return NULL; }
		r->creator = 1;
		r->size = size;
		last_error = 0;
		return r;
	}
	struct stat st;
	if (errno == EEXIST && (r->fd = shm_open(r->shm_name, O_RDWR, 0600)) >= 0 && fstat(r->fd, &st) == 0) {
		r->size = st.st_size;
		last_error = 183;
		return r;
	}
	fail_errno();
	CloseHandle(r);
	return NULL;
}

EXPORT HANDLE OpenFileMappingW(DWORD access, BOOL inherit, const WCHAR *name)
{
	struct stat st;
	if (name == NULL) { last_error = 87; return NULL; }
	record *r = new_record(KIND_MAPPING);
	r->shm_name = shm_name_of(name);
	r->fd = shm_open(r->shm_name, O_RDWR, 0600);
	if (r->fd < 0 || fstat(r->fd, &st) != 0) { fail_errno(); CloseHandle(r); return NULL; }
	r->size = st.st_size;
	return r;
}

EXPORT void *MapViewOfFile(HANDLE h, DWORD access, DWORD offset_high, DWORD offset_low, size_t size)
{
	record *r = get_record(h, KIND_MAPPING);
	size_t offset = ((size_t)offset_high << 32) | offset_low;
	if (r == NULL) return NULL;
	if (size == 0) size = r->size - offset;
	if (offset + size > r->size) { last_error = 8; return NULL; }
	/* FILE_MAP_WRITE (2) is part of FILE_MAP_ALL_ACCESS; FILE_MAP_READ (4) alone maps read-only. */
	void *address = mmap(NULL, size, (access & 2) ? PROT_READ | PROT_WRITE : PROT_READ, MAP_SHARED, r->fd, offset);
	if (address == MAP_FAILED) { fail_errno(); return NULL; }
	view *v = malloc(sizeof(view));
	v->address = address;
	v->size = size;
	v->next = views;
	views = v;
	return address;
}

EXPORT BOOL UnmapViewOfFile(void *address)
{
	for (view **p = &views; *p; p = &(*p)->next) {
		if ((*p)->address == address) {
			view *v = *p;
			*p = v->next;
			munmap(v->address, v->size);
			free(v);
			return 1;
		}
	}
	return fail(487);
}

/* ---------- global memory ---------- */

#define GMEM_ZEROINIT 0x40

EXPORT HANDLE GlobalAlloc(DWORD flags, size_t size)
{
	void *memory = (flags & GMEM_ZEROINIT) ? calloc(1, size ? size : 1) : malloc(size ? size : 1);
	if (memory == NULL) { last_error = 8; return NULL; }
	record *r = new_record(KIND_GLOBAL);
	r->memory = memory;
	r->size = size;
	return r;
}

EXPORT HANDLE GlobalReAlloc(HANDLE h, size_t size, DWORD flags)
{
	record *r = get_record(h, KIND_GLOBAL);
	if (r == NULL) return NULL;
	void *memory = realloc(r->memory, size ? size : 1);
	if (memory == NULL) { last_error = 8; return NULL; }
	if ((flags & GMEM_ZEROINIT) && size > r->size) memset((char *)memory + r->size, 0, size - r->size);
	r->memory = memory;
	r->size = size;
	return r;
}

EXPORT void *GlobalLock(HANDLE h)
{
	record *r = get_record(h, KIND_GLOBAL);
	if (r == NULL) return NULL;
	r->locks++;
	return r->memory;
}

EXPORT BOOL GlobalUnlock(HANDLE h)
{
	record *r = get_record(h, KIND_GLOBAL);
	if (r == NULL) return 0;
	if (r->locks > 0) r->locks--;
	last_error = r->locks ? last_error : 0;
	return r->locks != 0;
}

EXPORT HANDLE GlobalFree(HANDLE h)
{
	record *r = get_record(h, KIND_GLOBAL);
	if (r == NULL) return h;
	free(r->memory);
	free_record(r);
	return NULL;
}

/* ---------- clock, memory figure and version ---------- */

EXPORT uint64_t GetTickCount64(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (uint64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

typedef struct {
	DWORD length, load;
	uint64_t total_phys, avail_phys, total_page_file, avail_page_file, total_virtual, avail_virtual, avail_extended;
} MEMORYSTATUSEX;

EXPORT BOOL GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
	if (status == NULL || status->length != sizeof(MEMORYSTATUSEX)) return fail(87);
	uint64_t page = (uint64_t)sysconf(_SC_PAGESIZE);
	status->total_phys = page * (uint64_t)sysconf(_SC_PHYS_PAGES);
	status->avail_phys = page * (uint64_t)sysconf(_SC_AVPHYS_PAGES);
	status->load = status->total_phys ? (DWORD)(100 - status->avail_phys * 100 / status->total_phys) : 0;
	status->total_page_file = status->total_phys;
	status->avail_page_file = status->avail_phys;
	status->total_virtual = 1ull << 47;
	status->avail_virtual = 1ull << 47;
	status->avail_extended = 0;
	return 1;
}

typedef struct {
	DWORD size, major, minor, build, platform;
	WCHAR service_pack[128];
	uint16_t service_pack_major, service_pack_minor, suite_mask;
	uint8_t product_type, reserved;
} OSVERSIONINFOEXW;

/* Plain stand-in: one fixed identity, Windows 10 workstation, build 19045. */
EXPORT BOOL GetVersionExW(OSVERSIONINFOEXW *info)
{
	if (info == NULL || (info->size != sizeof(OSVERSIONINFOEXW) && info->size != 276)) return fail(122);
	DWORD size = info->size;
	memset(info, 0, size);
	info->size = size;
	info->major = 10;
	info->minor = 0;
	info->build = 19045;
	info->platform = 2;
	if (size == sizeof(OSVERSIONINFOEXW)) {
		info->suite_mask = 0x100;
		info->product_type = 1;
	}
	return 1;
}

EXPORT HANDLE GetCurrentProcess(void) { return INVALID_HANDLE; }

EXPORT BOOL IsWow64Process(HANDLE process, BOOL *wow64)
{
	if (wow64 == NULL) return fail(87);
	*wow64 = 0;
	return 1;
}

EXPORT int GetSystemMetrics(int index) { return 0; }

/* ---------- user32: device notifications and shutdown ---------- */

typedef struct { DWORD size, device_type, reserved; } DEV_BROADCAST_HDR;
typedef struct { DWORD size, device_type, reserved; HANDLE handle; } DEV_BROADCAST_HANDLE_HEAD;

/* Plain stand-in: the registration is checked and kept, but no device ever arrives. */
EXPORT HANDLE RegisterDeviceNotificationW(HANDLE recipient, const void *filter, DWORD flags)
{
	const DEV_BROADCAST_HDR *header = filter;
	if (header == NULL || header->size < sizeof(DEV_BROADCAST_HDR) || (flags & ~0x5u) != 0) { last_error = 87; return NULL; }
	if (header->device_type == 6) {
		const DEV_BROADCAST_HANDLE_HEAD *h = filter;
		if (header->size < sizeof(DEV_BROADCAST_HANDLE_HEAD) || get_record(h->handle, KIND_FILE) == NULL) { last_error = 87; return NULL; }
	} else if (header->device_type != 5) { last_error = 13; return NULL; }
	return new_record(KIND_NOTIFY);
}

EXPORT BOOL UnregisterDeviceNotification(HANDLE h)
{
	record *r = get_record(h, KIND_NOTIFY);
	if (r == NULL) return 0;
	free_record(r);
	return 1;
}

/* Plain stand-in: nothing is shut down; the request is printed to standard error. */
EXPORT BOOL ExitWindowsEx(DWORD flags, DWORD reason)
{
	fprintf(stderr, "ExitWindowsEx flags=%u reason=0x%x\n", flags, reason);
	fflush(stderr);
	return 1;
}

/* ---------- shell32: special folders ---------- */

EXPORT BOOL SHGetSpecialFolderPathW(HANDLE owner, WCHAR *path, int folder, BOOL create)
{
	const char *profile = getenv("IOSYSTEM_PROFILE"), *common = getenv("IOSYSTEM_COMMON_PROFILE"), *base, *rest;
	char *c_root = map_root(NULL), public_folder[4096], full[4096];
	if (profile == NULL) profile = getenv("HOME") ? getenv("HOME") : "/";
	snprintf(public_folder, sizeof(public_folder), "%s/Users/Public", strcmp(c_root, "/") ? c_root : "");
	if (common == NULL) common = public_folder;
	switch (folder) {
	case 0: base = profile; rest = "Desktop"; break;
	case 2: base = profile; rest = "Start Menu/Programs"; break;
	case 7: base = profile; rest = "Start Menu/Programs/Startup"; break;
	case 11: base = profile; rest = "Start Menu"; break;
	case 22: base = common; rest = "Start Menu"; break;
	case 23: base = common; rest = "Start Menu/Programs"; break;
	case 24: base = common; rest = "Start Menu/Programs/Startup"; break;
	case 25: base = common; rest = "Desktop"; break;
	case 38: base = c_root; rest = "Program Files"; break;
	case 42: base = c_root; rest = "Program Files (x86)"; break;
	default: free(c_root); return fail(87);
	}
	snprintf(full, sizeof(full), "%s%s%s", base, base[strlen(base) - 1] == '/' ? "" : "/", rest);
	free(c_root);
	if (create) {
		for (char *p = full + 1; *p; p++) if (*p == '/') { *p = 0; mkdir(full, 0777); *p = '/'; }
		mkdir(full, 0777);
	}
	to_utf16(full, path, 260);
	return 1;
}

/* The path mapping, for the shell link object in shelllink.c. */
char *iosystem_map_path(const WCHAR *w) { return map_path(w); }
