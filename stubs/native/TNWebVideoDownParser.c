/* Stand-in for the native video page parser TNWebVideoDownParser.dll. A page whose URL path ends
   in .mp4, .flv, .wmv or .avi is the video itself: the URL is the file URL, the file name without
   its extension the title and the extension the file type. Strings are UTF-16, 512 chars each. */
#include <ctype.h>
#include <stdint.h>
#include <string.h>

#define SIZE 512

static void put(uint16_t *to, const uint16_t *from, int length)
{
    memcpy(to, from, length * sizeof *from);
    to[length] = 0;
}

int GetVideoDownInfo(const uint16_t *inputUrl, uint16_t *fileUrl, uint16_t *title, uint16_t *fileType)
{
    static const char *types[] = { "mp4", "flv", "wmv", "avi" };
    int length = 0, end, slashes = 0, slash = 0, dot = -1;
    while (inputUrl[length] && length < SIZE) length++;
    if (length >= SIZE) return 0;
    for (end = 0; end < length && inputUrl[end] != '?' && inputUrl[end] != '#'; end++) {
        if (inputUrl[end] == '/') slashes++, slash = end;
        if (inputUrl[end] == '.') dot = end;
    }
    /* The path begins at the third slash, after "scheme://host". */
    if (slashes < 3 || dot <= slash + 1 || end - dot != 4) return 0;
    for (int t = 0; t < 4; t++) {
        int i = 0;
        while (i < 3 && inputUrl[dot + 1 + i] < 128 && tolower(inputUrl[dot + 1 + i]) == types[t][i]) i++;
        if (i == 3) {
            put(fileUrl, inputUrl, length);
            put(title, inputUrl + slash + 1, dot - slash - 1);
            put(fileType, inputUrl + dot + 1, 3);
            return 1;
        }
    }
    return 0;
}
