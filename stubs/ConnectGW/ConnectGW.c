/*
 * Stand-in for ConnectGW.dll, the toolset's native library that reaches a target's settings, which
 * can't be had here. Built as a 32-bit Windows DLL, it exports (cdecl) the three calls that
 * Interrogator's Target.GetSettingsSubTree makes, and serves the settings of the simulated target
 * whose handle it gets (the gateway handle is the target handle):
 * %BREWMP_TOOLSET%\targets\<handle>\settings.txt, one "key=value" line per leaf. A key ending in '/'
 * is a branch holding the keys that start with it. 0 is success, non-zero a missing key; a buffer too
 * small gets the size needed, NUL included.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __declspec(dllexport)
#define MAX_LINE 4096
#define MAX_CHILDREN 64

enum { SUCCESS = 0, MISSING = 1, TOO_SMALL = 2 };

static FILE *OpenSettings(unsigned int handle)
{
    char path[1024];
    const char *toolset = getenv("BREWMP_TOOLSET");
    snprintf(path, sizeof path, "%s/targets/%u/settings.txt", toolset ? toolset : "", handle);
    return fopen(path, "r");
}

/* Reads the next "key=value" line, splitting it in place; returns 0 at the end of the file. */
static int NextSetting(FILE *file, char *line, char **value)
{
    while (fgets(line, MAX_LINE, file))
    {
        char *separator = strchr(line, '=');
        if (separator)
        {
            *separator = '\0';
            *value = separator + 1;
            (*value)[strcspn(*value, "\r\n")] = '\0';
            return 1;
        }
    }
    return 0;
}

static int CopyOut(const char *text, char *buffer, int bufferLen, int *requiredLen)
{
    *requiredLen = (int)strlen(text) + 1;
    if (!buffer || bufferLen < *requiredLen)
    {
        return TOO_SMALL;
    }
    memcpy(buffer, text, *requiredLen);
    return SUCCESS;
}

/*
 * Walks the distinct children of a branch key in file order. A child is named by what follows the
 * branch up to and including the next '/', so a child that has children of its own ends in '/'.
 * Counts them all when wanted is 0, else stops at child number wanted (1-based) and copies its name.
 */
static int Children(unsigned int handle, const char *key, int wanted, char *childName)
{
    char line[MAX_LINE], (*seen)[MAX_LINE], *value;
    size_t prefixLen = strlen(key);
    int count = 0, i;
    FILE *file;
    if (prefixLen == 0 || key[prefixLen - 1] != '/' || !(file = OpenSettings(handle)))
    {
        return 0;
    }
    seen = malloc(MAX_CHILDREN * sizeof *seen);
    while (count < MAX_CHILDREN && NextSetting(file, line, &value))
    {
        char *rest = line + prefixLen, *slash;
        if (strncmp(line, key, prefixLen) != 0 || *rest == '\0')
        {
            continue;
        }
        slash = strchr(rest, '/');
        if (slash)
        {
            slash[1] = '\0';
        }
        strcpy(seen[count], rest);
        for (i = 0; i < count && strcmp(seen[i], seen[count]) != 0; i++)
        {
        }
        if (i == count && ++count == wanted)
        {
            strcpy(childName, seen[count - 1]);
            break;
        }
    }
    fclose(file);
    free(seen);
    return count;
}

/* Finds a leaf key; its value is copied out when value is not NULL. */
static int Lookup(unsigned int handle, const char *key, char *value, int valueLen, int *valueReqLen)
{
    char line[MAX_LINE], *found;
    int status = MISSING;
    FILE *file = OpenSettings(handle);
    if (!file)
    {
        return MISSING;
    }
    while (NextSetting(file, line, &found))
    {
        if (strcmp(line, key) == 0)
        {
            status = value ? CopyOut(found, value, valueLen, valueReqLen) : SUCCESS;
            break;
        }
    }
    fclose(file);
    return status;
}

EXPORT int ConnectGW_SettingsGetNumChildren(unsigned int handle, const char *key, int *numChildren)
{
    *numChildren = Children(handle, key, 0, NULL);
    return *numChildren > 0 ? SUCCESS : Lookup(handle, key, NULL, 0, NULL);
}

EXPORT int ConnectGW_SettingsGetChildName(unsigned int handle, const char *key, int child, char *result, int resultLen, int *resultLenReq)
{
    char childName[MAX_LINE];
    *resultLenReq = 0;
    if (child < 1 || Children(handle, key, child, childName) < child)
    {
        return MISSING;
    }
    return CopyOut(childName, result, resultLen, resultLenReq);
}

EXPORT int ConnectGW_SettingsGet(unsigned int handle, const char *key, char *value, int valueLen, int *valueReqLen)
{
    *valueReqLen = 0;
    return Lookup(handle, key, value, valueLen, valueReqLen);
}
