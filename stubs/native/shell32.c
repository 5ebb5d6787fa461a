/*
 * Stands in for Shell32.dll's SHFileOperation, written for SYRIREL.
 *
 * Mono on Linux has no Shell32.dll. SYRIREL (src/FileNodeTool.cs, MoveFilesToTrash)
 * calls SHFileOperation with FO_DELETE and FOF_ALLOWUNDO to send files to the recycle
 * bin. This library does the same on Linux: it moves each path to the user's trash in
 * the freedesktop.org layout, so that desktop file managers can list and restore it:
 *
 *     $XDG_DATA_HOME/Trash (or ~/.local/share/Trash)
 *         files/NAME              the file or folder itself
 *         info/NAME.trashinfo     [Trash Info] / Path=... / DeletionDate=...
 *
 * NAME is the file's own name, or NAME.2.ext, NAME.3.ext, ... when that is taken.
 * The move is rename(2); across file systems it is a copy of the whole tree followed by
 * the removal of the source.
 *
 * What arrives (measured under Mono 6.8 on Linux x86-64): the struct as src/ShellFile.cs
 * declares it, sequential layout, its string fields marked UnmanagedType.LPWStr, so they
 * arrive as UTF-16 whatever the CharSet of the DllImport; pFrom keeps its embedded NULs
 * ("a\0b\0\0"), so it is a list of paths each ended by a NUL and the list ended by an
 * empty one. Strings are converted to UTF-8 here.
 *
 * Returns 0 when every path went to the trash, else the code of the first failure
 * (2 = not found, 5 = access denied, 0x7C = invalid list, 0x402 = other); paths after
 * a failed one are still tried. fAnyOperationsAborted is set to FALSE (nobody can cancel).
 * Only FO_DELETE is done; other operations return 0x402 and change nothing. FO_DELETE
 * always goes to the trash, with or without FOF_ALLOWUNDO (never a permanent delete).
 */

#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t WCHAR16;

/* The layout of ShellFile.SHFILEOPSTRUCT (LayoutKind.Sequential by default). */
typedef struct {
	void *hwnd;
	uint32_t wFunc;                   /* FOFunc : uint */
	const WCHAR16 *pFrom;             /* LPWStr, double-NUL-terminated list */
	const WCHAR16 *pTo;               /* LPWStr */
	uint16_t fFlags;                  /* FOFlags : ushort */
	int32_t fAnyOperationsAborted;    /* bool -> 4-byte BOOL */
	void *hNameMappings;
	const WCHAR16 *lpszProgressTitle; /* LPWStr */
} SHFILEOPSTRUCTW;

enum { FO_MOVE = 1, FO_COPY = 2, FO_DELETE = 3, FO_RENAME = 4 };

enum {
	ERR_FILE_NOT_FOUND = 2,
	ERR_ACCESS_DENIED = 5,
	DE_INVALIDFILES = 0x7C,
	DE_UNKNOWN = 0x402,
};

static int error_code(int err)
{
	switch (err) {
	case ENOENT: case ENOTDIR: return ERR_FILE_NOT_FOUND;
	case EACCES: case EPERM: case EROFS: return ERR_ACCESS_DENIED;
	default: return DE_UNKNOWN;
	}
}

static void complain(const char *path, const char *what, int err)
{
	fprintf(stderr, "SHFileOperation (SYRIREL stand-in): %s '%s': %s\n", what, path, strerror(err));
}

/* ------------------------------------------------------------------ strings */

/* UTF-16 (n units) to a new NUL-terminated UTF-8 string; NULL on a lone surrogate. */
static char *utf16_to_utf8(const WCHAR16 *s, size_t n)
{
	char *out = malloc(n * 3 + 1), *o = out;
	if (!out)
		return NULL;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
			c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
			i++;
		} else if (c >= 0xD800 && c <= 0xDFFF) {
			free(out);
			return NULL;
		}
		if (c < 0x80) {
			*o++ = (char)c;
		} else if (c < 0x800) {
			*o++ = (char)(0xC0 | (c >> 6));
			*o++ = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			*o++ = (char)(0xE0 | (c >> 12));
			*o++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*o++ = (char)(0x80 | (c & 0x3F));
		} else {
			*o++ = (char)(0xF0 | (c >> 18));
			*o++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*o++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*o++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*o = '\0';
	return out;
}

static char *join(const char *a, const char *b)
{
	size_t la = strlen(a), lb = strlen(b);
	char *r = malloc(la + lb + 2);
	if (!r)
		return NULL;
	memcpy(r, a, la);
	r[la] = '/';
	memcpy(r + la + 1, b, lb + 1);
	return r;
}

/* An absolute path without repeated or trailing slashes; NULL if it can't be made. */
static char *absolute_path(const char *path)
{
	char *full;
	if (path[0] == '/') {
		full = strdup(path);
	} else {
		char cwd[PATH_MAX];
		if (!getcwd(cwd, sizeof cwd))
			return NULL;
		full = join(cwd, path);
	}
	if (!full)
		return NULL;
	char *w = full;
	for (const char *r = full; *r; r++)
		if (!(*r == '/' && w > full && w[-1] == '/'))
			*w++ = *r;
	*w = '\0';
	while (w - full > 1 && w[-1] == '/')
		*--w = '\0';
	return full;
}

/* Path= of a .trashinfo: URL-escaped, '/' kept (freedesktop.org trash spec). */
static char *escape_path(const char *path)
{
	static const char hex[] = "0123456789ABCDEF";
	char *out = malloc(strlen(path) * 3 + 1), *o = out;
	if (!out)
		return NULL;
	for (const unsigned char *p = (const unsigned char *)path; *p; p++) {
		if ((*p >= 'A' && *p <= 'Z') || (*p >= 'a' && *p <= 'z') || (*p >= '0' && *p <= '9')
			|| *p == '/' || *p == '-' || *p == '_' || *p == '.' || *p == '~') {
			*o++ = (char)*p;
		} else {
			*o++ = '%';
			*o++ = hex[*p >> 4];
			*o++ = hex[*p & 15];
		}
	}
	*o = '\0';
	return out;
}

/* ------------------------------------------------------------------ the trash */

static int mkdir_p(const char *path)
{
	char *p = strdup(path);
	if (!p)
		return -1;
	for (char *s = p + 1; ; s++) {
		if (*s == '/' || *s == '\0') {
			char c = *s;
			*s = '\0';
			if (mkdir(p, 0700) != 0 && errno != EEXIST) {
				free(p);
				return -1;
			}
			*s = c;
			if (c == '\0')
				break;
		}
	}
	free(p);
	struct stat st;
	if (stat(path, &st) != 0)
		return -1;
	if (!S_ISDIR(st.st_mode)) {
		errno = ENOTDIR;
		return -1;
	}
	return 0;
}

/* $XDG_DATA_HOME/Trash, or $HOME/.local/share/Trash, with files/ and info/ made. */
static char *trash_dir(void)
{
	char *dir = NULL;
	const char *xdg = getenv("XDG_DATA_HOME");
	if (xdg && xdg[0] == '/') {
		dir = join(xdg, "Trash");
	} else {
		const char *home = getenv("HOME");
		if (!home || home[0] != '/') {
			struct passwd *pw = getpwuid(getuid());
			home = pw ? pw->pw_dir : NULL;
		}
		if (!home) {
			errno = ENOENT;
			return NULL;
		}
		dir = join(home, ".local/share/Trash");
	}
	if (!dir)
		return NULL;
	char *files = join(dir, "files"), *info = join(dir, "info");
	int ok = files && info && mkdir_p(files) == 0 && mkdir_p(info) == 0;
	int err = errno;
	free(files);
	free(info);
	if (!ok) {
		free(dir);
		errno = err;
		return NULL;
	}
	return dir;
}

/* Candidate NAME number n (1 = the name itself; else stem.n.ext). Long names are cut
 * so that NAME.trashinfo stays within NAME_MAX (at a UTF-8 character boundary). */
static char *candidate_name(const char *base, int n)
{
	const size_t max = 200;
	size_t len = strlen(base);
	const char *dot = strrchr(base, '.');
	size_t stem = (dot && dot != base) ? (size_t)(dot - base) : len;
	size_t ext = len - stem;
	if (ext > 40) {          /* a "dot" far back is no extension */
		stem = len;
		ext = 0;
	}
	if (stem + ext > max) {
		stem = max > ext ? max - ext : 0;
		while (stem > 0 && ((unsigned char)base[stem] & 0xC0) == 0x80)
			stem--;
	}
	char num[16] = "";
	if (n > 1)
		snprintf(num, sizeof num, ".%d", n);
	char *r = malloc(stem + strlen(num) + ext + 1);
	if (!r)
		return NULL;
	memcpy(r, base, stem);
	strcpy(r + stem, num);
	strcat(r, base + len - ext);
	if (r[0] == '\0') {      /* nothing left of the name */
		free(r);
		return strdup(n > 1 ? num + 1 : "unnamed");
	}
	return r;
}

static int remove_tree(const char *path)
{
	struct stat st;
	if (lstat(path, &st) != 0)
		return -1;
	if (!S_ISDIR(st.st_mode))
		return unlink(path);
	DIR *d = opendir(path);
	if (!d)
		return -1;
	int rc = 0, err = 0;
	struct dirent *e;
	while ((e = readdir(d)) != NULL) {
		if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
			continue;
		char *child = join(path, e->d_name);
		if (!child || remove_tree(child) != 0) {
			if (!rc) err = child ? errno : ENOMEM;
			rc = -1;
		}
		free(child);
	}
	closedir(d);
	if (rc) {
		errno = err;
		return -1;
	}
	return rmdir(path);
}

static int copy_file(const char *src, const char *dst, const struct stat *st)
{
	int in = open(src, O_RDONLY | O_CLOEXEC);
	if (in < 0)
		return -1;
	int out = open(dst, O_WRONLY | O_CREAT | O_EXCL | O_CLOEXEC, 0600);
	if (out < 0) {
		int err = errno;
		close(in);
		errno = err;
		return -1;
	}
	char buf[65536];
	ssize_t n;
	int rc = 0;
	while ((n = read(in, buf, sizeof buf)) != 0) {
		if (n < 0) {
			if (errno == EINTR) continue;
			rc = -1;
			break;
		}
		for (ssize_t done = 0; done < n; ) {
			ssize_t w = write(out, buf + done, (size_t)(n - done));
			if (w < 0) {
				if (errno == EINTR) continue;
				rc = -1;
				break;
			}
			done += w;
		}
		if (rc) break;
	}
	int err = errno;
	if (rc == 0) {
		struct timespec times[2] = { st->st_atim, st->st_mtim };
		fchmod(out, st->st_mode & 07777);
		futimens(out, times);
	}
	if (close(out) != 0 && rc == 0) {
		rc = -1;
		err = errno;
	}
	close(in);
	errno = err;
	return rc;
}

/* Copies src (file, folder tree, symbolic link, fifo) to dst, which must not exist. */
static int copy_tree(const char *src, const char *dst)
{
	struct stat st;
	if (lstat(src, &st) != 0)
		return -1;
	if (S_ISREG(st.st_mode))
		return copy_file(src, dst, &st);
	if (S_ISLNK(st.st_mode)) {
		char *target = malloc((size_t)st.st_size + 2);
		if (!target)
			return -1;
		ssize_t n = readlink(src, target, (size_t)st.st_size + 1);
		int rc = -1;
		if (n >= 0) {
			target[n] = '\0';
			rc = symlink(target, dst);
		}
		free(target);
		return rc;
	}
	if (S_ISFIFO(st.st_mode))
		return mkfifo(dst, st.st_mode & 07777);
	if (!S_ISDIR(st.st_mode)) {
		errno = ENOTSUP;    /* devices and sockets are not copied */
		return -1;
	}
	if (mkdir(dst, 0700) != 0)
		return -1;
	DIR *d = opendir(src);
	if (!d)
		return -1;
	int rc = 0;
	struct dirent *e;
	while (rc == 0 && (e = readdir(d)) != NULL) {
		if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
			continue;
		char *s = join(src, e->d_name), *t = join(dst, e->d_name);
		if (!s || !t) {
			errno = ENOMEM;
			rc = -1;
		} else {
			rc = copy_tree(s, t);
		}
		free(s);
		free(t);
	}
	int err = errno;
	closedir(d);
	if (rc == 0) {
		struct timespec times[2] = { st.st_atim, st.st_mtim };
		chmod(dst, st.st_mode & 07777);
		utimensat(AT_FDCWD, dst, times, 0);
	}
	errno = err;
	return rc;
}

/* Moves one path to the trash. Returns 0 or a SHFileOperation error code. */
static int trash_one(const char *trash, const char *given)
{
	char *path = absolute_path(given);
	if (!path) {
		complain(given, "can't make a full path of", errno);
		return error_code(errno);
	}
	int result = 0, err = 0;
	char *files = NULL, *info = NULL, *escaped = NULL, *name = NULL, *info_path = NULL, *file_path = NULL;
	struct stat st;

	size_t plen = strlen(path), tlen = strlen(trash);
	if (strcmp(path, "/") == 0
		|| (tlen >= plen && strncmp(trash, path, plen) == 0 && (trash[plen] == '/' || trash[plen] == '\0'))) {
		complain(path, "won't move to the trash (it holds the trash)", EINVAL);
		result = DE_INVALIDFILES;
		goto done;
	}
	if (lstat(path, &st) != 0) {
		err = errno;
		complain(path, "can't find", err);
		result = error_code(err);
		goto done;
	}

	files = join(trash, "files");
	info = join(trash, "info");
	escaped = escape_path(path);
	if (!files || !info || !escaped) {
		result = DE_UNKNOWN;
		goto done;
	}
	const char *base = strrchr(path, '/') + 1;

	/* Claim a NAME: info/NAME.trashinfo made with O_EXCL, and files/NAME free. */
	int fd = -1;
	for (int n = 1; n < 100000 && fd < 0; n++) {
		free(name);
		free(info_path);
		free(file_path);
		info_path = file_path = NULL;
		name = candidate_name(base, n);
		if (!name) { result = DE_UNKNOWN; goto done; }
		size_t len = strlen(info) + strlen(name) + 12;
		info_path = malloc(len);
		file_path = join(files, name);
		if (!info_path || !file_path) { result = DE_UNKNOWN; goto done; }
		snprintf(info_path, len, "%s/%s.trashinfo", info, name);
		fd = open(info_path, O_WRONLY | O_CREAT | O_EXCL | O_CLOEXEC, 0600);
		if (fd < 0) {
			if (errno == EEXIST)
				continue;
			err = errno;
			complain(info_path, "can't write", err);
			result = error_code(err);
			goto done;
		}
		struct stat taken;
		if (lstat(file_path, &taken) == 0) {
			close(fd);
			unlink(info_path);
			fd = -1;
		}
	}
	if (fd < 0) {
		complain(path, "found no free name in the trash for", EEXIST);
		result = DE_UNKNOWN;
		goto done;
	}

	char date[32];
	time_t now = time(NULL);
	struct tm tm;
	localtime_r(&now, &tm);
	strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%S", &tm);
	FILE *f = fdopen(fd, "w");
	if (!f) {
		err = errno;
		close(fd);
		unlink(info_path);
		complain(info_path, "can't write", err);
		result = error_code(err);
		goto done;
	}
	int wrote = fprintf(f, "[Trash Info]\nPath=%s\nDeletionDate=%s\n", escaped, date) > 0;
	if (fclose(f) != 0 || !wrote) {
		err = errno;
		unlink(info_path);
		complain(info_path, "can't write", err);
		result = error_code(err);
		goto done;
	}

	if (rename(path, file_path) == 0)
		goto done;
	err = errno;
	if (err != EXDEV) {
		unlink(info_path);
		complain(path, "can't move to the trash", err);
		result = error_code(err);
		goto done;
	}

	/* Another file system: copy the whole thing, then remove the source. */
	if (copy_tree(path, file_path) != 0) {
		err = errno;
		remove_tree(file_path);
		unlink(info_path);
		complain(path, "can't copy to the trash", err);
		result = error_code(err);
		goto done;
	}
	if (remove_tree(path) != 0) {
		/* The copy in the trash is complete and stays; part of the source remains. */
		err = errno;
		complain(path, "copied to the trash, but can't remove all of", err);
		result = error_code(err);
	}

done:
	free(path);
	free(files);
	free(info);
	free(escaped);
	free(name);
	free(info_path);
	free(file_path);
	return result;
}

EXPORT int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
	if (!op)
		return DE_INVALIDFILES;
	op->fAnyOperationsAborted = 0;
	if (op->wFunc != FO_DELETE) {
		fprintf(stderr, "SHFileOperation (SYRIREL stand-in): operation %u is not supported, only FO_DELETE\n",
			(unsigned)op->wFunc);
		return DE_UNKNOWN;
	}
	if (!op->pFrom || op->pFrom[0] == 0)
		return DE_INVALIDFILES;

	char *trash = trash_dir();
	if (!trash) {
		int err = errno;
		complain("Trash", "can't make the folder", err);
		return error_code(err);
	}

	int result = 0;
	for (const WCHAR16 *p = op->pFrom; *p; ) {
		size_t n = 0;
		while (p[n])
			n++;
		char *path = utf16_to_utf8(p, n);
		int r;
		if (!path) {
			fprintf(stderr, "SHFileOperation (SYRIREL stand-in): a path is not valid UTF-16\n");
			r = DE_INVALIDFILES;
		} else {
			r = trash_one(trash, path);
		}
		if (r && !result)
			result = r;
		free(path);
		p += n + 1;
	}
	free(trash);
	return result;
}

/* The same entry under the plain name: Mono tries "SHFileOperationW" first for a
 * CharSet.Unicode import, then "SHFileOperation". */
EXPORT int SHFileOperation(SHFILEOPSTRUCTW *op)
{
	return SHFileOperationW(op);
}
