/* Stand-in for the two kernel32.dll calls of pelsara.CSharpUtil.INIFileHelper, built as libkernel32.so
 * beside the assemblies: read a key of a section of an INI file, and write one, keeping the rest of the file. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The line without its leading and trailing white space, in place. */
static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* 1 when the trimmed line is "[section]", any case. */
static int is_section(const char *line, const char *section)
{
    size_t n = strlen(section);
    return line[0] == '[' && strncasecmp(line + 1, section, n) == 0 && line[n + 1] == ']' && line[n + 2] == '\0';
}

/* The value when the trimmed line is "key=value", any case for the key, else NULL. */
static char *key_value(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    char name[1024];
    size_t n;
    if (!eq || line[0] == ';' || line[0] == '#') return NULL;
    n = (size_t)(eq - line) < sizeof name ? (size_t)(eq - line) : sizeof name - 1;
    memcpy(name, line, n);
    name[n] = '\0';
    return strcasecmp(trim(name), key) == 0 ? trim(eq + 1) : NULL;
}

long GetPrivateProfileString(const char *section, const char *key, const char *def,
                             char *retVal, int size, const char *filePath)
{
    char buf[4096], *line, *value;
    const char *found = def ? def : "";
    int in_section = 0;
    FILE *f = fopen(filePath, "r");
    if (size <= 0) return 0;
    while (f && fgets(buf, sizeof buf, f))
    {
        line = trim(buf);
        if (line[0] == '[') in_section = is_section(line, section);
        else if (in_section && (value = key_value(line, key)))
        {
            found = value;
            break;
        }
    }
    strncpy(retVal, found, (size_t)size - 1);
    retVal[size - 1] = '\0';
    if (f) fclose(f);
    return (long)strlen(retVal);
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
    char buf[4096], copy[4096], *line;
    char *out = NULL;
    size_t len = 0;
    int in_section = 0, done = 0, blanks = 0;
    FILE *mem = open_memstream(&out, &len);
    FILE *f = fopen(filePath, "r");
    if (!mem) return 0;
    while (f && fgets(buf, sizeof buf, f))
    {
        strcpy(copy, buf);
        line = trim(copy);
        /* Blank lines at the end of the section stay after a key added to it. */
        if (in_section && !done && line[0] == '\0')
        {
            blanks++;
            continue;
        }
        if (line[0] == '[')
        {
            if (in_section && !done)
            {
                fprintf(mem, "%s=%s\n", key, val);
                done = 1;
            }
            in_section = is_section(line, section);
        }
        else if (in_section && !done && key_value(line, key))
        {
            strcpy(buf, "");
            fprintf(mem, "%s=%s\n", key, val);
            done = 1;
        }
        for (; blanks > 0; blanks--) fputc('\n', mem);
        fputs(buf, mem);
        if (buf[0] && buf[strlen(buf) - 1] != '\n') fputc('\n', mem);
    }
    if (f) fclose(f);
    if (!done)
    {
        if (!in_section) fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, val);
    }
    for (; blanks > 0; blanks--) fputc('\n', mem);
    fclose(mem);
    f = fopen(filePath, "w");
    if (f)
    {
        fwrite(out, 1, len, f);
        fclose(f);
    }
    free(out);
    return f != NULL;
}
