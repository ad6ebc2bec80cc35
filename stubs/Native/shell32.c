/* Stand-in for the Windows shell (shell32.dll), which is not on this machine: the one folder lookup that the
   package makes, SHGetFolderPath for the 32-bit Program Files folder. The folder is the one that the
   IDESTANDIN_PROGRAMFILESX86 setting names, written as UTF-16 into the caller's MAX_PATH buffer; without the
   setting the call fails, as the shell does for a folder that it does not know. Built by stubs/Stubs.csproj
   with gcc into libshell32.so, which Mono loads for "shell32.dll". */
#include <stdint.h>
#include <stdlib.h>

#define MAX_PATH 260
#define CSIDL_PROGRAM_FILESX86 0x002a
#define E_FAIL ((int32_t)0x80004005)

int32_t SHGetFolderPathW(void *hwndOwner, int32_t nFolder, void *hToken, uint32_t dwFlags, uint16_t *pszPath)
{
    const unsigned char *s = (const unsigned char *)getenv("IDESTANDIN_PROGRAMFILESX86");
    int n = 0;
    if (nFolder != CSIDL_PROGRAM_FILESX86 || s == NULL || *s == 0)
        return E_FAIL;
    while (*s)
    {
        /* UTF-8 to UTF-16: a lead byte and its continuation bytes, then one unit or a surrogate pair. */
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= 0xFF >> (more ? more + 2 : 0);
        while (more-- > 0 && (*s & 0xC0) == 0x80)
            c = (c << 6) | (*s++ & 0x3F);
        if (n + (c >= 0x10000 ? 2 : 1) >= MAX_PATH)
            return E_FAIL;
        if (c >= 0x10000)
        {
            c -= 0x10000;
            pszPath[n++] = (uint16_t)(0xD800 | (c >> 10));
            pszPath[n++] = (uint16_t)(0xDC00 | (c & 0x3FF));
        }
        else
            pszPath[n++] = (uint16_t)c;
    }
    pszPath[n] = 0;
    return 0;
}
