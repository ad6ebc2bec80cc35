namespace Microsoft.VisualStudio.Silverlight
{
    using System;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.InteropServices;


    /// <summary>
    /// The "Corrected" names for these interface stem from the fact that these interfaces are
    /// supposed to be defined in terms of the actual outer project class, not of the inner impl.
    /// The published interface uses the inner impl as a struct, which causes problems with MIDL-generated
    /// C++ code. As a work-around (apparently) they replaced all uses of the "correct" version of these
    /// interfaces with the lame versions, and created this new class that should have been the actual
    /// interface to begin with. This means that while the documented prototype for things is just wrong,
    /// at runtime you get back the "Corrected" interface version.
    /// </summary>

    [
    ComImport,
    Guid("6d5140d3-7436-11ce-8034-00aa006009fa"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    internal interface ILocalRegistryCorrected
    {
        /// <summary>
        /// PreserveSig keeps the HRESULT as the int return instead of throwing, so callers must
        /// check it; ppvObj is only meaningful on success.
        /// </summary>
        [PreserveSig]
        int CreateInstance(
            System.Guid clsid,
            System.IntPtr punkOuterIUnknown,
            [In] ref System.Guid riid,
            uint dwFlags,
            out System.IntPtr ppvObj);


        /// <summary>
        /// Member order defines the vtable slot order, so methods must not be reordered, inserted
        /// or removed.
        /// </summary>
        [PreserveSig]
        int GetTypeLibOfClsid(
            [In] System.Guid clsid,
            [Out] out ITypeLib pptLib);


        /// <summary>
        /// The clsid is passed by reference here but by value in CreateInstance; the declarations
        /// must match the native vtable exactly.
        /// </summary>
        [PreserveSig]
        int GetClassObjectOfClsid(
            ref System.Guid clsid,
            uint dwFlags,
            System.IntPtr lpReserved,
            ref System.Guid riid,
            out System.IntPtr ppvClassObject);
    }

    /// <summary>
    /// The GUID and method order must match the native compiler host interface, or calls land in
    /// the wrong slot.
    /// </summary>
    [
    ComImport,
    Guid("782CB503-84B1-4b8f-9AAD-A12B75905015"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    internal interface IVbCompilerHost
    {
        [PreserveSig]
        int OutputString([MarshalAs(UnmanagedType.LPWStr), In] string strTxt);

        [PreserveSig]
        int GetSdkPath([MarshalAs(UnmanagedType.BStr)] out string sdkPath);

        /// <summary>
        /// U4 marshals the enum as a 32-bit unsigned value, so its underlying values must fit that
        /// width.
        /// </summary>
        [PreserveSig]
        int GetTargetLibraryType([MarshalAs(UnmanagedType.U4)] out VBTargetLibraryType targetLibraryType);
    }

    /// <summary>
    /// The IVsAggregatableProjectFactory interface is an optional interface that an aggregatable
    /// project factory can implement, when it is using the services provided by a "metaproject". The
    /// (meta)project system will call this at project creation time to find out what project type(s)
    /// to ask for a hierarchy.
    /// </summary>
    [
    ComImport,
    Guid("44569501-2ad0-4966-9bac-12b799a1ced6"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    internal interface IVsAggregatableProjectFactoryCorrected
    {
        /// <summary>
        /// The returned GUID comes back as a BSTR, which the marshaler frees after copying it into
        /// the managed string.
        /// </summary>
        [PreserveSig]
        int GetAggregateProjectType([MarshalAs(UnmanagedType.LPWStr), In] string fileName,
            [MarshalAs(UnmanagedType.BStr), Out] out string projectTypeGuid);

        /// <summary>
        /// Both pointers are raw IUnknown pointers, so reference counting is managed by hand and
        /// not by the runtime.
        /// </summary>
        [PreserveSig]
        int PreCreateForOuter(
            System.IntPtr outerProjectIUnknown,
            out System.IntPtr projectIUnknown);
    }

    /// <remarks>
    /// The IVsAggregatableProject is an optional interface that an aggregatable project can implement, 
    /// when it is using the flavoring services of a metaproject. If it doesn't the metaproject will rely
    /// on CoAggregateObject to do the aggregation. This interface allows you to explicitly set the aggregate
    /// object and allows you to avoid COM lifetime issues that CoAggregateObject imposes on you.
    /// </remarks>
    [
    ComImport,
    Guid("ffb2e715-7312-4b93-83d7-d37bcc561c90"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    internal interface IVsAggregatableProjectCorrected
    {
        /// <summary>
        /// The inner project is a raw IUnknown pointer, so the implementer decides whether to
        /// AddRef it.
        /// </summary>
        [PreserveSig]
        int SetInnerProject(IntPtr punkInnerIUnknown);

        /// <summary>
        /// pfCanceled is an int rather than bool so it matches the native BOOL size.
        /// </summary>
        [PreserveSig]
        int InitializeForOuter([MarshalAs(UnmanagedType.LPWStr), In] string pszFilename,
            [MarshalAs(UnmanagedType.LPWStr), In] string pszLocation,
            [MarshalAs(UnmanagedType.LPWStr), In] string pszName,
            uint grfCreateFlags,
            ref System.Guid iidProject,
            out IntPtr ppvProject,
            out int pfCanceled);

        [PreserveSig]
        int OnAggregationComplete();

        [PreserveSig]
        int GetAggregateProjectTypeGuids([MarshalAs(UnmanagedType.BStr)] out string pbstrProjTypeGuids);

        [PreserveSig]
        int SetAggregateProjectTypeGuids([MarshalAs(UnmanagedType.LPWStr), In] string lpstrProjTypeGuids);
    }
}
