/*
 * Stand-in for kernel32's private profile calls used by IniFile (GetPrivateProfileStringW and
 * WritePrivateProfileString), mapped from "kernel32" and "KERNEL32.DLL" by the exe's config.
 * Windows' rules: section and key are matched without regard to case, a missing value gives
 * the default, the value is cut to the buffer, and a write creates or replaces the key.
 * Backslashes in the file's path are read as slashes. Files are read as UTF-8.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *utf16_to_utf8(const uint16_t *text)
{
    size_t length = 0, at = 0;
    char *result;
    if (text == NULL)
        return NULL;
    while (text[length])
        length++;
    result = malloc(length * 3 + 1);
    for (size_t i = 0; i < length; i++) {
        uint16_t c = text[i];
        if (c < 0x80) {
            result[at++] = (char)c;
        } else if (c < 0x800) {
            result[at++] = (char)(0xC0 | (c >> 6));
            result[at++] = (char)(0x80 | (c & 0x3F));
        } else {
            result[at++] = (char)(0xE0 | (c >> 12));
            result[at++] = (char)(0x80 | ((c >> 6) & 0x3F));
            result[at++] = (char)(0x80 | (c & 0x3F));
        }
    }
    result[at] = 0;
    return result;
}

/* Copies UTF-8 text into a UTF-16 buffer of size units, cut to size - 1; returns the units copied. */
static int utf8_to_utf16(const char *text, uint16_t *buffer, int size)
{
    int at = 0;
    const unsigned char *c = (const unsigned char *)text;
    if (size <= 0)
        return 0;
    while (*c && at < size - 1) {
        if (*c < 0x80) {
            buffer[at++] = *c++;
        } else if ((*c & 0xE0) == 0xC0 && c[1]) {
            buffer[at++] = (uint16_t)(((c[0] & 0x1F) << 6) | (c[1] & 0x3F));
            c += 2;
        } else if ((*c & 0xF0) == 0xE0 && c[1] && c[2]) {
            buffer[at++] = (uint16_t)(((c[0] & 0x0F) << 12) | ((c[1] & 0x3F) << 6) | (c[2] & 0x3F));
            c += 3;
        } else {
            buffer[at++] = '?';
            c++;
        }
    }
    buffer[at] = 0;
    return at;
}

static char *file_path(const char *path)
{
    char *result = strdup(path);
    for (char *c = result; *c; c++)
        if (*c == '\\')
            *c = '/';
    return result;
}

static char *trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text))
        text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = 0;
    return text;
}

/* Reads the whole file; NULL when it can't be opened. */
static char *read_file(const char *path)
{
    FILE *file = fopen(path, "rb");
    long size;
    char *text;
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = malloc(size + 1);
    size = (long)fread(text, 1, size, file);
    text[size] = 0;
    fclose(file);
    return text;
}

/* Whether line is "[section]", ignoring case and spaces. */
static int is_section(char *line, const char *section, int *any)
{
    char copy[1024], *name, *close;
    strncpy(copy, line, sizeof copy - 1);
    copy[sizeof copy - 1] = 0;
    name = trim(copy);
    *any = 0;
    if (*name != '[' || (close = strchr(name, ']')) == NULL)
        return 0;
    *any = 1;
    *close = 0;
    return strcasecmp(trim(name + 1), section) == 0;
}

/* Whether line is "key=value" for key, ignoring case; sets value to the trimmed value. */
static int is_key(char *line, const char *key, char **value)
{
    char copy[1024], *equals;
    strncpy(copy, line, sizeof copy - 1);
    copy[sizeof copy - 1] = 0;
    if ((equals = strchr(copy, '=')) == NULL)
        return 0;
    *equals = 0;
    if (strcasecmp(trim(copy), key) != 0)
        return 0;
    *value = trim(line + (equals - copy) + 1);
    return 1;
}

int GetPrivateProfileStringW(const uint16_t *app_name, const uint16_t *key_name, const uint16_t *default_value,
                             uint16_t *returned, int size, const uint16_t *file_name)
{
    char *section = utf16_to_utf8(app_name), *key = utf16_to_utf8(key_name);
    char *fallback = utf16_to_utf8(default_value), *name = utf16_to_utf8(file_name);
    char *path = file_path(name ? name : ""), *text = read_file(path);
    const char *found = fallback ? fallback : "";
    int in_section = 0, any, copied;
    char *line, *value;

    for (line = text ? strtok(text, "\r\n") : NULL; line != NULL && section && key; line = strtok(NULL, "\r\n")) {
        if (is_section(line, section, &any) || any) {
            in_section = !!is_section(line, section, &any);
            continue;
        }
        if (in_section && is_key(line, key, &value)) {
            found = value;
            break;
        }
    }
    copied = utf8_to_utf16(found, returned, size);
    free(section); free(key); free(fallback); free(name); free(path); free(text);
    return copied;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file_name)
{
    char *path = file_path(file_name), *text = read_file(path), *line, *old_value;
    size_t capacity = (text ? strlen(text) : 0) + strlen(section) + strlen(key) + strlen(value) + 16;
    char *out = calloc(capacity, 1);
    int in_section = 0, seen_section = 0, written = 0, any;
    FILE *file;

    for (line = text ? strtok(text, "\r\n") : NULL; line != NULL; line = strtok(NULL, "\r\n")) {
        if (is_section(line, section, &any) || any) {
            if (in_section && !written) {
                sprintf(out + strlen(out), "%s=%s\n", key, value);
                written = 1;
            }
            in_section = !!is_section(line, section, &any);
            seen_section |= in_section;
        } else if (in_section && !written && is_key(line, key, &old_value)) {
            sprintf(out + strlen(out), "%s=%s\n", key, value);
            written = 1;
            continue;
        }
        sprintf(out + strlen(out), "%s\n", line);
    }
    if (!written)
        sprintf(out + strlen(out), seen_section ? "%s=%s\n" : "[%s]\n%s=%s\n",
                seen_section ? key : section, seen_section ? value : key, value);
    file = fopen(path, "wb");
    if (file != NULL) {
        fputs(out, file);
        fclose(file);
    }
    free(path); free(text); free(out);
    return file != NULL;
}
