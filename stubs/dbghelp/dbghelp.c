/* Stand-in for dbghelp.dll, a Windows library that does not exist here: MiniDumpWriteDump writes a
 * small dump of the target process (a signature line, then its /proc status and memory map) to the
 * file it is handed, so that the diagnostics tool's memory-dump suite can zip and upload it. It is a
 * plain stand-in, not a minidump writer; Mono maps "dbghelp.dll" to it (Elvilia.Office.Diagnostics.dll.config).
 * Under Mono a process handle is not a process and a file handle is the file's descriptor, so the
 * process is found by its id and the dump is written to that descriptor. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

static int copy_file(const char *path, int out)
{
    char buffer[4096];
    size_t n;
    FILE *in = fopen(path, "r");
    if (!in)
        return 0;
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        if (write(out, buffer, n) != (ssize_t)n) {
            fclose(in);
            return 0;
        }
    fclose(in);
    return 1;
}

int MiniDumpWriteDump(void *process, int processId, void *file, int dumpType,
                      void *exceptionParam, void *userStreamParam, void *callbackParam)
{
    char path[64], header[128];
    int out = (int)(intptr_t)file;
    int length = snprintf(header, sizeof header, "MDMP stand-in dump of process %d, type %d\n", processId, dumpType);
    if (write(out, header, length) != length)
        return 0;
    snprintf(path, sizeof path, "/proc/%d/status", processId);
    if (!copy_file(path, out)) {
        errno = errno ? errno : ESRCH;
        return 0;
    }
    snprintf(path, sizeof path, "/proc/%d/maps", processId);
    return copy_file(path, out);
}
