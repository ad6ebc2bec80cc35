// Stand-in for the IDE's SDK: the Microsoft.VisualStudio.OLE.Interop types that src/ uses.
using System;

namespace Microsoft.VisualStudio.OLE.Interop
{
    /// <summary>The IDE's service lookup: the service comes back as an IUnknown pointer for riid.</summary>
    public interface IServiceProvider
    {
        int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
    }

    public interface IObjectWithSite
    {
        void SetSite(object pUnkSite);
    }

    public interface IOleCommandTarget
    {
        int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText);

        int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut);
    }

    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }

    [Flags]
    public enum OLECMDF
    {
        OLECMDF_SUPPORTED = 1,
        OLECMDF_ENABLED = 2,
        OLECMDF_INVISIBLE = 16,
    }

    /// <summary>
    /// Empty in this stub; the SDK's IPersist declares GetClassID.
    /// </summary>
    public interface IPersist
    {
    }

    public interface IPropertyNotifySink
    {
        void OnChanged(int dispID);

        void OnRequestEdit(int dispID);
    }

    public interface IConnectionPoint
    {
        void Advise(object pUnkSink, out uint pdwCookie);

        void Unadvise(uint dwCookie);
    }

    public interface IConnectionPointContainer
    {
        void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP);
    }

    public interface IDataObject
    {
        int DAdvise(FORMATETC[] pFormatetc, uint ADVF, IAdviseSink pAdvSink, out uint pdwConnection);

        void DUnadvise(uint dwConnection);

        int EnumDAdvise(out IEnumSTATDATA ppenumAdvise);

        int EnumFormatEtc(uint dwDirection, out IEnumFORMATETC ppenumFormatEtc);

        int GetCanonicalFormatEtc(FORMATETC[] pformatectIn, FORMATETC[] pformatetcOut);

        void GetData(FORMATETC[] pformatetcIn, STGMEDIUM[] pRemoteMedium);

        void GetDataHere(FORMATETC[] pFormatetc, STGMEDIUM[] pRemoteMedium);

        int QueryGetData(FORMATETC[] pFormatetc);

        void SetData(FORMATETC[] pFormatetc, STGMEDIUM[] pmedium, int fRelease);
    }

    public interface IEnumFORMATETC
    {
        int Next(uint celt, FORMATETC[] rgelt, uint[] pceltFetched);

        int Skip(uint celt);

        int Reset();

        void Clone(out IEnumFORMATETC ppenum);
    }

    public interface IEnumSTATDATA
    {
    }

    /// <summary>
    /// Empty here; the SDK's IAdviseSink declares the data, view, rename, save and close
    /// notifications.
    /// </summary>
    public interface IAdviseSink
    {
    }

    public struct FORMATETC
    {
        public ushort cfFormat;
        public IntPtr ptd;
        public uint dwAspect;
        public int lindex;
        public uint tymed;
    }

    public struct STGMEDIUM
    {
        public uint tymed;
        public IntPtr unionmember;
        public object pUnkForRelease;
    }

    public enum TYMED
    {
        TYMED_HGLOBAL = 1,
    }

    public enum DVASPECT
    {
        DVASPECT_CONTENT = 1,
    }

    public enum DATADIR
    {
        DATADIR_GET = 1,
    }

    public enum CLSCTX
    {
        CLSCTX_INPROC_SERVER = 1,
    }

    /// <summary>
    /// Has no fields in this stub, unlike the SDK's struct, which carries the 64-bit value in
    /// QuadPart.
    /// </summary>
    public struct ULARGE_INTEGER
    {
    }
}
