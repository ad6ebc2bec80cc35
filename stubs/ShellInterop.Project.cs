// Stand-in for the IDE's SDK: the Microsoft.VisualStudio.Shell.Interop interfaces that own classes of src/
// implement (the flavored project, its configuration objects, the factory, the solution-event sink, the
// output-group wrapper), with the enums and types of their signatures. Members: those src/ implements or calls.
using System;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Shell.Interop
{
    // ---- SLProject ----

    public interface IVsProjectFlavorCfgProvider
    {
        int CreateProjectFlavorCfg(IVsCfg pBaseProjectCfg, out IVsProjectFlavorCfg ppFlavorCfg);
    }

    public interface IPersistXMLFragment
    {
        int InitNew(ref Guid guidFlavor, uint storage);
        int IsFragmentDirty(uint storage, out int pfDirty);
        int Load(ref Guid guidFlavor, uint storage, string pszXMLFragment);
        int Save(ref Guid guidFlavor, uint storage, out string pbstrXMLFragment, int fClearDirty);
    }

    public interface IVsSelectionEvents
    {
        int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld,
                               IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew);
        int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive);
        int OnElementValueChanged(uint elementid, object oldValue, object newValue);
    }

    /// <summary>
    /// Empty in this stub; the SDK's ISelectionContainer declares CountObjects, GetObjects and
    /// SelectObjects.
    /// </summary>
    public interface ISelectionContainer
    {
    }

    public interface IVsPersistHierarchyItem
    {
        int IsItemDirty(uint itemid, IntPtr docData, out int isDirty);
        int SaveItem(VSSAVEFLAGS saveFlags, string document, uint itemid, IntPtr docData, out int isCanceled);
    }

    /// <summary>
    /// Only one member here; the SDK's enum also names VSSAVE_Save, VSSAVE_SaveCopyAs and
    /// VSSAVE_SilentSave.
    /// </summary>
    public enum VSSAVEFLAGS
    {
        VSSAVE_SaveAs = 1,
    }

    public interface IVsHierarchyDropDataSource
    {
        int GetDropInfo(out uint OKEffects, out OleInterop.IDataObject dataObject, out IDropSource dropSource);
        int OnDropNotify(int dropped, uint effects);
    }

    /// <summary>
    /// Empty and in Shell.Interop here; the SDK's IVsHierarchyDropDataSource hands out the OLE
    /// interop IDropSource, which declares QueryContinueDrag and GiveFeedback.
    /// </summary>
    public interface IDropSource
    {
    }

    public interface IVsRunningDocTableEvents
    {
        int OnBeforeLastDocumentUnlock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining);
        int OnAfterSave(uint docCookie);
        int OnAfterFirstDocumentLock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining);
        int OnAfterAttributeChange(uint docCookie, uint attribs);
        int OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame);
        int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame);
    }

    public interface IVsRunningDocTableEvents2
    {
        int OnBeforeLastDocumentUnlock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining);
        int OnAfterSave(uint docCookie);
        int OnAfterFirstDocumentLock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining);
        int OnAfterAttributeChange(uint docCookie, uint grfAttribs);
        int OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame);
        int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame);
        int OnAfterAttributeChangeEx(uint docCookie, uint attribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld,
                                     IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew);
    }

    public interface IVsRunningDocTableEvents3
    {
        int OnBeforeLastDocumentUnlock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining);
        int OnAfterSave(uint docCookie);
        int OnAfterFirstDocumentLock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining);
        int OnAfterAttributeChange(uint docCookie, uint grfAttribs);
        int OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame);
        int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame);
        int OnAfterAttributeChangeEx(uint docCookie, uint attribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld,
                                     IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew);
        int OnBeforeSave(uint docCookie);
    }

    public interface IVsProjectUpgrade
    {
        int UpgradeProject(uint grfUpgradeFlags);
    }

    public interface IVsProject
    {
        int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
                    string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult);
        int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName);
        int GetItemContext(uint itemid, out OleInterop.IServiceProvider ppSP);
        int GetMkDocument(uint itemid, out string pbstrMkDocument);
        int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid);
        int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame);
    }

    public interface IVsProject2
    {
        int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
                    string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult);
        int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName);
        int GetItemContext(uint itemid, out OleInterop.IServiceProvider ppSP);
        int GetMkDocument(uint itemid, out string pbstrMkDocument);
        int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid);
        int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame);
        int RemoveItem(uint dwReserved, uint itemid, out int pfResult);
        int ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
                       IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame);
    }

    public interface IVsProject3
    {
        int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
                    string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult);
        int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName);
        int GetItemContext(uint itemid, out OleInterop.IServiceProvider ppSP);
        int GetMkDocument(uint itemid, out string pbstrMkDocument);
        int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid);
        int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame);
        int RemoveItem(uint dwReserved, uint itemid, out int pfResult);
        int ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
                       IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame);
        int AddItemWithSpecific(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
                                string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, uint grfEditorFlags, ref Guid rguidEditorType,
                                string pszPhysicalView, ref Guid rguidLogicalView, VSADDRESULT[] pResult);
        int OpenItemWithSpecific(uint itemid, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView,
                                 ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame);
        int TransferItem(string pszMkDocumentOld, string pszMkDocumentNew, IVsWindowFrame punkWindowFrame);
    }

    /// <summary>
    /// The SDK's enum also names VSADDITEMOP_RUNWIZARD, which is absent here.
    /// </summary>
    public enum VSADDITEMOPERATION
    {
        VSADDITEMOP_OPENFILE = 1,
        VSADDITEMOP_CLONEFILE = 2,
        VSADDITEMOP_LINKTOFILE = 3,
    }

    /// <summary>
    /// The SDK's enum also names ADDRESULT_Cancel, which is absent here.
    /// </summary>
    public enum VSADDRESULT
    {
        ADDRESULT_Failure = 0,
        ADDRESULT_Success = 1,
    }

    public interface IVsUpdateSolutionEvents
    {
        int UpdateSolution_Begin(ref int fCancelUpdate);
        int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand);
        int UpdateSolution_StartUpdate(ref int fCancelUpdate);
        int UpdateSolution_Cancel();
        int OnActiveProjectCfgChange(IVsHierarchy hier);
    }

    public interface IVsUpdateSolutionEvents2 : IVsUpdateSolutionEvents
    {
        int UpdateProjectCfg_Begin(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, ref int pfCancel);
        int UpdateProjectCfg_Done(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, int fSuccess, int fCancel);
    }

    public interface IVsFilterAddProjectItemDlg
    {
        int FilterTreeItemByLocalizedName(ref Guid rguidProjectItemTemplates, string pszLocalizedName, out int pfFilter);
        int FilterTreeItemByTemplateDir(ref Guid rguidProjectItemTemplates, string pszTemplateDir, out int pfFilter);
        int FilterListItemByLocalizedName(ref Guid rguidProjectItemTemplates, string pszLocalizedName, out int pfFilter);
        int FilterListItemByTemplateFile(ref Guid rguidProjectItemTemplates, string pszTemplateFile, out int pfFilter);
    }

    /// <summary>
    /// The SDK's interface also declares OnQueryAddFilesEx, HandsOffFiles and HandsOnFiles; this
    /// stub has only the batch calls.
    /// </summary>
    public interface IVsTrackProjectDocumentsEvents3
    {
        int OnBeginQueryBatch();
        int OnCancelQueryBatch();
        int OnEndQueryBatch(out int pfActionOK);
    }

    // The query flags and results of the flavor's OnQueryAddFiles/OnQueryRemoveFiles/OnQueryRenameFiles.
    public enum VSQUERYADDFILEFLAGS
    {
    }

    /// <summary>
    /// This enum and the query enums beside it declare no members in this stub, while the SDK's
    /// name their flags and results, such as VSQUERYADDFILERESULTS_AddOK and
    /// VSQUERYADDFILERESULTS_AddNotOK; only the default 0 can be named here.
    /// </summary>
    public enum VSQUERYADDFILERESULTS
    {
    }

    public enum VSQUERYREMOVEFILEFLAGS
    {
    }

    public enum VSQUERYREMOVEFILERESULTS
    {
    }

    public enum VSQUERYRENAMEFILEFLAGS
    {
    }

    public enum VSQUERYRENAMEFILERESULTS
    {
    }

    /// <summary>
    /// Empty here; the SDK's IVsCfgProviderEvents declares the notifications for added, deleted and
    /// renamed configuration names and for added and deleted platform names.
    /// </summary>
    public interface IVsCfgProviderEvents
    {
    }

    /// <summary>
    /// Empty here; the SDK's IVsDebuggerEvents declares OnModeChange.
    /// </summary>
    public interface IVsDebuggerEvents
    {
    }

    /// <summary>
    /// Only GetCurFile here; the SDK's IPersistFileFormat also declares IsDirty, InitNew, Load,
    /// Save, SaveCompleted, GetFormatList and the inherited GetClassID.
    /// </summary>
    public interface IPersistFileFormat
    {
        int GetCurFile(out string ppszFilename, out uint pnFormatIndex);
    }

    public interface IVsAsynchOpenFromSccProjectEvents
    {
    }

    /// <summary>
    /// Empty here; the SDK's IVsProjectSpecialFiles declares GetFile.
    /// </summary>
    public interface IVsProjectSpecialFiles
    {
    }

    public interface IVsProjectFlavorReferences
    {
    }

    /// <summary>
    /// Empty here; the SDK's IVsComponentUser declares AddComponent.
    /// </summary>
    public interface IVsComponentUser
    {
    }

    public interface IVsProjectFlavorReferenceManager
    {
    }

    public interface IVsReferenceManagerUser
    {
    }

    // ---- DebugCfg ----

    public interface IVsProjectFlavorCfg
    {
        int get_CfgType(ref Guid iidCfg, out IntPtr ppCfg);
        int Close();
    }

    // The configuration interfaces that a flavor configuration serves by IID (get_CfgType) have GUIDs of their own.
    [System.Runtime.InteropServices.Guid("1A0246B1-C33A-4AFD-AD2F-CFDF606B2BBB")]
    public interface IVsDebuggableProjectCfg
    {
        int get_DisplayName(out string name);
        int get_IsDebugOnly(out int fDebug);
        int get_IsReleaseOnly(out int fRelease);
        int EnumOutputs(out IVsEnumOutputs eo);
        int get_BuildableProjectCfg(out IVsBuildableProjectCfg pb);
        int get_CanonicalName(out string name);
        int get_IsPackaged(out int pkgd);
        int get_IsSpecifyingOutputSupported(out int f);
        int get_Platform(out Guid platform);
        int get_ProjectCfgProvider(out IVsProjectCfgProvider p);
        int get_RootURL(out string root);
        int get_TargetCodePage(out uint target);
        int get_UpdateSequenceNumber(OleInterop.ULARGE_INTEGER[] li);
        int OpenOutput(string name, out IVsOutput output);
        int DebugLaunch(uint grfLaunch);
        int QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch);
    }

    [System.Runtime.InteropServices.Guid("B2BEB0A8-98DD-4D6B-9380-59FCB79DC37D")]
    public interface IVsDebuggableProjectCfg2 : IVsDebuggableProjectCfg
    {
        int OnBeforeDebugLaunch(uint grfLaunch);
    }

    [System.Runtime.InteropServices.Guid("67E537B6-6FD1-45DA-8278-72D73C6D6131")]
    public interface IVsQueryDebuggableProjectCfg
    {
        int QueryDebugTargets(uint grfLaunch, uint cTargets, VsDebugTargetInfo2[] rgDebugTargetInfo, uint[] cActual);
    }

    /// <summary>
    /// Empty here, like IVsOutput, IVsProjectCfgProvider and IVsBuildStatusCallback below, while
    /// the SDK's versions declare enumeration (Next, Skip, Reset, Clone), output properties,
    /// configuration lookup, and the build callbacks BuildBegin, BuildEnd and Tick.
    /// </summary>
    public interface IVsEnumOutputs
    {
    }

    public interface IVsOutput
    {
    }

    public interface IVsProjectCfgProvider
    {
    }

    public interface IVsBuildStatusCallback
    {
    }

    // ---- BuildableProjectCfg ----

    [System.Runtime.InteropServices.Guid("59A42C8A-B24F-4523-A5C4-8B08E1B3C0B2")]
    public interface IVsBuildableProjectCfg
    {
        int AdviseBuildStatusCallback(IVsBuildStatusCallback pIVsBuildStatusCallback, out uint pdwCookie);
        int QueryStartBuild(uint dwOptions, int[] pfSupported, int[] pfReady);
        int QueryStartClean(uint dwOptions, int[] pfSupported, int[] pfReady);
        int QueryStartUpToDateCheck(uint dwOptions, int[] pfSupported, int[] pfReady);
        int QueryStatus(out int pfBuildDone);
        int StartBuild(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions);
        int StartClean(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions);
        int StartUpToDateCheck(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions);
        int Stop(int fSync);
        int UnadviseBuildStatusCallback(uint dwCookie);
        int Wait(uint dwMilliseconds, int fTickWhenMessageQNotEmpty);
        int get_ProjectCfg(out IVsProjectCfg ppIVsProjectCfg);
    }

    // ---- ProjectFlavorCfgOutputGroups, VsOutputGroupWrapper ----

    [System.Runtime.InteropServices.Guid("079209A7-02BB-4630-AA8E-43E5FC3D6F15")]
    public interface IVsProjectFlavorCfgOutputGroups
    {
        int CustomizeOutputGroup(IVsOutputGroup pIn, out IVsOutputGroup pOut);
    }

    /// <summary>
    /// The SDK's IVsOutputGroup also declares get_ProjectCfg and get_DeployDependencies, which are
    /// absent here.
    /// </summary>
    public interface IVsOutputGroup
    {
        int get_CanonicalName(out string pbstrCanonicalName);
        int get_DisplayName(out string pbstrDisplayName);
        int get_Description(out string pbstrDescription);
        int get_KeyOutput(out string pbstrCanonicalName);
        int get_Outputs(uint celt, IVsOutput2[] rgpcfg, uint[] pcActual);
    }

    /// <summary>
    /// The SDK's IVsOutput2 also declares get_Type and get_Property, which are absent here.
    /// </summary>
    public interface IVsOutput2
    {
        int get_CanonicalName(out string pbstrCanonicalName);
        int get_DisplayName(out string pbstrDisplayName);
        int get_DeploySourceURL(out string pbstrDeploySourceURL);
        int get_RootRelativeURL(out string pbstrRelativePath);
    }

    // ---- SLProjectFactory ----

    public interface IVsProjectFlavorUpgradeViaFactory
    {
        int UpgradeProjectFlavor(string pszFileName, IVsUpgradeBuildPropertyStorage pUpgradeBuildPropStg, string pszProjFileXMLFragment,
                                 string pszUserFileXMLFragment, IVsUpgradeLogger pLogger, out int pUpgradeRequired,
                                 string[] pbstrUpgradedProjFileXMLFragment, string[] pbstrUpgradedUserFileXMLFragment,
                                 out Guid pguidNewProjectFactory);
        int UpgradeProjectFlavor_CheckOnly(string pszFileName, IVsUpgradeBuildPropertyStorage pUpgradeBuildPropStg, string pszProjFileXMLFragment,
                                           string pszUserFileXMLFragment, IVsUpgradeLogger pLogger, out int pUpgradeRequired,
                                           out Guid pguidNewProjectFactory);
        int OnUpgradeProjectFlavorCancelled(string pszFileName);
    }

    public interface IVsProjectFlavorUpgradeViaFactory2
    {
        void UpgradeProjectFlavor_CheckOnly(string pszFileName, object obj, string pszProjFileXMLFragment,
                                            string pszUserFileXMLFragment, IVsUpgradeLogger pLogger, out uint pUpgradeRequired,
                                            out Guid pguidNewProjectFactory);
    }

    // ---- ProjectSolutionEvents ----

    public interface IVsSolutionEvents
    {
        int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded);
        int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel);
        int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved);
        int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy);
        int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel);
        int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy);
        int OnAfterOpenSolution(object pUnkReserved, int fNewSolution);
        int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel);
        int OnBeforeCloseSolution(object pUnkReserved);
        int OnAfterCloseSolution(object pUnkReserved);
    }
}
