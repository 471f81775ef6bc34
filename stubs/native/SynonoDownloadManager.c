/* Stand-in for the external download manager, "Synono Download Manager". It opens its window (see
   win32.c) unless one is open already, and serves it: WM_COPYDATA 1001 adds a "title|type|url"
   download to its list (downloads.txt beside it) and prints it, WM_USER 1000 prints the list and
   WM_USER 1001 closes the window and exits. */
#include "win32.c"
#include <sys/stat.h>

#define TITLE "Synono Download Manager"
#define WM_USER 0x0400

static intptr_t found;

static int find_window(intptr_t hwnd, int lParam)
{
    char title[260];
    GetWindowText(hwnd, title, sizeof title);
    if (strcmp(title, TITLE)) return 1;
    found = hwnd;
    return 0;
}

int main(void)
{
    EnumWindows(find_window, 0);
    if (found) {
        printf(TITLE " is already open\n");
        return 0;
    }

    char list[4096];
    ssize_t length = readlink("/proc/self/exe", list, sizeof list - 16);
    list[length > 0 ? length : 0] = 0;
    strcpy(strrchr(list, '/') ? strrchr(list, '/') + 1 : list, "downloads.txt");

    /* The socket is bound before the title is written, so a window that is found can be sent to. */
    struct sockaddr_un me = { AF_UNIX };
    char title_path[300];
    mkdir(WINDOW_DIR, 0777);
    window_path(me.sun_path, sizeof me.sun_path, getpid(), "");
    window_path(title_path, sizeof title_path, getpid(), ".title");
    int fd = socket(AF_UNIX, SOCK_DGRAM, 0);
    if (bind(fd, (struct sockaddr *)&me, sizeof me) != 0) return 1;
    FILE *file = fopen(title_path, "w");
    fputs(TITLE, file);
    fclose(file);
    printf(TITLE " is open\n");
    fflush(stdout);

    char buffer[65536 + 1];
    for (;;) {
        ssize_t size = recv(fd, buffer, sizeof buffer - 1, 0);
        if (size < (ssize_t)sizeof(MESSAGE)) continue;
        buffer[size] = 0;
        MESSAGE *message = (MESSAGE *)buffer;
        char *text = buffer + sizeof(MESSAGE);
        if (message->msg == WM_COPYDATA && message->wParam == 1001) {
            file = fopen(list, "a");
            fprintf(file, "%s\n", text);
            fclose(file);
            printf("download: %s\n", text);
        } else if (message->msg == WM_USER && message->wParam == 1000) {
            printf("download list:\n");
            file = fopen(list, "r");
            for (int c; file && (c = fgetc(file)) != EOF;) putchar(c);
            if (file) fclose(file);
        } else if (message->msg == WM_USER && message->wParam == 1001) {
            break;
        }
        fflush(stdout);
    }
    unlink(title_path);
    unlink(me.sun_path);
    printf(TITLE " exits\n");
    return 0;
}
