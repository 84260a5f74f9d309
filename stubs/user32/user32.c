/* Stand-in for Windows' user32.dll, which Linux does not have. It holds only FindWindow, the one
 * function that the library imports, and answers it from the running processes instead of the
 * windows: the id of a process whose name (/proc/PID/comm) equals windowName, or 0 where there is
 * none. className is not read. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int FindWindow(const char *className, const char *windowName)
{
    DIR *proc = opendir("/proc");
    struct dirent *entry;
    int found = 0;

    (void)className;
    if (proc == NULL || windowName == NULL)
    {
        return 0;
    }
    while (found == 0 && (entry = readdir(proc)) != NULL)
    {
        char path[300];
        char name[64] = "";
        FILE *comm;

        if (!isdigit((unsigned char)entry->d_name[0]))
        {
            continue;
        }
        snprintf(path, sizeof path, "/proc/%s/comm", entry->d_name);
        comm = fopen(path, "r");
        if (comm == NULL)
        {
            continue;
        }
        if (fgets(name, sizeof name, comm) != NULL)
        {
            name[strcspn(name, "\n")] = '\0';
            if (strcmp(name, windowName) == 0)
            {
                found = atoi(entry->d_name);
            }
        }
        fclose(comm);
    }
    closedir(proc);
    return found;
}
