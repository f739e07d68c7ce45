/*
 * Stand-in for Windows' Kernel32.dll, built as an ELF file under that name beside the
 * programs. It holds the one call that RTedge makes: SetDllDirectory, which keeps the folder
 * and answers TRUE when it exists (the libraries are found beside the program here).
 */
#include <stdio.h>
#include <sys/stat.h>

static char dll_directory[4096];

int SetDllDirectory(const char *path)
{
    struct stat st;
    if (path == NULL) {
        dll_directory[0] = 0;
        return 1;
    }
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) return 0;
    snprintf(dll_directory, sizeof dll_directory, "%s", path);
    return 1;
}
