/* Stand-in for the Windows graphics device interface (gdi32.dll), which is not on this machine: DeleteObject of a
   bitmap that the user32 stand-in's LoadImage gave, a libgdiplus bitmap, which it frees. Built by
   stubs/Stubs.csproj with gcc into libgdi32.so. Mono's own configuration maps "gdi32.dll" to libgdiplus, which has
   no DeleteObject, so Microsoft.VisualStudio.Silverlight.dll.config beside the package maps it to libgdi32.so. */
#include <stdint.h>
#include <stdlib.h>

int32_t GdipDisposeImage(void *image);

int32_t DeleteObject(void *hObject)
{
    return hObject != NULL && GdipDisposeImage(hObject) == 0;
}
