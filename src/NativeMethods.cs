/*
 * Holds the HRESULT constants, an item id and a COM interface id shared by the package, and
 * declares the Windows functions it calls through P/Invoke. Succeeded and Failed sort an HRESULT
 * by its sign, so callers test any returned code the same way. The shell functions look up folder
 * paths, and the user32, gdi32 and comctl32 imports load images and draw image lists. A string
 * that SHGetKnownFolderPath returns through ppszPath must be freed with CoTaskMemFree.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// HRESULT values, well-known ids and the Windows functions that the package calls. The
    /// P/Invokes go to Windows libraries; where one is missing, a call throws DllNotFoundException.
    /// </summary>
    internal static class NativeMethods
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Casting -1 sets all 32 bits, so this is 0xFFFFFFFF, the largest uint.
        /// </summary>
        public const uint VSITEMID_NIL = unchecked((uint)-1);

        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        /// <summary>
        /// An HRESULT succeeds when its sign bit is clear, so S_FALSE (1) counts as success just as
        /// S_OK does, and E_FAIL, which is negative as an int, counts as failure.
        /// </summary>
        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        /// <summary>
        /// Frees the buffer that SHGetKnownFolderPath allocates for ppszPath, once the caller has
        /// copied the path out of it.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr pv);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("comctl32.dll")]
        public static extern int ImageList_GetImageCount(HandleRef himl);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_Draw(HandleRef himl, int i, HandleRef hdcDst, int x, int y, int fStyle);
    }
}
