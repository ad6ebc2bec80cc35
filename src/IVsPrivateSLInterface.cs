/*
 * Declares a COM interface, bound by its GUID, whose only method hands back a project object.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("F5DF961C-F0CB-4ac3-A003-A520C5F7B2DB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false)]
    internal interface IVsPrivateSLInterface
    {
        object GetSLProject();
    }
}
