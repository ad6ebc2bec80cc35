/*
 * Declares a COM interface that opens a URL in a browser and reports whether the browser is
 * running and its process id; each method returns its HRESULT as an int.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("49747E0D-9122-41F6-8572-70511C7E8A84"), ComVisible(false)]
    internal interface IWebBrowserService
    {
        [PreserveSig]
        int Launch([MarshalAs(UnmanagedType.LPWStr), In] string pszUrl);
        [PreserveSig]
        int IsRunning([MarshalAs(UnmanagedType.VariantBool)] out bool pbIsRunning);
        [PreserveSig]
        int GetProcessID([MarshalAs(UnmanagedType.U4)] out uint pPid);
        [PreserveSig]
        int LaunchIEBrowserIfDefault([MarshalAs(UnmanagedType.LPWStr), In] string pszUrl, [MarshalAs(UnmanagedType.VariantBool)] out bool pbIELaunched);
        [PreserveSig]
        int LaunchIEBrowserForPreview([MarshalAs(UnmanagedType.LPWStr), In] string pszUrl, [MarshalAs(UnmanagedType.VariantBool)] out bool pbIELaunched);
    }
}
