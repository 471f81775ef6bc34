/* Stand-in for the Windows calls that Downloader makes in user32.dll and kernel32.dll; NordeZo.dll.config
   maps both to this library. The windows are the ones the stand-in download manager opens: a Unix
   datagram socket WINDOW_DIR/<pid> with its title in WINDOW_DIR/<pid>.title, the pid being the
   window handle. */
#include <dirent.h>
#include <dlfcn.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define WINDOW_DIR "/tmp/win32-windows"
#define WM_COPYDATA 0x004A

typedef struct { intptr_t dwData; int cbData; char *lpData; } COPYDATASTRUCT;
typedef int (*WNDENUMPROC)(intptr_t hwnd, int lParam);
/* A message as the window's process receives it; the WM_COPYDATA bytes follow it. */
typedef struct { int msg; intptr_t wParam; } MESSAGE;

static void window_path(char *path, size_t size, intptr_t hwnd, const char *suffix)
{
    snprintf(path, size, WINDOW_DIR "/%ld%s", (long)hwnd, suffix);
}

/* The caller's own window comes first (its pid, with no title), as the browser's window does on
   Windows; then each window whose process is alive, until proc returns 0. */
int EnumWindows(WNDENUMPROC proc, int lParam)
{
    if (!proc(getpid(), lParam)) return 1;
    DIR *dir = opendir(WINDOW_DIR);
    if (!dir) return 1;
    struct dirent *entry;
    while ((entry = readdir(dir))) {
        char *end;
        long pid = strtol(entry->d_name, &end, 10);
        if (*end || pid <= 0 || pid == getpid() || kill(pid, 0) != 0) continue;
        if (!proc(pid, lParam)) break;
    }
    closedir(dir);
    return 1;
}

int GetWindowText(intptr_t hwnd, char *text, int size)
{
    char path[300];
    int length = 0;
    window_path(path, sizeof path, hwnd, ".title");
    FILE *file = fopen(path, "r");
    if (file) {
        length = fread(text, 1, size - 1, file);
        fclose(file);
    }
    text[length] = 0;
    return length;
}

/* Both forms: for WM_COPYDATA, lParam points to a COPYDATASTRUCT whose bytes are sent along. */
int SendMessage(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    char buffer[65536];
    MESSAGE head = { msg, wParam };
    size_t size = sizeof head;
    memcpy(buffer, &head, size);
    if (msg == WM_COPYDATA) {
        COPYDATASTRUCT *data = (COPYDATASTRUCT *)lParam;
        if (data->cbData < 0 || data->cbData > (int)(sizeof buffer - size)) return 0;
        memcpy(buffer + size, data->lpData, data->cbData);
        size += data->cbData;
    }
    struct sockaddr_un to = { AF_UNIX };
    window_path(to.sun_path, sizeof to.sun_path, hwnd, "");
    int fd = socket(AF_UNIX, SOCK_DGRAM, 0);
    ssize_t sent = sendto(fd, buffer, size, 0, (struct sockaddr *)&to, sizeof to);
    close(fd);
    return sent == (ssize_t)size;
}

/* Takes a Windows path and returns the module's handle, as wide as a pointer, or 0. */
void *LoadLibrary(const char *name)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", name);
    for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
