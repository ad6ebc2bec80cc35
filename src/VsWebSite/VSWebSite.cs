/*
 * Declares a COM interface that exposes a read-only URL string.
 */
namespace VsWebSite
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("70758CA4-91F8-46ad-80A7-73BC21BAE68B"), DefaultMember("URL"), TypeIdentifier]
    public interface VSWebSite
    {
        /// <summary>
        /// DispId 0 makes URL the default dispatch member, and its value is returned as a BSTR.
        /// </summary>
        [DispId(0)]
        string URL
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
