/*
 * Stand-in for Windows' kernel32 on Linux, for FastFileInfo and ImageHandler: FindFirstFile,
 * FindFirstFileEx, FindNextFile, FindClose and CopyMemory, with only what those two classes use.
 * Build: gcc -shared -fPIC -O2 -o kernel32.dll.so kernel32.c, and copy it as Kernel32.dll.so
 * (.NET looks for "kernel32.dll" as kernel32.dll.so beside the program or on LD_LIBRARY_PATH).
 * With CharSet.Auto .NET hands in UTF-8 strings and looks the calls up by their exact names.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

/* WIN32_FIND_DATA as .NET marshals it on Linux: ByValTStr fields are UTF-8 bytes, 320 bytes in all. */
typedef struct {
	uint32_t attributes;
	uint32_t creationLow, creationHigh, accessLow, accessHigh, writeLow, writeHigh;
	uint32_t sizeHigh, sizeLow;
	int32_t reserved0, reserved1;
	char fileName[260];
	char alternateFileName[14];
} FindData;

typedef struct {
	char *dir, *pattern;
	struct dirent **names;
	int count, next, caseSensitive;
} Search;

#define INVALID_HANDLE ((Search *)-1)

static int lower(int c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

/* Windows wildcards: '*' any run of characters, '?' one character; "*.*" is handled by the caller. */
static int matches(const char *p, const char *s, int cs) {
	for (; *p; p++, s++) {
		if (*p == '*') {
			for (;; s++) {
				if (matches(p + 1, s, cs)) return 1;
				if (!*s) return 0;
			}
		}
		if (!*s) return 0;
		if (*p != '?' && (cs ? *p != *s : lower((unsigned char)*p) != lower((unsigned char)*s))) return 0;
	}
	return !*s;
}

static int byName(const struct dirent **a, const struct dirent **b) { return strcasecmp((*a)->d_name, (*b)->d_name); }

static void fileTime(struct timespec t, uint32_t *low, uint32_t *high) {
	/* 100-nanosecond intervals since 1601-01-01 UTC. */
	uint64_t v = (uint64_t)t.tv_sec * 10000000ULL + (uint64_t)t.tv_nsec / 100 + 116444736000000000ULL;
	*low = (uint32_t)v;
	*high = (uint32_t)(v >> 32);
}

static void fill(Search *s, const char *name, FindData *d) {
	char *path = malloc(strlen(s->dir) + strlen(name) + 2);
	struct stat st;
	strcpy(path, s->dir);
	strcat(strcat(path, "/"), name);
	if (stat(path, &st) != 0 && lstat(path, &st) != 0) memset(&st, 0, sizeof st);
	memset(d, 0, sizeof *d);
	if (S_ISDIR(st.st_mode)) d->attributes |= 0x10;               /* Directory */
	else if (access(path, W_OK) != 0) d->attributes |= 0x1;      /* ReadOnly */
	if (name[0] == '.' && strcmp(name, ".") && strcmp(name, "..")) d->attributes |= 0x2; /* Hidden */
	if (!d->attributes) d->attributes = 0x80;                    /* Normal */
	/* Linux's stat has no birth time: the creation time is the earlier of change and write time. */
	struct timespec created = st.st_ctim.tv_sec < st.st_mtim.tv_sec ? st.st_ctim : st.st_mtim;
	fileTime(created, &d->creationLow, &d->creationHigh);
	fileTime(st.st_atim, &d->accessLow, &d->accessHigh);
	fileTime(st.st_mtim, &d->writeLow, &d->writeHigh);
	if (!S_ISDIR(st.st_mode)) {
		d->sizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
		d->sizeLow = (uint32_t)st.st_size;
	}
	strncpy(d->fileName, name, sizeof d->fileName - 1);
	free(path);
}

int FindNextFile(Search *s, FindData *data) {
	if (s == NULL || s == INVALID_HANDLE) return 0;
	while (s->next < s->count) {
		const char *name = s->names[s->next++]->d_name;
		if (!strcmp(s->pattern, "*.*") || matches(s->pattern, name, s->caseSensitive)) {
			fill(s, name, data);
			return 1;
		}
	}
	return 0;
}

int FindClose(Search *s) {
	if (s == NULL || s == INVALID_HANDLE) return 0;
	for (int i = 0; i < s->count; i++) free(s->names[i]);
	free(s->names);
	free(s->dir);
	free(s);
	return 1;
}

/* The folder is the pattern's directory part, the file part is the wildcard. Flag 1: case-sensitive.
 * Names come sorted without regard to case, as NTFS lists them; info level and scope change nothing. */
Search *FindFirstFileEx(const char *pattern, int infoLevel, FindData *data, int searchScope, void *unused, int flags) {
	Search *s = calloc(1, sizeof *s);
	const char *slash = strrchr(pattern, '/');
	size_t dirLength = slash == NULL ? 0 : slash == pattern ? 1 : (size_t)(slash - pattern);
	/* One buffer holds the folder ("." when the pattern has none), a NUL, then the wildcard. */
	s->dir = calloc(1, strlen(pattern) + 3);
	if (slash) memcpy(s->dir, pattern, dirLength);
	else strcpy(s->dir, ".");
	s->pattern = s->dir + strlen(s->dir) + 1;
	strcpy(s->pattern, slash ? slash + 1 : pattern);
	s->caseSensitive = flags & 1;
	s->count = scandir(s->dir, &s->names, NULL, byName);
	if (s->count < 0) s->count = 0;
	if (!FindNextFile(s, data)) {
		FindClose(s);
		return INVALID_HANDLE;
	}
	return s;
}

Search *FindFirstFile(const char *pattern, FindData *data) { return FindFirstFileEx(pattern, 0, data, 0, NULL, 0); }

void CopyMemory(void *dest, const void *src, uint32_t length) { memmove(dest, src, length); }
