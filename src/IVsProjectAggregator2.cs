/*
 * Declares an IUnknown-based COM interface that takes inner and project IUnknown pointers and can
 * be closed.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    [ComImport, Guid("09509390-87B8-4594-A910-A115E9208708"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IVsProjectAggregator2
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as an int instead of throwing, so callers must check
        /// it.
        /// </summary>
        [PreserveSig]
        int SetInner(IntPtr innerIUnknown);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetMyProject(IntPtr projectIUnknown);
        [PreserveSig]
        int Close();
    }
}
