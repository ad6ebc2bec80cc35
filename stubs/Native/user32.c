/* Stand-in for the Windows user interface library (user32.dll), which is not on this machine: LoadImage of a
   bitmap from a package's UI library. A UI library here is the folder of the package's assembly, which holds each
   of its bitmaps as a file named <resource name>.bmp; IdeStandInLoadUILibrary, the stand-in's own call that the
   IDE stand-in makes where the IDE would load the library, gives its handle. The bitmap is loaded as it is in the
   file, as a libgdiplus bitmap, which Mono takes as the HBITMAP; an unknown library or name gives 0. Built by
   stubs/Stubs.csproj with gcc into libuser32.so, which Mono loads for "user32.dll". */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define IMAGE_BITMAP 0
#define MAX_LIBRARIES 16

int32_t GdipCreateBitmapFromFile(const uint16_t *filename, void **bitmap);

static uint16_t *libraries[MAX_LIBRARIES];
static intptr_t libraryCount;

static size_t Length(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

void *IdeStandInLoadUILibrary(const uint16_t *folder)
{
    size_t n = Length(folder);
    for (intptr_t i = 0; i < libraryCount; i++)
        if (Length(libraries[i]) == n && memcmp(libraries[i], folder, n * 2) == 0)
            return (void *)(i + 1);
    if (libraryCount == MAX_LIBRARIES || (libraries[libraryCount] = malloc((n + 1) * 2)) == NULL)
        return NULL;
    memcpy(libraries[libraryCount], folder, (n + 1) * 2);
    return (void *)++libraryCount;
}

void *LoadImageW(void *hinst, const uint16_t *lpszName, uint32_t uType, int32_t cxDesired, int32_t cyDesired, uint32_t fuLoad)
{
    static const uint16_t extension[] = { '.', 'b', 'm', 'p', 0 };
    intptr_t library = (intptr_t)hinst;
    void *bitmap = NULL;
    if (library < 1 || library > libraryCount || uType != IMAGE_BITMAP)
        return NULL;
    size_t folder = Length(libraries[library - 1]), name = Length(lpszName);
    uint16_t *path = malloc((folder + 1 + name + 5) * 2);
    if (path == NULL)
        return NULL;
    memcpy(path, libraries[library - 1], folder * 2);
    path[folder] = '/';
    memcpy(path + folder + 1, lpszName, name * 2);
    memcpy(path + folder + 1 + name, extension, sizeof extension);
    if (GdipCreateBitmapFromFile(path, &bitmap) != 0)
        bitmap = NULL;
    free(path);
    return bitmap;
}
