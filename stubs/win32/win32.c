/*
 * Stand-in for the Windows system calls that the code makes through DllImport (kernel32, user32,
 * advapi32), reached through dllmap lines in the assemblies' .config files.
 *  - LoadLibrary/FreeLibrary/FormatMessage: the message table. The table is a plain text file under
 *    the name that the code loads (3parvcdbaEx_msg.dll); each message is a block
 *        MessageId=0x........
 *        SymbolicName=... (and other Name=value header lines, skipped)
 *        text lines, with inserts %1 .. %99 (also %1!s!), %n, %%, %t, %.
 *        .
 *    LoadLibrary looks for it as Windows looks for a DLL: next to the program (the .exe named on
 *    the command line), in the current folder, then along PATH.
 *  - FindWindow: the tray GUI is not on these machines, so no window is found; SendMessage: 0.
 *  - SetServiceStatus: mono-service keeps the service state itself; the call succeeds.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_MOD_NOT_FOUND 126
#define ERROR_MR_MID_NOT_FOUND 317
#define FORMAT_MESSAGE_ALLOCATE_BUFFER 0x00000100
#define FORMAT_MESSAGE_IGNORE_INSERTS 0x00000200
#define FORMAT_MESSAGE_ARGUMENT_ARRAY 0x00002000

typedef struct message { unsigned int id; char *text; } message;
typedef struct table { int count; message *messages; } table;

static char *read_file(const char *path)
{
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *data = malloc(size + 1);
	if (fread(data, 1, size, f) != (size_t)size) size = 0;
	data[size] = 0;
	fclose(f);
	return data;
}

static char *find_in(const char *dir, size_t len, const char *name)
{
	char *path = malloc(len + strlen(name) + 2);
	if (len) sprintf(path, "%.*s/%s", (int)len, dir, name);
	else strcpy(path, name);
	char *data = read_file(path);
	free(path);
	return data;
}

/* The folders of the .exe files named on this process's command line: the program's own first. */
static char *find_next_to_program(const char *name)
{
	char *data = NULL;
	char args[8192];
	FILE *f = fopen("/proc/self/cmdline", "rb");
	if (!f) return NULL;
	size_t n = fread(args, 1, sizeof(args) - 1, f);
	fclose(f);
	args[n] = 0;
	for (size_t i = 0; i < n && !data; i += strlen(args + i) + 1) {
		const char *arg = args + i;
		size_t len = strlen(arg);
		if (len < 4 || strcasecmp(arg + len - 4, ".exe") != 0) continue;
		const char *slash = strrchr(arg, '/');
		if (slash) data = find_in(arg, slash - arg, name);
	}
	return data;
}

static char *find_table(const char *name)
{
	if (strchr(name, '/') || strchr(name, '\\')) return read_file(name);
	char *data = find_next_to_program(name);
	if (!data) data = find_in("", 0, name);
	const char *path = getenv("PATH");
	while (!data && path && *path) {
		const char *end = strchr(path, ':');
		size_t len = end ? (size_t)(end - path) : strlen(path);
		if (len) data = find_in(path, len, name);
		path = end ? end + 1 : NULL;
	}
	return data;
}

static table *parse_table(char *data)
{
	table *t = calloc(1, sizeof(table));
	int capacity = 0;
	char *line = data;
	message *current = NULL;
	size_t used = 0;
	while (line && *line) {
		char *next = strchr(line, '\n');
		if (next) *next++ = 0;
		size_t len = strlen(line);
		if (len && line[len - 1] == '\r') line[--len] = 0;
		if (!current) {
			if (strncmp(line, "MessageId=", 10) == 0) {
				if (t->count == capacity) {
					capacity = capacity ? capacity * 2 : 256;
					t->messages = realloc(t->messages, capacity * sizeof(message));
				}
				current = &t->messages[t->count++];
				current->id = (unsigned int)strtoul(line + 10, NULL, 0);
				current->text = calloc(1, 1);
				used = 0;
			}
		} else if (strcmp(line, ".") == 0) {
			current = NULL;
		} else if (used == 0 && current->text[0] == 0 && strchr(line, '=') && strchr(line, ' ') == NULL) {
			/* a header line such as SymbolicName=... or Language=... */
		} else {
			current->text = realloc(current->text, used + len + 2);
			if (used) current->text[used++] = '\n';
			memcpy(current->text + used, line, len + 1);
			used += len;
		}
		line = next;
	}
	return t;
}

void *LoadLibrary(const char *name)
{
	char *data = name ? find_table(name) : NULL;
	if (!data) {
		errno = ERROR_MOD_NOT_FOUND;
		return NULL;
	}
	table *t = parse_table(data);
	free(data);
	return t;
}
void *LoadLibraryA(const char *name) { return LoadLibrary(name); }

int FreeLibrary(void *module)
{
	table *t = module;
	if (!t) return 0;
	for (int i = 0; i < t->count; i++) free(t->messages[i].text);
	free(t->messages);
	free(t);
	return 1;
}

static void append(char **out, size_t *used, size_t *capacity, const char *text, size_t len)
{
	if (*used + len + 1 > *capacity) {
		*capacity = (*used + len + 1) * 2;
		*out = realloc(*out, *capacity);
	}
	memcpy(*out + *used, text, len);
	*used += len;
	(*out)[*used] = 0;
}

unsigned int FormatMessage(unsigned int flags, void *source, unsigned int id, unsigned int language,
	char **buffer, unsigned int size, char **arguments)
{
	table *t = source;
	const char *text = NULL;
	for (int i = 0; t && i < t->count && !text; i++)
		if (t->messages[i].id == id) text = t->messages[i].text;
	if (!text || !(flags & FORMAT_MESSAGE_ALLOCATE_BUFFER)) {
		errno = ERROR_MR_MID_NOT_FOUND;
		return 0;
	}
	size_t used = 0, capacity = strlen(text) + 64;
	char *out = malloc(capacity);
	out[0] = 0;
	for (const char *p = text; *p; p++) {
		if (*p != '%' || (flags & FORMAT_MESSAGE_IGNORE_INSERTS)) {
			append(&out, &used, &capacity, p, 1);
			continue;
		}
		char c = p[1];
		if (c >= '1' && c <= '9') {
			int n = c - '0';
			p++;
			if (p[1] >= '0' && p[1] <= '9') n = n * 10 + (*++p - '0');
			if (p[1] == '!') {
				const char *end = strchr(p + 2, '!');
				if (end) p = end;
			}
			const char *arg = (flags & FORMAT_MESSAGE_ARGUMENT_ARRAY) && arguments ? arguments[n - 1] : NULL;
			if (arg) append(&out, &used, &capacity, arg, strlen(arg));
		} else if (c == 'n') {
			append(&out, &used, &capacity, "\n", 1); p++;
		} else if (c == 't') {
			append(&out, &used, &capacity, "\t", 1); p++;
		} else if (c == '0') {
			break;
		} else if (c) {
			append(&out, &used, &capacity, p + 1, 1); p++;
		}
	}
	/* The message compiler ends every text with a line end, so a found message is never empty. */
	if (!used) append(&out, &used, &capacity, "\n", 1);
	*buffer = out;
	return (unsigned int)used;
}
unsigned int FormatMessageA(unsigned int flags, void *source, unsigned int id, unsigned int language,
	char **buffer, unsigned int size, char **arguments)
{
	return FormatMessage(flags, source, id, language, buffer, size, arguments);
}

int FindWindow(const char *class_name, const char *window_name) { return 0; }
int FindWindowA(const char *class_name, const char *window_name) { return 0; }
int SendMessage(int window, unsigned int message, int wparam, int lparam) { return 0; }
int SendMessageA(int window, unsigned int message, int wparam, int lparam) { return 0; }
int SetServiceStatus(void *service, void *status) { return 1; }
