// Stand-in for the IDE's SDK: the Microsoft.VisualStudio.Shell.Interop types that src/ uses and that no
// own class implements (services, called interfaces, service identities, enums, structs).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    // ---- hierarchies -------------------------------------------------------------------------------

    public interface IVsHierarchy
    {
        /// <summary>
        /// The SDK's IVsHierarchy also declares members such as AdviseHierarchyEvents,
        /// UnadviseHierarchyEvents and SetSite. This stub has only the seven methods shown, so
        /// classes that implement it here need not supply the rest.
        /// </summary>
        int GetProperty(uint itemid, int propid, out object pvar);
        int SetProperty(uint itemid, int propid, object var);
        int GetGuidProperty(uint itemid, int propid, out Guid pguid);
        int GetCanonicalName(uint itemid, out string pbstrName);
        int ParseCanonicalName(string pszName, out uint pitemid);
        int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP);
        int Close();
    }

    public interface IVsUIHierarchy
    {
        /// <summary>
        /// Unlike the SDK, where IVsUIHierarchy derives from IVsHierarchy, this stub declares it on
        /// its own. A conversion from IVsUIHierarchy to IVsHierarchy therefore compiles here only
        /// through a cast, and it succeeds only for classes that implement both interfaces.
        /// </summary>
        int QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, Microsoft.VisualStudio.OLE.Interop.OLECMD[] prgCmds, IntPtr pCmdText);
        int ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut);
    }

    /// <summary>What a hierarchy tells the sinks of its AdviseHierarchyEvents (the IDE stand-in's base project).</summary>
    public interface IVsHierarchyEvents
    {
        int OnItemAdded(uint itemidParent, uint itemidSiblingPrev, uint itemidAdded);
        int OnItemDeleted(uint itemid);
        int OnPropertyChanged(uint itemid, int propid, uint flags);
    }

    public interface IEnumHierarchies
    {
        /// <summary>
        /// The SDK's IEnumHierarchies also has Skip, Reset and Clone. This stub offers only Next,
        /// so it can be walked forward just once.
        /// </summary>
        int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched);
    }

    public interface IVsHierarchyDeleteHandler
    {
        int DeleteItem(uint dwDelItemOp, uint itemid);
    }

    public interface IVsBrowseObject
    {
        int GetProjectItem(out IVsHierarchy pHier, out uint pitemid);
    }

    public interface IVsCfgBrowseObject
    {
        int GetProjectItem(out IVsHierarchy pHier, out uint pitemid);
    }

    public interface IVsProjectBuildSystem
    {
        int StartBatchEdit();
        int EndBatchEdit();
        int BuildTarget(string pszTargetName, out bool pbSuccess);
    }

    public interface IVsBuildPropertyStorage
    {
        int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue);
        int SetPropertyValue(string pszPropName, string pszConfigName, uint storage, string pszPropValue);
    }

    public interface IVsBuildPropertyStorage2
    {
        int SetPropertyValueEx(string pszPropName, string pszPropertyGroupCondition, uint storage, string pszPropValue);
    }

    public interface IVsUpgradeBuildPropertyStorage
    {
        int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue);
        int SetPropertyValue(string pszPropName, string pszConfigName, uint storage, string pszPropValue);
        int GetImports(out Array pImports, out Array pConditions);
        int ReplaceImport(string pszOldImport, string pszOldCondition, string pszNewImport, string pszNewCondition);
    }

    public interface IVsUpgradeLogger
    {
        int LogMessage(uint ErrorLevel, string pszProject, string pszSource, string pszDescription);
    }

    // ---- configurations ----------------------------------------------------------------------------

    public interface IVsCfg
    {
        int get_DisplayName(out string pbstrDisplayName);
        int get_IsDebugOnly(out int pfIsDebugOnly);
        int get_IsReleaseOnly(out int pfIsReleaseOnly);
    }

    public interface IVsProjectCfg : IVsCfg
    {
        int EnumOutputs(out IVsEnumOutputs ppIVsEnumOutputs);
        int OpenOutput(string szOutputCanonicalName, out IVsOutput ppIVsOutput);
        int get_ProjectCfgProvider(out IVsProjectCfgProvider ppIVsProjectCfgProvider);
        int get_BuildableProjectCfg(out IVsBuildableProjectCfg ppIVsBuildableProjectCfg);
        int get_CanonicalName(out string pbstrCanonicalName);
        int get_Platform(out Guid pguidPlatform);
        int get_IsPackaged(out int pfIsPackaged);
        int get_IsSpecifyingOutputSupported(out int pfIsSpecifyingOutputSupported);
        int get_TargetCodePage(out uint puiTargetCodePage);
        int get_UpdateSequenceNumber(Microsoft.VisualStudio.OLE.Interop.ULARGE_INTEGER[] puliUSN);
        int get_RootURL(out string pbstrRootURL);
    }

    public interface IVsProjectCfg2 : IVsProjectCfg
    {
        int OpenOutputGroup(string szCanonicalName, out IVsOutputGroup ppIVsOutputGroup);
    }

    /// <summary>
    /// The SDK's IVsCfgProvider declares GetCfgs, but this stub's is empty. Here it serves only as
    /// the base of IVsCfgProvider2 and as the out type of GetCfgProvider.
    /// </summary>
    public interface IVsCfgProvider
    {
    }

    public interface IVsCfgProvider2 : IVsCfgProvider
    {
        int AdviseCfgProviderEvents(IVsCfgProviderEvents pCPE, out uint pdwCookie);
        int UnadviseCfgProviderEvents(uint dwCookie);
    }

    public interface IVsGetCfgProvider
    {
        int GetCfgProvider(out IVsCfgProvider ppCfgProvider);
    }

    public interface IVsOutputWindowPane
    {
        int OutputString(string pszOutputString);
    }

    // ---- solution ----------------------------------------------------------------------------------

    [Guid("9FE185AB-AE3F-5294-AD6E-E6571C871D03")]
    public interface IVsSolution
    {
        /// <summary>
        /// The Guid on this interface, as on the other interfaces and service identities in this
        /// stub, differs from the SDK's identity for the same name. Lookups by GUID therefore match
        /// only among classes built against this stub.
        /// </summary>
        int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum);
        int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy);
        int GetUniqueNameOfProject(IVsHierarchy pHierarchy, out string pbstrUniqueName);
        int GetProjectOfProjref(string pszProjref, out IVsHierarchy ppHierarchy, out string pbstrUpdatedProjref, uint[] rgReason);
        int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie);
        int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile);
        int GenerateNextDefaultProjectName(string pszBaseName, string pszLocation, out string pbstrProjectName);
        int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie);
        int UnadviseSolutionEvents(uint dwCookie);
    }

    [Guid("DD2CDDB5-8D27-56B1-A46E-4B829C60990C")]
    public interface IVsSolutionBuildManager
    {
        int AdviseUpdateSolutionEvents(IVsUpdateSolutionEvents pIVsUpdateSolutionEvents, out uint pdwCookie);
        int UnadviseUpdateSolutionEvents(uint dwCookie);
        int FindActiveProjectCfg(IntPtr pvReserved1, IntPtr pvReserved2, IVsHierarchy pIVsHierarchy_RequestedProject, IVsProjectCfg[] ppIVsProjectCfg_Active);
    }

    [Guid("E11FE2EB-1490-5F06-B25F-AA80EA1FE412")]
    public interface IVsTrackProjectDocuments3
    {
        int HandsOffFiles(uint grfRequiredAccess, int cFiles, string[] rgpszMkDocuments);
    }

    [Guid("08D65AF1-3FEB-591B-8B56-0BDA276267EE")]
    public interface IVsQueryEditQuerySave2
    {
        int QueryEditFiles(uint rgfQueryEdit, int cFiles, string[] rgpszMkDocuments, uint[] rgrgf, object[] rgFileInfo, out uint pfEditVerdict, out uint prgfMoreInfo);
    }

    // ---- shell -------------------------------------------------------------------------------------

    [Guid("EB448CDA-F145-51FF-85F1-C065E2ACFD64")]
    public interface IVsShell
    {
        int GetProperty(int propid, out object pvar);
        int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage);
        int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut);
    }

    public interface IVsPackage
    {
    }

    [Guid("954C3832-D4B9-5A39-ADAE-076098922D3F")]
    public interface IVsUIShell
    {
        int EnableModeless(int fEnable);
        int GetAppName(out string pbstrAppName);
        int GetDialogOwnerHwnd(out IntPtr phwnd);
        int GetErrorInfo(out string pbstrErrText);
    }

    [Guid("8E91CB44-F505-5DBA-A44A-FFCB2A1F384F")]
    public interface IVsUIShell2
    {
        int GetVSSysColorEx(int dwSysColIndex, out uint pdwRGBval);
    }

    [Guid("341395E0-B942-52D0-8C4F-6845B3D46D44")]
    public interface IVsUIShellOpenDocument
    {
        int GetFirstDefaultPreviewer(out string pbstrDefBrowserPath, out int pfIsInternalBrowser, out int pfIsSystemBrowser);
        int OpenStandardPreviewer(uint ospOpenDocPreviewer, string pszURL, uint reserved1, uint reserved2);
        int IsDocumentOpen(IVsUIHierarchy pHierCaller, uint itemidCaller, string pszMkDocument, ref Guid rguidLogicalView, uint grfIDO,
            out IVsUIHierarchy ppHierOpen, uint[] pitemidOpen, out IVsWindowFrame ppWindowFrame, out int pfOpen);
        int OpenDocumentViaProject(string pszMkDocument, ref Guid rguidLogicalView, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP,
            out IVsUIHierarchy ppHier, out uint pitemid, out IVsWindowFrame ppWindowFrame);
        int OpenDocumentViaProjectWithSpecific(string pszMkDocument, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView,
            ref Guid rguidLogicalView, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP, out IVsUIHierarchy ppHier, out uint pitemid,
            out IVsWindowFrame ppWindowFrame);
        /// <summary>Opens a document in the editor and view given (the IDE stand-in's base project opens its items so).</summary>
        int OpenSpecificEditor(uint grfOpenSpecific, string pszMkDocument, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
            string pszOwnerCaption, IVsUIHierarchy pHier, uint itemid, IntPtr punkDocDataExisting,
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider pSPHierContext, out IVsWindowFrame ppWindowFrame);
    }

    public interface IVsWindowFrame
    {
        int Show();
        int GetProperty(int propid, out object pvar);
    }

    [Guid("6F160B24-7704-5530-84F6-34A3653D9632")]
    public interface IVsRunningDocumentTable
    {
        int AdviseRunningDocTableEvents(IVsRunningDocTableEvents pSink, out uint pdwCookie);
        int UnadviseRunningDocTableEvents(uint dwCookie);
        int GetRunningDocumentsEnum(out IEnumRunningDocuments ppenum);
        int GetDocumentInfo(uint docCookie, out uint pgrfRDTFlags, out uint pdwReadLocks, out uint pdwEditLocks, out string pbstrMkDocument,
            out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData);
        int FindAndLockDocument(uint dwRDTLockType, string pszMkDocument, out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData,
            out uint pdwCookie);
    }

    public interface IEnumRunningDocuments
    {
        int Next(uint celt, uint[] rgelt, out uint pceltFetched);
    }

    [Guid("8BD18477-7671-585F-A7B8-9C7CF200623B")]
    public interface IVsMonitorSelection
    {
        int AdviseSelectionEvents(IVsSelectionEvents pSink, out uint pdwCookie);
        int UnadviseSelectionEvents(uint dwCookie);
        int GetCmdUIContextCookie(ref Guid rguidCmdUI, out uint pdwCmdUICookie);
        int SetCmdUIContext(uint dwCmdUICookie, int fActive);
        int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC);
        int GetCurrentElementValue(uint elementid, out object pvarValue);
    }

    public interface IVsMultiItemSelect
    {
        int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy);
        int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel);
    }

    [Guid("A1A85CEF-E3C0-5A02-B4E5-67A1E41E3F0E")]
    public interface IVsDebugger
    {
        int GetMode(DBGMODE[] pdbgmode);
        int AdviseDebuggerEvents(IVsDebuggerEvents pSink, out uint pdwCookie);
        int UnadviseDebuggerEvents(uint dwCookie);
    }

    [Guid("420B7B98-4B29-586E-B73E-084D0FF22747")]
    public interface IVsDebugger2
    {
        /// <summary>pDebugTargets points at DebugTargetCount VsDebugTargetInfo2 structures, back to back.</summary>
        int LaunchDebugTargets2(uint DebugTargetCount, IntPtr pDebugTargets);
    }

    [Guid("38D3970A-95EE-5E66-B8F8-FCCF3671D274")]
    public interface IVsStrongNameKeys
    {
        int ChangePassword(string pszKeyFile, string pszOldPassword, string pszNewPassword);
        int CreateKeyFile(string pszKeyFile, string pszPassword);
    }

    [Guid("0E149051-A3F4-57BC-81D0-632EC3B96021")]
    public interface IVsResourceManager
    {
        int LoadResourceIcon(ref Guid guidPackage, uint culture, string pszResourceName, int cx, int cy, out IntPtr hicon);
    }

    [Guid("B498D2D0-7844-5C55-932E-3279D2CF8516")]
    public interface IVsHelpSystem
    {
        int ALinkSearch(string pszALink, IntPtr dwFlags, IntPtr dwReserved);
    }

    [Guid("FFE2C7F6-A4BE-5CFD-B464-357897D4C5B8")]
    public interface IUIHostLocale
    {
    }

    [Guid("76BC720B-9C32-5177-8A6D-49BA36E4F27B")]
    public interface IUIHostLocale2
    {
        int GetUILocale(out uint plcid);
        int GetDialogFont(UIDLGLOGFONT[] pLOGFONT);
    }

    [Guid("450CE3DD-B8A6-5B48-A0C1-9E23B38D0E18")]
    public interface ILocalRegistry
    {
        int CreateInstance(Guid clsid, object punkOuter, ref Guid riid, uint dwFlags, out IntPtr ppvObj);
    }

    [Guid("EE4BE95D-C578-52BE-978E-7E41DBDFD118")]
    public interface ILocalRegistry2
    {
        int GetLocalRegistryRoot(out string pbstrRoot);
    }

    // ---- service identities (asked for with GetService / GetServiceAsync<TInterface, TService>) ----

    [Guid("DEF4D56D-998A-57A3-B3B3-44D2E2BCD857")]
    public interface SVsUIShell
    {
    }

    [Guid("76F53166-1FB3-52BD-8108-48B044935546")]
    public interface SVsStrongNameKeys
    {
    }

    [Guid("A7190B34-5A37-5FD0-B507-F85E9684568D")]
    public interface SVsTrackProjectDocuments
    {
    }

    [Guid("97C1AE29-2039-58A3-B6E6-FE0D1CBE10C9")]
    public interface SVsQueryEditQuerySave
    {
    }

    [Guid("C847FBBD-DDAA-5EA8-8243-0A3DC1D5E809")]
    public interface SVsResourceManager
    {
    }

    [Guid("43D0D874-C0E2-5F74-B7DE-53E775951F4D")]
    public interface SVsHelpService
    {
    }

    [Guid("AA4151E2-8FE3-58DF-BCF1-A2C53132D81A")]
    public interface SVsGeneralOutputWindowPane
    {
    }

    [Guid("CC049E67-C3E7-5C50-9246-B0BC406CCF42")]
    public interface SAsyncServiceProvider
    {
    }

    // ---- enums -------------------------------------------------------------------------------------
    // Values that several enums share in one switch (the hierarchy property ids) are kept distinct.

    public enum __VSHPROPID
    {
        /// <summary>
        /// Only Parent, FirstChild and NextSibling carry the SDK's values, -1000 to -1002. From
        /// FirstVisibleChild on, this enum numbers the ids in sequence, unlike the SDK, which gives
        /// Name, SaveName and the rest other values. Raw property ids kept or exchanged outside
        /// this stub will not match.
        /// </summary>
        VSHPROPID_Parent = -1000,
        VSHPROPID_FirstChild = -1001,
        VSHPROPID_NextSibling = -1002,
        VSHPROPID_FirstVisibleChild = -1003,
        VSHPROPID_NextVisibleSibling = -1004,
        VSHPROPID_Name = -1005,
        VSHPROPID_EditLabel = -1006,
        VSHPROPID_TypeGuid = -1007,
        VSHPROPID_IconImgList = -1008,
        VSHPROPID_IconIndex = -1009,
        VSHPROPID_OpenFolderIconIndex = -1010,
        VSHPROPID_ExtObject = -1011,
        VSHPROPID_BrowseObject = -1012,
        VSHPROPID_ParentHierarchy = -1013,
        VSHPROPID_ProjectDir = -1014,
        VSHPROPID_ProjectIDGuid = -1015,
        VSHPROPID_IsNonMemberItem = -1016,
        VSHPROPID_ItemSubType = -1017,
        VSHPROPID_SaveName = -1030,
    }

    public enum __VSHPROPID2
    {
        VSHPROPID_BrowseObjectCATID = -1100,
        VSHPROPID_CfgBrowseObjectCATID = -1101,
        VSHPROPID_ExtObjectCATID = -1102,
        VSHPROPID_AddItemTemplatesGuid = -1103,
        VSHPROPID_PropertyPagesCLSIDList = -1104,
        VSHPROPID_CfgPropertyPagesCLSIDList = -1105,
        VSHPROPID_PriorityPropertyPagesCLSIDList = -1106,
        VSHPROPID_IsLinkFile = -1107,
    }

    public enum __VSHPROPID3
    {
        VSHPROPID_ServiceReferenceSupported = -1200,
        VSHPROPID_WebReferenceSupported = -1201,
    }

    public enum __VSHPROPID4
    {
        VSHPROPID_TargetFrameworkMoniker = -1300,
        VSHPROPID_SupportsAspNetIntegration = -1301,
    }

    public enum __VSSPROPID
    {
        VSSPROPID_InstallDirectory = -1400,
        VSSPROPID_IsInCommandLineMode = -1401,
    }

    public enum __VSFPROPID
    {
        VSFPROPID_Hierarchy = -1500,
        VSFPROPID_ItemID = -1501,
    }

    // The launch flags of the four enums are OR-ed together into one value, so each is its own bit.
    public enum __VSDBGLAUNCHFLAGS
    {
        DBGLAUNCH_NoDebug = 0x1,
        DBGLAUNCH_AttachToRunningProc = 0x2,
    }

    public enum __VSDBGLAUNCHFLAGS2
    {
        DBGLAUNCH_DebugUWP = 0x4,
    }

    public enum __VSDBGLAUNCHFLAGS3
    {
        DBGLAUNCH_InProcDebugger = 0x8,
    }

    public enum __VSDBGLAUNCHFLAGS4
    {
        DBGLAUNCH_DebugOnWeb = 0x10,
    }

    public enum DEBUG_LAUNCH_OPERATION
    {
        DLO_CreateProcess = 0,
        DLO_AlreadyRunning = 1,
        DLO_UrlOnWeb = 2,
    }

    public enum DBGMODE
    {
        DBGMODE_Design = 0,
        DBGMODE_EncMask = 0x10000000,
    }

    public enum VSDOCUMENTPRIORITY
    {
        DP_CanAddAsExternal = 1,
        DP_Standard = 2,
    }

    public enum __VSENUMPROJFLAGS
    {
        EPF_LOADEDINSOLUTION = 0x1,
        EPF_UNLOADEDINSOLUTION = 0x2,
    }

    public enum VSSOLNBUILDUPDATEFLAGS
    {
        SBF_OPERATION_BUILD = 0x1,
    }

    public enum __VSSYSCOLOREX3
    {
    }

    public enum __VSSLNSAVEOPTIONS
    {
        SLNSAVEOPT_ForceSave = 0x4,
    }

    public enum __VSDELETEITEMOPERATION
    {
        DELITEMOP_DeleteFromStorage = 1,
        DELITEMOP_RemoveFromProject = 2,
    }

    public enum __VSSPECIFICEDITORFLAGS
    {
        VSSPECIFICEDITOR_DoOpen = 0x1,
    }

    public enum __VSIDOFLAGS
    {
        IDO_IgnoreLogicalView = 0x1,
    }

    public enum _VSRDTFLAGS
    {
        RDT_NoLock = 0,
    }

    public enum __UPGRADELOGMESSAGESEVERITY
    {
        UPGLM_INFORMATIONAL = 0,
    }

    public enum __HANDSOFFMODE
    {
        HANDSOFFMODE_AllAccess = 0x3,
    }

    public enum _PersistStorageType
    {
        PST_PROJECT_FILE = 1,
        PST_USER_FILE = 2,
    }

    // ---- structs -----------------------------------------------------------------------------------

    /// <summary>
    /// One debug target; DebugCfg packs these into unmanaged memory with Marshal.StructureToPtr. The strings are wide
    /// C strings (Mono cannot marshal BSTR fields of a structure).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VsDebugTargetInfo2
    {
        /// <summary>
        /// This stub leaves out fields of the SDK structure, such as bstrRemoteMachine and bstrEnv,
        /// and orders the rest its own way. Its Marshal.SizeOf size, and so cbSize and the spacing
        /// of targets passed to LaunchDebugTargets2, hold only within this stub.
        /// </summary>
        public uint cbSize;
        public uint dlo;
        public uint LaunchFlags;
        [MarshalAs(UnmanagedType.LPWStr)] public string bstrExe;
        [MarshalAs(UnmanagedType.LPWStr)] public string bstrArg;
        [MarshalAs(UnmanagedType.LPWStr)] public string bstrCurDir;
        [MarshalAs(UnmanagedType.LPWStr)] public string bstrOptions;
        public uint dwProcessId;
        public Guid guidLaunchDebugEngine;
        public uint dwDebugEngineCount;
        public IntPtr pDebugEngines;
        public Guid guidPortSupplier;
    }

    public struct VSITEMSELECTION
    {
        public uint itemid;
        public IVsHierarchy pHier;
    }

    public struct UIDLGLOGFONT
    {
        public int lfHeight;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public ushort[] lfFaceName;
    }

    public struct ERRORINFO
    {
    }

    // ---- project flavoring and registration (used by the Shell and Shell.Flavor stand-ins) -------

    public interface IVsProjectFactory
    {
    }

    public interface IVsAggregatableProjectFactory
    {
        int PreCreateForOuter(IntPtr outerProjectIUnknown, out IntPtr projectIUnknown);
    }

    public interface IVsAggregatableProject
    {
        int SetInnerProject(IntPtr punkInnerIUnknown);
        int InitializeForOuter(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled);
        int OnAggregationComplete();
        int GetAggregateProjectTypeGuids(out string pbstrProjTypeGuids);
        int SetAggregateProjectTypeGuids(string lpstrProjTypeGuids);
    }

    [Guid("41C83762-7B5E-5603-BE89-52BCE0EACDB0")]
    public interface IVsRegisterProjectTypes
    {
        int RegisterProjectType(ref Guid rguidProjType, IVsProjectFactory pVsPF, out uint pdwCookie);
        int UnregisterProjectType(uint dwCookie);
    }

    [Guid("7B0FA60E-C62C-5BBB-8F14-862B1A013F05")]
    public interface SVsRegisterProjectTypes
    {
    }

    public interface IVsTrackProjectDocuments2
    {
        int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 pEventSink, out uint pdwCookie);
        int UnadviseTrackProjectDocumentsEvents(uint dwCookie);
        int OnAfterAddFilesEx(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSADDFILEFLAGS[] rgFlags);
    }

    public interface IVsTrackProjectDocumentsEvents2
    {
        int OnQueryAddFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags, VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults);
        int OnAfterAddFilesEx(int cProjects, int cFiles, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgpszMkDocuments, VSADDFILEFLAGS[] rgFlags);
        int OnQueryRemoveFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYREMOVEFILEFLAGS[] rgFlags, VSQUERYREMOVEFILERESULTS[] pSummaryResult, VSQUERYREMOVEFILERESULTS[] rgResults);
        int OnQueryRenameFiles(IVsProject pProject, int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEFILEFLAGS[] rgFlags, VSQUERYRENAMEFILERESULTS[] pSummaryResult, VSQUERYRENAMEFILERESULTS[] rgResults);
    }

    public enum VSADDFILEFLAGS
    {
        VSADDFILEFLAGS_NoFlags = 0,
    }
}
