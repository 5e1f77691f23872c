/*
 * Stand-in for Windows' mpr.dll, for Linux only: Mono loads it as libmpr.so for
 * [DllImport("mpr.dll")] in NetworkConnection. A "drive" is a symbolic link named like
 * the drive (U:) in the working folder, pointing at the folder that the UNC path
 * \\host\a\b stands for on this machine (/a/b). Credentials are not checked.
 */
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ACCESS_DENIED 5
#define ERROR_BAD_NET_NAME 67
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_NOT_CONNECTED 2250

typedef struct
{
    unsigned int dwScope;
    unsigned int dwType;
    unsigned int dwDisplayType;
    unsigned int dwUsage;
    char *lpLocalName;
    char *lpRemoteName;
    char *lpComment;
    char *lpProvider;
} NETRESOURCEA;

int WNetAddConnection2A(NETRESOURCEA *res, const char *password, const char *username, unsigned int flags)
{
    struct stat st;
    const char *folder;
    char *target;
    int rc = 0;

    if (lstat(res->lpLocalName, &st) == 0)
        return ERROR_ALREADY_ASSIGNED;
    /* \\host\a\b: the folder starts at the backslash after the host. */
    folder = strncmp(res->lpRemoteName, "\\\\", 2) == 0 ? strchr(res->lpRemoteName + 2, '\\') : NULL;
    if (folder == NULL || folder[1] == '\0')
        return ERROR_BAD_NET_NAME;
    target = strdup(folder);
    for (char *c = target; *c; c++)
        if (*c == '\\')
            *c = '/';
    if (stat(target, &st) != 0 || !S_ISDIR(st.st_mode))
        rc = ERROR_BAD_NET_NAME;
    else if (symlink(target, res->lpLocalName) != 0)
        rc = ERROR_ACCESS_DENIED;
    free(target);
    return rc;
}

int WNetCancelConnection2A(const char *name, unsigned int flags, int force)
{
    struct stat st;

    if (lstat(name, &st) != 0 || !S_ISLNK(st.st_mode))
        return ERROR_NOT_CONNECTED;
    return unlink(name) == 0 ? 0 : ERROR_ACCESS_DENIED;
}
