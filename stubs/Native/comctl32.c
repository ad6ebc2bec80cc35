/* Stand-in for the Windows common controls (comctl32.dll), which are not on this machine: image lists of blank
   placeholder images. The base project stand-in makes its list (ImageList_Create, then ImageList_SetImageCount
   for its images); the package counts a list's images and draws each one. The images being blank, drawing one
   draws nothing. Built by stubs/Stubs.csproj with gcc into libcomctl32.so, which Mono loads for "comctl32.dll". */
#include <stdint.h>
#include <stdlib.h>

typedef struct
{
    int32_t count;
} ImageList;

ImageList *ImageList_Create(int32_t cx, int32_t cy, uint32_t flags, int32_t cInitial, int32_t cGrow)
{
    return calloc(1, sizeof(ImageList));
}

int32_t ImageList_SetImageCount(ImageList *himl, uint32_t uNewCount)
{
    if (himl == NULL)
        return 0;
    himl->count = (int32_t)uNewCount;
    return 1;
}

int32_t ImageList_GetImageCount(ImageList *himl)
{
    return himl == NULL ? 0 : himl->count;
}

int32_t ImageList_Draw(ImageList *himl, int32_t i, void *hdcDst, int32_t x, int32_t y, uint32_t fStyle)
{
    return himl != NULL && i >= 0 && i < himl->count;
}
