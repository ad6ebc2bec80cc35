/*
 * Declares a COM interface that is told when a link between a Silverlight project hierarchy and a
 * RIA Services project hierarchy is added or removed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    [ComImport, 
    Guid("092562BE-55C1-427d-B155-A54362C73043"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]            
    internal interface IVsRiaServicesExtensions
    {
        /// <summary>
        /// Each method returns a raw HRESULT and receives both hierarchies as COM interface
        /// pointers, with the Silverlight project first.
        /// </summary>
        [PreserveSig]
        int OnRiaServicesLinkAdded([In, MarshalAs(UnmanagedType.Interface)] IVsHierarchy silverlightProject, [In, MarshalAs(UnmanagedType.Interface)] IVsHierarchy riaServicesProject);
        [PreserveSig]
        int OnRiaServicesLinkRemoved([In, MarshalAs(UnmanagedType.Interface)] IVsHierarchy silverlightProject, [In, MarshalAs(UnmanagedType.Interface)] IVsHierarchy riaServicesProject);
    }

}
