// Stand-in for the IDE's SDK: the Microsoft.VisualStudio types that src/ uses (VSConstants, ErrorHandler).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        // COM result codes
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        public const int E_OUTOFMEMORY = unchecked((int)0x8007000E);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int OLE_E_PROMPTSAVECANCELLED = unchecked((int)0x8004000C);
        public const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);
        public const int OLECMDERR_E_UNKNOWNGROUP = unchecked((int)0x80040104);

        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        // hierarchy item ids
        public const uint VSITEMID_NIL = 0xFFFFFFFF;
        public const uint VSITEMID_ROOT = 0xFFFFFFFE;
        public const uint VSITEMID_SELECTION = 0xFFFFFFFD;

        public enum VSITEMID : uint
        {
            Nil = VSITEMID_NIL,
            Root = VSITEMID_ROOT,
            Selection = VSITEMID_SELECTION,
        }

        // kinds of hierarchy item (VSHPROPID_TypeGuid)
        public static readonly Guid GUID_ItemType_PhysicalFile = new Guid("5e0d8f41-2b7a-4c3e-8f16-0a9d2c4b7e01");
        /// <summary>
        /// These item-type GUIDs are not the SDK's own values, so they only match code that reads
        /// them from this stub.
        /// </summary>
        public static readonly Guid GUID_ItemType_PhysicalFolder = new Guid("5e0d8f41-2b7a-4c3e-8f16-0a9d2c4b7e02");
        public static readonly Guid GUID_ItemType_VirtualFolder = new Guid("5e0d8f41-2b7a-4c3e-8f16-0a9d2c4b7e03");

        // logical views of a document
        public static readonly Guid LOGVIEWID_Designer = new Guid("5e0d8f41-2b7a-4c3e-8f16-0a9d2c4b7e10");

        // selection elements (IVsMonitorSelection.GetCurrentElementValue)
        public enum VSSELELEMID
        {
            SEID_DocumentFrame = 1,
        }

        // command groups (the ids of their commands follow src/MenuDefs.cs where it names them)
        public static readonly Guid GUID_VSStandardCommandSet97 = new Guid("3c1f7a52-0b6e-4d2a-9a51-7e0c1d2b9f01");
        public static readonly Guid VSStd2K = new Guid("3c1f7a52-0b6e-4d2a-9a51-7e0c1d2b9f02");

        public enum VSStd97CmdID
        {
            AddNewItem = 220,
            SetStartupProject = 246,
            Open = 261,
            ViewForm = 332,
            ViewCode = 333,
            ViewInBrowser = 334,
            BrowseWith = 336,
            ToggleDesigner = 347,
        }

        public enum VSStd2KCmdID
        {
            VIEWCODE = 0x662,
            VIEWFORM = 0x661,
            VIEWMARKUP = 0x1c1,
            VIEWCOMPONENTDESIGNER = 0x1c9,
            SETASSTARTPAGE = 0x44c,
            SINGLESTEPINTO = 0x44d,
            TOGGLE_BEBROWSER = 0x44e,
            RUNANALYZERS = 0x44f,
        }
    }

    public static class ErrorHandler
    {
        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        /// <summary>Throws a COMException that carries a failing result; returns a success code unchanged.</summary>
        public static int ThrowOnFailure(int hr)
        {
            // This stub always throws a COMException. The SDK's ThrowOnFailure goes through
            // Marshal.ThrowExceptionForHR, which turns codes such as E_INVALIDARG or E_OUTOFMEMORY
            // into their own exception types.
            if (!Succeeded(hr))
                throw new COMException(null, hr);
            return hr;
        }
    }
}
