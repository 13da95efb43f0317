/*
 * Stand-in for Windows' Kernel32 INI calls, for running standardTypes' INI class on Mono.
 * Built into libKernel32.so beside standardTypes.dll, which standardTypes.dll.config maps
 * Kernel32.dll to. Only the three calls that INI makes are here.
 *
 * An INI file is [section] lines followed by key=value lines. Section and key names match
 * without regard to case, and a backslash in the file name is a path separator.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* Where a key stands in the file, or where it would be added. */
typedef struct
{
	const char *value;      /* the key's value, or NULL when the key is missing */
	size_t valueLength;
	const char *line;       /* the key's line, up to its line end */
	const char *lineEnd;
	const char *sectionEnd; /* after the section's last line that is not blank, or NULL */
} place;

static void local_path(const char *filename, char *path, size_t size)
{
	size_t i;

	for (i = 0; filename[i] != '\0' && i < size - 1; ++i)
	{
		path[i] = (filename[i] == '\\') ? '/' : filename[i];
	}
	path[i] = '\0';
}

/* The whole file, ended by a NUL; an empty text when it cannot be read. */
static char *load(const char *filename)
{
	char path[4096];
	FILE *file;
	long size = 0;
	char *text;

	local_path(filename, path, sizeof(path));
	file = fopen(path, "rb");
	if (file != NULL && fseek(file, 0, SEEK_END) == 0)
	{
		size = ftell(file);
		rewind(file);
	}
	text = calloc(size + 1, 1);
	if (file != NULL)
	{
		size = (long)fread(text, 1, size, file);
		text[size] = '\0';
		fclose(file);
	}
	return text;
}

/* Compares the name between start and end, less the spaces around it, with name. */
static int same_name(const char *start, const char *end, const char *name)
{
	while (start < end && isspace((unsigned char)*start))
		++start;
	while (end > start && isspace((unsigned char)end[-1]))
		--end;
	return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

static place find(const char *text, const char *section, const char *key)
{
	place found = { NULL, 0, NULL, NULL, NULL };
	const char *line = text;
	int inSection = 0;

	while (*line != '\0')
	{
		const char *lineEnd = line + strcspn(line, "\r\n");
		const char *start = line;
		const char *equals;

		while (start < lineEnd && isspace((unsigned char)*start))
			++start;

		if (start < lineEnd && *start == '[')
		{
			const char *close = memchr(start, ']', lineEnd - start);
			if (inSection)
				break;
			inSection = (close != NULL && same_name(start + 1, close, section));
			if (inSection)
				found.sectionEnd = lineEnd;
		}
		else if (inSection && start < lineEnd)
		{
			found.sectionEnd = lineEnd;
			equals = memchr(start, '=', lineEnd - start);
			if (equals != NULL && same_name(start, equals, key))
			{
				const char *value = equals + 1;
				const char *valueEnd = lineEnd;
				while (value < valueEnd && isspace((unsigned char)*value))
					++value;
				while (valueEnd > value && isspace((unsigned char)valueEnd[-1]))
					--valueEnd;
				found.value = value;
				found.valueLength = valueEnd - value;
				found.line = line;
				found.lineEnd = lineEnd;
				return found;
			}
		}

		line = lineEnd;
		if (*line == '\r')
			++line;
		if (*line == '\n')
			++line;
	}
	return found;
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int defaultValue, const char *filename)
{
	char *text = load(filename);
	place found = find(text, section, key);
	unsigned int result = (unsigned int)defaultValue;

	if (found.value != NULL)
		result = (unsigned int)strtol(found.value, NULL, 10);
	free(text);
	return result;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *returnString, unsigned int stringSize, const char *filename)
{
	char *text = load(filename);
	place found = find(text, section, key);
	const char *value = (defaultValue != NULL) ? defaultValue : "";
	size_t length = strlen(value);

	if (found.value != NULL)
	{
		value = found.value;
		length = found.valueLength;
	}
	if (stringSize == 0)
	{
		free(text);
		return 0;
	}
	if (length > stringSize - 1)
		length = stringSize - 1;
	memcpy(returnString, value, length);
	returnString[length] = '\0';
	free(text);
	return (unsigned int)length;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *filename)
{
	char path[4096];
	char *text = load(filename);
	place found = find(text, section, key);
	size_t length = strlen(text);
	const char *cut;
	const char *rest;
	FILE *file;

	local_path(filename, path, sizeof(path));
	file = fopen(path, "wb");
	if (file == NULL)
	{
		free(text);
		return 0;
	}

	/* The new line replaces the key's line, or goes after the section's last line, or a new
	   section goes at the end. */
	if (found.value != NULL)
	{
		cut = found.line;
		rest = found.lineEnd;
	}
	else
	{
		cut = rest = (found.sectionEnd != NULL) ? found.sectionEnd : text + length;
	}
	fwrite(text, 1, cut - text, file);
	if (found.value == NULL && cut > text)
		fputs("\n", file);
	if (found.value == NULL && found.sectionEnd == NULL)
		fprintf(file, "[%s]\n", section);
	fprintf(file, "%s=%s", key, value);
	if (*rest == '\0')
		fputs("\n", file);
	fputs(rest, file);

	fclose(file);
	free(text);
	return 1;
}
