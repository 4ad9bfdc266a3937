/*
 * Stand-in for the four INI functions of Windows' kernel32 that IniFileRW imports
 * (WritePrivateProfileString, GetPrivateProfileString, GetPrivateProfileSectionNames,
 * GetPrivateProfileSection), for Mono on Linux, where there is no kernel32.
 * Built by gcc into libkernel32.so beside the built assembly. Strings arrive as UTF-8.
 * Paths are Windows paths: backslash is a separator, and a name is matched without regard
 * to case when the exact one is absent.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef struct {
    char **lines;   /* each line without its ending */
    int count;
    const char *eol;
} ini_file;

/* Windows path to a Linux one: backslashes become slashes, names found without regard to case. */
static void resolve_path(const char *path, char *out, size_t size)
{
    char buf[4096], *part, *save = NULL;
    struct stat st;
    size_t i;

    snprintf(buf, sizeof buf, "%s", path);
    for (i = 0; buf[i]; i++)
        if (buf[i] == '\\') buf[i] = '/';
    snprintf(out, size, "%s", buf[0] == '/' ? "" : ".");
    for (part = strtok_r(buf, "/", &save); part; part = strtok_r(NULL, "/", &save)) {
        size_t len = strlen(out);
        snprintf(out + len, size - len, "/%s", part);
        if (stat(out, &st) == 0) continue;
        out[len] = '\0';
        DIR *dir = opendir(len ? out : "/");
        struct dirent *entry;
        const char *name = part;
        while (dir && (entry = readdir(dir)) != NULL)
            if (strcasecmp(entry->d_name, part) == 0) { name = entry->d_name; break; }
        snprintf(out + len, size - len, "/%s", name);
        if (dir) closedir(dir);
    }
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the file into lines; 0 when it can't be read. */
static int ini_read(const char *path, ini_file *ini)
{
    char real[4096], *data, *line, *next;
    long size;
    FILE *f;

    ini->lines = NULL;
    ini->count = 0;
    ini->eol = "\r\n";
    resolve_path(path, real, sizeof real);
    if ((f = fopen(real, "rb")) == NULL) return 0;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(size + 1);
    size = (long)fread(data, 1, size, f);
    data[size] = '\0';
    fclose(f);
    if (size > 0 && !strstr(data, "\r\n") && strchr(data, '\n')) ini->eol = "\n";
    ini->lines = malloc(sizeof(char *) * (size + 1));
    for (line = data; *line; line = next) {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        size_t len = next - line;
        while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r')) len--;
        ini->lines[ini->count++] = strndup(line, len);
    }
    free(data);
    return 1;
}

static void ini_free(ini_file *ini)
{
    int i;
    for (i = 0; i < ini->count; i++) free(ini->lines[i]);
    free(ini->lines);
}

/* The section name of a "[name]" line, written to name; 0 when the line is no section header. */
static int section_of(const char *line, char *name, size_t size)
{
    char buf[1024], *s, *end;
    snprintf(buf, sizeof buf, "%s", line);
    s = trim(buf);
    if (*s != '[' || (end = strchr(s, ']')) == NULL) return 0;
    *end = '\0';
    snprintf(name, size, "%s", trim(s + 1));
    return 1;
}

/* The key of a "key=value" line, written to key, and the value's start; NULL when it has none. */
static char *key_of(const char *line, char *key, size_t size)
{
    char buf[1024];
    const char *eq = strchr(line, '=');
    if (eq == NULL || line[0] == ';') return NULL;
    snprintf(buf, sizeof buf, "%.*s", (int)(eq - line), line);
    snprintf(key, size, "%s", trim(buf));
    return (char *)eq + 1;
}

/* The line range [first, end) of a section's body; first is -1 when the section is absent. */
static void find_section(ini_file *ini, const char *section, int *header, int *end)
{
    char name[1024];
    int i;
    *header = -1;
    *end = ini->count;
    for (i = 0; i < ini->count; i++) {
        if (!section_of(ini->lines[i], name, sizeof name)) continue;
        if (*header >= 0) { *end = i; return; }
        if (strcasecmp(name, section) == 0) *header = i;
    }
}

static int find_key(ini_file *ini, int header, int end, const char *key)
{
    char name[1024];
    int i;
    for (i = header + 1; i < end; i++)
        if (key_of(ini->lines[i], name, sizeof name) && strcasecmp(name, key) == 0) return i;
    return -1;
}

static int copy_out(char *buf, int size, const char *text)
{
    int n = (int)strlen(text);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(buf, text, n);
    buf[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    ini_file ini;
    int header, end, line;
    int n;
    char value[4096];

    snprintf(value, sizeof value, "%s", def ? def : "");
    if (section && key && ini_read(path, &ini)) {
        find_section(&ini, section, &header, &end);
        if (header >= 0 && (line = find_key(&ini, header, end, key)) >= 0) {
            char name[1024], copy[4096];
            snprintf(copy, sizeof copy, "%s", key_of(ini.lines[line], name, sizeof name));
            snprintf(value, sizeof value, "%s", trim(copy));
        }
        ini_free(&ini);
    }
    n = copy_out(ret, size, trim(value));
    return n;
}

static void remove_lines(ini_file *ini, int from, int to)
{
    int i;
    for (i = from; i < to; i++) free(ini->lines[i]);
    memmove(ini->lines + from, ini->lines + to, sizeof(char *) * (ini->count - to));
    ini->count -= to - from;
}

static void insert_line(ini_file *ini, int at, char *line)
{
    ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
    memmove(ini->lines + at + 1, ini->lines + at, sizeof(char *) * (ini->count - at));
    ini->lines[at] = line;
    ini->count++;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    ini_file ini;
    int header, end, line, i;
    char real[4096], *text;
    FILE *f;

    if (section == NULL) return 0;
    ini_read(path, &ini);
    find_section(&ini, section, &header, &end);
    if (key == NULL) {
        if (header >= 0) remove_lines(&ini, header, end);
    } else if (val == NULL) {
        if (header >= 0 && (line = find_key(&ini, header, end, key)) >= 0) remove_lines(&ini, line, line + 1);
    } else {
        text = malloc(strlen(key) + strlen(val) + 2);
        sprintf(text, "%s=%s", key, val);
        if (header < 0) {
            char *head = malloc(strlen(section) + 3);
            sprintf(head, "[%s]", section);
            insert_line(&ini, ini.count, head);
            insert_line(&ini, ini.count, text);
        } else if ((line = find_key(&ini, header, end, key)) >= 0) {
            free(ini.lines[line]);
            ini.lines[line] = text;
        } else {
            /* after the section's last non-empty line */
            line = end;
            while (line > header + 1 && trim(ini.lines[line - 1])[0] == '\0') line--;
            insert_line(&ini, line, text);
        }
    }
    resolve_path(path, real, sizeof real);
    if ((f = fopen(real, "wb")) == NULL) {
        ini_free(&ini);
        return 0;
    }
    for (i = 0; i < ini.count; i++) fprintf(f, "%s%s", ini.lines[i], ini.eol);
    fclose(f);
    ini_free(&ini);
    return 1;
}

/* Appends text and its '\0' to buf while room is left for the closing '\0'. */
static int append_entry(char *buf, unsigned int size, unsigned int used, const char *text)
{
    unsigned int n = (unsigned int)strlen(text) + 1;
    if (used + n + 1 > size) return 0;
    memcpy(buf + used, text, n);
    return (int)n;
}

unsigned int GetPrivateProfileSectionNames(char *buf, unsigned int size, const char *path)
{
    ini_file ini;
    unsigned int used = 0;
    char name[1024];
    int i;

    if (size == 0) return 0;
    if (ini_read(path, &ini)) {
        for (i = 0; i < ini.count; i++)
            if (section_of(ini.lines[i], name, sizeof name)) used += append_entry(buf, size, used, name);
        ini_free(&ini);
    }
    buf[used] = '\0';
    return used;
}

unsigned int GetPrivateProfileSection(const char *section, char *buf, unsigned int size, const char *path)
{
    ini_file ini;
    unsigned int used = 0;
    int header, end, i;

    if (size == 0) return 0;
    if (section && ini_read(path, &ini)) {
        find_section(&ini, section, &header, &end);
        for (i = header + 1; header >= 0 && i < end; i++) {
            char *line = trim(ini.lines[i]);
            if (*line && *line != ';') used += append_entry(buf, size, used, line);
        }
        ini_free(&ini);
    }
    buf[used] = '\0';
    return used;
}
