/*
 * Implements the item and document side of a Silverlight project flavor that wraps an inner
 * project. Most IVsProject, IVsProject2 and IVsProject3 calls go to whichever inner project object
 * is present and return E_NOTIMPL when it is absent. A few paths add their own behaviour: choosing
 * item names without a numeric suffix, switching XAML build tools during upgrade, wrapping drag
 * data with file URLs, filtering the Add Item dialog, and checking files out through the
 * query-edit service. Running document table events are acknowledged with S_OK, and a few of them
 * route to shared private handlers. Many entry points throw unless called on the UI thread, while
 * the async checkout methods switch to the main thread themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;

namespace Microsoft.VisualStudio.Silverlight {
    internal partial class SLProject :
        // base project class
            FlavoredProjectBase,
        // flavored project
            IVsProjectFlavorCfgProvider,
            IPersistXMLFragment,
        // addition to the project guard - IVsSelectionEvents
            IVsSelectionEvents,
        // addition to the hierarchy guard - IVsPersistHierarchyItem
            IVsPersistHierarchyItem,
        // SL-specific interface
            IVsPrivateSLInterface,
        // support for DnD
            IVsHierarchyDropDataSource,
        // support tracking of opened documents
            IVsRunningDocTableEvents,
            IVsRunningDocTableEvents2,
            IVsRunningDocTableEvents3,
            IVsProjectUpgrade,
        // forwarding IVsProject - let someone redefine IVsProject (like WCF)
        // forwarding IVsProject2 - let someone redefine IVsProject2 (like WCF)
        // forwarding IVsProject3
            IVsProject,
            IVsProject2,
            IVsProject3,
        // support for Silverlight project
            IPropertyNotifySink,
        // for extensibility
            IVsUpdateSolutionEvents2,
            IVsUpdateSolutionEvents,
            IVsFilterAddProjectItemDlg,
            IVsTrackProjectDocumentsEvents3,
            IVsCfgProviderEvents,
        // Debugger events
            IVsDebuggerEvents,
        // BVT use
            IPersistFileFormat,
            IPersist,
            IVsAsynchOpenFromSccProjectEvents,
            IVsProjectSpecialFiles,
        // Designer addin API
            IInternalExtenderProvider,
        // For WCF
            IVsProjectFlavorReferences,
            IVsComponentUser,
        // For references
            IVbCompilerHost,
            IVsSilverlightProject,
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider,
            IVsProjectFlavorReferenceManager,
            IVsReferenceManagerUser {

        // well-known IVsProject3 handler
        int IVsProject3.GetMkDocument(uint itemid, out string pbstrMkDocument) {
            // Calls made through IVsProject3 land in these explicit members and are routed to the
            // public method with the same signature. Because the class also lists IVsProject and
            // IVsProject2, that public method serves their callers too, so each behaviour has a
            // single body.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("GetMkDocument");
            return GetMkDocument(itemid, out pbstrMkDocument);
        }

        /// <summary>
        /// Same routing for IVsProject3 callers: the public IsDocumentInProject holds the logic for
        /// every interface version.
        /// </summary>
        int IVsProject3.IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("IsDocumentInProject");
            return IsDocumentInProject(pszMkDocument, out pfFound, pdwPriority, out pitemid);
        }

        /// <summary>
        /// IVsProject3 callers are routed to the public OpenItem, which forwards to the inner
        /// project when there is one.
        /// </summary>
        int IVsProject3.OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OpenItem");
            return OpenItem(itemid, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>
        /// Routed to the public OpenItemWithSpecific, which forwards to the IVsProject3 inner
        /// object rather than the plain IVsProject one.
        /// </summary>
        int IVsProject3.OpenItemWithSpecific(uint itemid, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OpenItemWithSpecific");
            return OpenItemWithSpecific(itemid, grfEditorFlags, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }


        /// <summary>
        /// Routed to the public RemoveItem, which is backed by the IVsProject2 inner object.
        /// </summary>
        int IVsProject3.RemoveItem(uint dwReserved, uint itemid, out int pfResult) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("RemoveItem");
            return RemoveItem(dwReserved, itemid, out pfResult);
        }

        /// <summary>
        /// Routed to the public ReopenItem, which is also backed by the IVsProject2 inner object.
        /// </summary>
        int IVsProject3.ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("ReopenItem");
            return ReopenItem(itemid, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>
        /// Routed to the public TransferItem, which forwards to the IVsProject3 inner object.
        /// </summary>
        int IVsProject3.TransferItem(string pszMkDocumentOld, string pszMkDocumentNew, IVsWindowFrame punkWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("TransferItem");
            return TransferItem(pszMkDocumentOld, pszMkDocumentNew, punkWindowFrame);
        }

        #region IVsProject3 forwarding to _innerVsProject

        /// <summary>
        /// Both outputs are preset to "not found" and VSITEMID_NIL, so a caller gets defined values
        /// together with E_NOTIMPL when no inner project is attached.
        /// </summary>
        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("IsDocumentInProject");
            int rval = NativeMethods.E_NOTIMPL;
            pfFound = 0;
            pitemid = VSConstants.VSITEMID_NIL;

            // When an inner project exists, its HRESULT and outputs replace the defaults
            // completely.
            if (_innerVsProject != null)
                rval = _innerVsProject.IsDocumentInProject(pszMkDocument, out pfFound, pdwPriority, out pitemid);
            return rval;
        }

        /// <summary>
        /// The moniker stays null and E_NOTIMPL is returned unless the inner project supplies both.
        /// </summary>
        public int GetMkDocument(uint itemid, out string pbstrMkDocument) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("GetMkDocument");
            pbstrMkDocument = null;
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject != null)
                rval = _innerVsProject.GetMkDocument(itemid, out pbstrMkDocument);
            return rval;
        }

        /// <summary>
        /// The window frame output is cleared first, so without an inner project the caller sees a
        /// null frame and E_NOTIMPL.
        /// </summary>
        public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OpenItem");
            ppWindowFrame = null;
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject != null)
                rval = _innerVsProject.OpenItem(itemid, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
            return rval;
        }

        /// <summary>
        /// The item's service provider comes only from the inner project; without one, ppSP is
        /// null.
        /// </summary>
        public int GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("GetItemContext");
            int rval = NativeMethods.E_NOTIMPL;
            ppSP = null;

            if (_innerVsProject != null)
                rval = _innerVsProject.GetItemContext(itemid, out ppSP);
            return rval;
        }

        /// <summary>
        /// For extensions that ShouldNotHaveNumericalSuffix accepts, the plain root plus extension
        /// is tried before a suffixed name. The extension is appended directly, so it must carry
        /// its own separator: root "Page" and ext ".xaml" give "Page.xaml".
        /// </summary>
        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("GenerateUniqueItemName");
            pbstrItemName = null;
            int rval = NativeMethods.E_NOTIMPL;

            if (ShouldNotHaveNumericalSuffix(pszExt)) {
                // The name is checked among the children of the target location itemidLoc, not
                // across the whole project.
                VsHierarchyItem item = new VsHierarchyItem(itemidLoc, _innerVsHierarchy);
                string name = pszSuggestedRoot + pszExt;
                ProjectItems projectItems = item.ProjectItems();
                ProjectItem existingItem = null;
                try {
                    existingItem = projectItems.Item(name);
                } catch {
                    // Project.Item(name) throws an exception when the item
                    // is not found. In that case, this code just continues
                    // since existingItem will remain null.
                }
                // A free name is returned at once with S_OK. A taken name falls through, so the
                // inner project picks a unique, possibly suffixed, name instead.
                if (existingItem == null) {
                    pbstrItemName = name;
                    return NativeMethods.S_OK;
                }
            }

            // Also reached for every extension that does not qualify, leaving the whole naming
            // decision to the inner project.
            if (_innerVsProject != null)
                rval = _innerVsProject.GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
            return rval;
        }

        /// <summary>
        /// AddItem is a pure pass-through; dialogs, copying and pResult are all left to the inner
        /// project.
        /// </summary>
        public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("AddItem");
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject != null)
                rval = _innerVsProject.AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
            return rval;
        }

        #endregion

        #region IVsProject2 forwarding to _innerVsProject2

        /// <summary>
        /// pfResult starts at 0 (not removed), and it stays 0 with E_NOTIMPL when the IVsProject2
        /// inner object is missing.
        /// </summary>
        public int RemoveItem(uint dwReserved, uint itemid, out int pfResult) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("RemoveItem");
            pfResult = 0;
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject2 != null)
                rval = _innerVsProject2.RemoveItem(dwReserved, itemid, out pfResult);
            return rval;
        }

        /// <summary>
        /// Reopening with another editor depends on the IVsProject2 inner object; without it, the
        /// frame is null.
        /// </summary>
        public int ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("ReopenItem");
            ppWindowFrame = null;
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject2 != null)
                rval = _innerVsProject2.ReopenItem(itemid, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
            return rval;
        }

        #endregion

        #region IVsProject3 forwarding to _innerVsProject3

        /// <summary>
        /// Adding with a specific editor needs the IVsProject3 inner object, which is tracked
        /// separately from the IVsProject one.
        /// </summary>
        public int AddItemWithSpecific(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, VSADDRESULT[] pResult) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("AddItemWithSpecific");
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject3 != null)
                rval = _innerVsProject3.AddItemWithSpecific(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, grfEditorFlags, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, pResult);
            return rval;
        }

        /// <summary>
        /// Uses the IVsProject3 inner object, so it can return E_NOTIMPL even when the plain
        /// IVsProject inner object exists.
        /// </summary>
        public int OpenItemWithSpecific(uint itemid, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OpenItemWithSpecific");
            ppWindowFrame = null;
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject3 != null)
                rval = _innerVsProject3.OpenItemWithSpecific(itemid, grfEditorFlags, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
            return rval;
        }

        /// <summary>
        /// Moving an open document between monikers and frames is left entirely to the IVsProject3
        /// inner object.
        /// </summary>
        public int TransferItem(string pszMkDocumentOld, string pszMkDocumentNew, IVsWindowFrame punkWindowFrame) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("TransferItem");
            int rval = NativeMethods.E_NOTIMPL;

            if (_innerVsProject3 != null)
                rval = _innerVsProject3.TransferItem(pszMkDocumentOld, pszMkDocumentNew, punkWindowFrame);
            return rval;
        }
        #endregion

        /// <summary>
        /// IVsProjectUpgrade implementation. During upgrade, we update all XAML files for Silverlight
        /// projects to use the normal local compiler - since markup compiler is not supported for SL.
        /// </summary>
        public int UpgradeProject(uint grfUpgradeFlags) {
            // rval starts as S_OK. So when the inner project does not implement IVsProjectUpgrade,
            // the XAML pass still runs if the factory has recorded this project file as upgraded.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("UpgradeProject");
            int rval = NativeMethods.S_OK;

            // first call the inner project's Uprade code
            if (_innerVsProject is IVsProjectUpgrade upgradeProject)
                rval = upgradeProject.UpgradeProject(grfUpgradeFlags);
            // upgrade the XAML files only on a successful upgrade
            if (NativeMethods.Succeeded(rval) && _factory.WasProjectUpgraded(ProjectFile)) {
                // The factory's record for this project file is cleared before the walk over the
                // hierarchy starts.
                _factory.RemoveProjectFromUpgradeList(ProjectFile);
                // The walk starts at this project's own root and visits every item depth first.
                // Each item is handed to DoUpgradeOfXamlFiles with a null caller object.
                VsHierarchyItem root = new VsHierarchyItem((IVsHierarchy)this);
                root.WalkDepthFirst(true, new VsHierarchyItem.ProcessItemDelegate(DoUpgradeOfXamlFiles), null);
            }
            return rval;
        }

        /// <summary>
        /// Used to walk the project and upgrade all of the XAML files: pages and application definitions
        /// that are still built with MarkupCompilePass1 are switched to the regular compile step.
        /// </summary>
        internal int DoUpgradeOfXamlFiles(VsHierarchyItem item, object callerObject, out object newCallerObject) {
            // The return value steers the walk. Project-member folders return S_OK, while files
            // and non-member folders return S_FALSE. A file returns S_FALSE whether or not it was
            // changed.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("DoUpgradeOfXamlFiles");
            int rval = VSConstants.S_FALSE;
            newCallerObject = null;

            if (item.IsFolder) {
                // Folders that belong to the project are walked into
                if (item.IsMemberItem)
                    rval = NativeMethods.S_OK;
            } else if (item.IsFile) {
                string strName = item.Name;

                // Only process XAML files
                if (item.IsMemberItem && SupportsExpressionBlend(strName)) {
                    // Exceptions from DTE property access are swallowed, so the item is left as it
                    // was and the walk goes on with S_FALSE.
                    try {
                        ProjectItem projectItem = item.ProjectItem;
                        // Files with no DTE project item are skipped.
                        if (projectItem == null)
                            return rval;

                        // A missing ItemType property is treated as an empty string, which fails
                        // the next check, so the file is left alone.
                        Property prop = projectItem.Properties.Item("ItemType");
                        string itemType = prop != null ? (string)prop.Value : "";

                        // Only these two item types are touched; for example, a XAML file with
                        // ItemType "Resource" keeps whatever CustomTool it has.
                        if (itemType != "Page" && itemType != "ApplicationDefinition")
                            return rval;

                        // Upgrade
                        prop = projectItem.Properties.Item("CustomTool");
                        if (prop == null)
                            return rval;
                        // The comparison is exact and case-sensitive. A CustomTool of
                        // "MSBuild:MarkupCompilePass1" becomes "MSBuild:Compile", and any other
                        // value, including an empty one, is kept.
                        if ((string)prop.Value != "MSBuild:MarkupCompilePass1")
                            return rval;
                        prop.Value = "MSBuild:Compile";
                    } catch {
                    }
                }
            }
            return rval;
        }
        #region IVsHierarchyDropDataSource forwarding to _innerVsProject

        /// <summary>
        /// IVsHierarchyDropDataSource implementation - Silverlight project acts as data source when DndDataObject is being built
        /// </summary>
        int IVsHierarchyDropDataSource.GetDropInfo(out uint OKEffects, out IDataObject dataObject, out Microsoft.VisualStudio.Shell.Interop.IDropSource dropSource) {
            // The inner drop source supplies the allowed effects, the drop source and the Shell's
            // data object. This project only decides which data object goes back to the caller.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("GetDropInfo");
            dataObject = null;
            int returnValue = _innerVsHierarchyDropDataSource.GetDropInfo(out OKEffects, out IDataObject orgDataObject, out dropSource);

            List<string> urlCollection = new List<string>();
            string firstURL = null;
            string firstItemCaption = null;
            ArrayList list = new ArrayList();
            // Selected nodes that are not VsHierarchyItem instances are skipped and add no URL.
            GetSelectedNodes(ref list);
            if (list.Count > 0) {
                foreach (object item in list) {
                    if (item is VsHierarchyItem vsHierarchyItem) {
                        string url = null;
                        string normalizedPath = vsHierarchyItem.FullPath();
                        url = "file:///" + normalizedPath;

                        urlCollection.Add(url);

                        // The URL is never null here, so the first hierarchy item in selection
                        // order supplies both the first URL and the caption.
                        if (string.IsNullOrEmpty(firstURL) && url != null) {
                            firstURL = url;
                            firstItemCaption = vsHierarchyItem.Name;
                        }
                    }
                }
            }

            // If the inner source gives no data object, dataObject stays null even when URLs were
            // collected.
            if (orgDataObject != null) {
                if (urlCollection.Count > 0) {
                    // The wrapper carries the original Shell data object along with the URL list,
                    // the first URL and its caption.
                    dataObject = new OleDataObject(new MultiURLDataObject(orgDataObject, urlCollection.ToArray(), firstURL, firstItemCaption));
                } else {
                    // Hand back the Shell's data object unchanged
                    dataObject = orgDataObject;
                }
            }

            // The HRESULT is always the inner source's, whether or not the data object was
            // wrapped.
            return returnValue;
        }

        /// <summary>
        /// The drop result and effects are passed to the inner source unchanged.
        /// </summary>
        int IVsHierarchyDropDataSource.OnDropNotify(int dropped, uint effects) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OnDropNotify");
            return _innerVsHierarchyDropDataSource.OnDropNotify(dropped, effects);
        }

        #endregion

        #region IVsRunningDocTableEvents, IVsRunningDocTableEvents2 and IVsRunningDocTableEvents3 methods

        /// <summary>
        /// Events with no project-specific handling return S_OK. Save, window-show and extended
        /// attribute-change events from all three RDT interfaces go to shared private handlers, so
        /// one change covers every version.
        /// </summary>
        int IVsRunningDocTableEvents.OnBeforeLastDocumentUnlock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Shares OnAfterSave with the IVsRunningDocTableEvents2 and 3 versions.
        /// </summary>
        int IVsRunningDocTableEvents.OnAfterSave(uint docCookie) {
            return OnAfterSave(docCookie);
        }

        /// <summary>
        /// Lock and unlock notifications are acknowledged without tracking any lock counts.
        /// </summary>
        int IVsRunningDocTableEvents.OnAfterFirstDocumentLock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining) {
            return NativeMethods.S_OK;
        }

        int IVsRunningDocTableEvents.OnAfterAttributeChange(uint docCookie, uint attribs) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Shares OnBeforeDocumentWindowShow with the other two interface versions.
        /// </summary>
        int IVsRunningDocTableEvents.OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame) {
            return OnBeforeDocumentWindowShow(docCookie, firstShow, pFrame);
        }

        int IVsRunningDocTableEvents.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame) {
            return NativeMethods.S_OK;
        }

        int IVsRunningDocTableEvents2.OnBeforeLastDocumentUnlock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Same shared save handler as in the first interface version.
        /// </summary>
        int IVsRunningDocTableEvents2.OnAfterSave(uint docCookie) {
            return OnAfterSave(docCookie);
        }

        int IVsRunningDocTableEvents2.OnAfterFirstDocumentLock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining) {
            return NativeMethods.S_OK;
        }

        int IVsRunningDocTableEvents2.OnAfterAttributeChange(uint docCookie, uint grfAttribs) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Same shared window-show handler as in the first interface version.
        /// </summary>
        int IVsRunningDocTableEvents2.OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame) {
            return OnBeforeDocumentWindowShow(docCookie, firstShow, pFrame);
        }

        int IVsRunningDocTableEvents2.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Rename and re-parent notifications from version 2 go to the handler that version 3 also
        /// uses.
        /// </summary>
        int IVsRunningDocTableEvents2.OnAfterAttributeChangeEx(uint docCookie, uint attribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew) {
            return OnAfterAttributeChangeEx(docCookie, attribs, pHierOld, itemidOld, pszMkDocumentOld, pHierNew, itemidNew, pszMkDocumentNew);
        }

        int IVsRunningDocTableEvents3.OnBeforeLastDocumentUnlock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Version 3 save notification, sent to the shared after-save handler.
        /// </summary>
        int IVsRunningDocTableEvents3.OnAfterSave(uint docCookie) {
            return OnAfterSave(docCookie);
        }

        int IVsRunningDocTableEvents3.OnAfterFirstDocumentLock(uint docCookie, uint lockType, uint readLocksRemaining, uint editLocksRemaining) {
            return NativeMethods.S_OK;
        }

        int IVsRunningDocTableEvents3.OnAfterAttributeChange(uint docCookie, uint grfAttribs) {
            return NativeMethods.S_OK;
        }

        int IVsRunningDocTableEvents3.OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame) {
            return OnBeforeDocumentWindowShow(docCookie, firstShow, pFrame);
        }

        int IVsRunningDocTableEvents3.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Same shared attribute-change handler as in version 2.
        /// </summary>
        int IVsRunningDocTableEvents3.OnAfterAttributeChangeEx(uint docCookie, uint attribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew) {
            return OnAfterAttributeChangeEx(docCookie, attribs, pHierOld, itemidOld, pszMkDocumentOld, pHierNew, itemidNew, pszMkDocumentNew);
        }

        /// <summary>
        /// OnBeforeSave exists only on version 3, so only this interface reaches its handler.
        /// </summary>
        int IVsRunningDocTableEvents3.OnBeforeSave(uint docCookie) {
            return OnBeforeSave(docCookie);
        }

        // Save notification handler. Put special case code here...
        private int OnBeforeSave(uint docCookie) {
            // Acknowledges the save without changing anything; the save goes ahead.
            return NativeMethods.S_OK;
        }

        // Save notification handler. Put special case code here...
        private int OnAfterSave(uint docCookie) {
            // No per-document work is done after saving.
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Gets the old and new hierarchy, item id and moniker of a document whose attributes
        /// changed, and acknowledges with S_OK without acting.
        /// </summary>
        private int OnAfterAttributeChangeEx(uint docCookie, uint attribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew) {
            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Can be called from document table events - to override default behavior - based on the type of the file
        /// </summary>
        private int OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame pFrame) {
            // Returning S_OK lets the window be shown with default behaviour for every file type.
            return NativeMethods.S_OK;
        }
        /// <summary>
        /// Outputs default to null, null and 0. These defaults are also the result when the running
        /// document table reference _rdt is null.
        /// </summary>
        private void GetDocumentInfo(uint docCookie, out string moniker, out IVsHierarchy hierarchy, out uint itemid) {
            // We need to use this method to prevent lifetime issues.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("GetDocumentInfo");
            moniker = null;
            hierarchy = null;
            itemid = 0;
            if (_rdt != null) {
                // The table hands back a counted doc data pointer. The finally block releases it
                // even if the call throws, so the reference count is not left raised.
                IntPtr ptrDocData = IntPtr.Zero;
                // Flags and lock counts are not needed here
                uint NO_VSFLAGS_OUTPUT = 0;
                uint IGNORED_READLOCK_OUTPUT = 0;
                uint IGNORED_EDITLOCK_OUTPUT = 0;

                try {
                    // GetDocumentInfo() hands back a referenced doc data pointer that is released below
                    _rdt.GetDocumentInfo(docCookie, out NO_VSFLAGS_OUTPUT /* not used */, out IGNORED_READLOCK_OUTPUT, out IGNORED_EDITLOCK_OUTPUT,
                                              out moniker, out hierarchy, out itemid, out ptrDocData);
                } finally {
                    if (ptrDocData != IntPtr.Zero)
                        Marshal.Release(ptrDocData);
                }
            }
        }

        #endregion

        #region More dependencies methods from core

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "siteProvider")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "sp")]
        public async Task<InterfaceType> GetServiceAsync<InterfaceType>() where InterfaceType : class {
            // Services are resolved through SLUtil with this project as the
            // System.IServiceProvider.
            return await SLUtil.GetServiceAsync<InterfaceType>((System.IServiceProvider)this);
        }

        /// <summary>
        /// Variant with a separate service type, used below to get IVsQueryEditQuerySave2 through
        /// SVsQueryEditQuerySave.
        /// </summary>
        public async Task<InterfaceType> GetServiceAsync<InterfaceType, ServiceType>() where InterfaceType : class
                                                                                       where ServiceType : class {
            return await SLUtil.GetServiceAsync<InterfaceType, ServiceType>((System.IServiceProvider)this);
        }

        #region CheckoutProjectFileAsync and CheckoutFileAsync
        /// <summary>
        /// Checks out this project's own file; noReload is passed through unchanged.
        /// </summary>
        public async Task<int> CheckoutProjectFileAsync(bool noReload) {
            await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return await CheckoutFileAsync(this.ProjectFile, noReload);
        }

        /// <summary>
        /// Switches to the main thread, then asks the query-edit service about this single file
        /// with no request flags. It returns E_ABORT when the service is missing or fixResult is
        /// not zero.
        /// </summary>
        public async Task<int> CheckoutFileAsync(string filename, bool noReload) {
            await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var queryEditQuerySave = await this.GetServiceAsync<IVsQueryEditQuerySave2, SVsQueryEditQuerySave>();
            if (queryEditQuerySave == null)
            {
                return VSConstants.E_ABORT;
            }
            string[] files = new string[] { filename };
            int hr = VSConstants.S_OK;
            uint dwReqFlags = 0; // Query
            uint fixResult;
            uint status;
            // Only the fixResult and status outputs decide the result below.
            queryEditQuerySave.QueryEditFiles(dwReqFlags, 1, files, null, null, out fixResult, out status);
            if (fixResult != 0 /* QEF_Continue */)
                hr = VSConstants.E_ABORT;
            // Checked after fixResult, so this code wins when both apply. For example, fixResult 0
            // with status 0x200 returns 0x80041009 if noReload is true and S_OK if it is false.
            if ((status & 0x200u) == 0x200u /* reload needed */ && noReload)
                hr = unchecked((int)0x80041009);
            return hr;
        }
        #endregion


        // Called to filter the templates in the Add Item dialog by their localized tree name.
        // The decision is left to the inner project.
        public int FilterTreeItemByLocalizedName(ref Guid rguidProjectItemTemplates, string pszLocalizedName, out int pfFilter) {
            // Unlike the project forwarding methods, this returns S_OK with pfFilter 0 (keep the
            // item) when there is no inner filter.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("FilterTreeItemByLocalizedName");
            int rval = NativeMethods.S_OK;
            pfFilter = 0;

            if (_innerVsFilterAddProjectItemDlg != null)
                rval = _innerVsFilterAddProjectItemDlg.FilterTreeItemByLocalizedName(ref rguidProjectItemTemplates, pszLocalizedName, out pfFilter);
            return rval;
        }

        // Called to filter the templates in the Add Item dialog by their template description directory name.
        // Directories the package marks are filtered out; otherwise the inner project decides.
        public int FilterTreeItemByTemplateDir(ref Guid rguidProjectItemTemplates, string pszTemplateDir, out int pfFilter) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("FilterTreeItemByTemplateDir");
            int rval = VSConstants.S_OK;
            // JoinableTaskFactory.Run blocks the UI thread until the package's async check of the
            // template directory completes.
            bool result = Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.Run(async () => {
                return await _package.ItemTemplateDirNeedsFilteringAsync(pszTemplateDir);
            });
            pfFilter = result ? 1 : 0;

            // The inner filter is asked only when the package did not filter the directory, and
            // its answer then overwrites pfFilter.
            if (pfFilter == 0 && _innerVsFilterAddProjectItemDlg != null)
                rval = _innerVsFilterAddProjectItemDlg.FilterTreeItemByTemplateDir(ref rguidProjectItemTemplates, pszTemplateDir, out pfFilter);
            return rval;
        }

        // Called to filter the templates in the Add Item dialog by the name that is used in the Add Item dialog (the localized
        // name of the vstemplate in the multi-language .zip file).
        public int FilterListItemByLocalizedName(ref Guid rguidProjectItemTemplates, string pszLocalizedName, out int pfFilter) {
            // Pure pass-through: the package adds no rule for list items by localized name, and
            // the default is to keep the item.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("FilterListItemByLocalizedName");
            int rval = VSConstants.S_OK;
            pfFilter = 0;

            if (_innerVsFilterAddProjectItemDlg != null)
                rval = _innerVsFilterAddProjectItemDlg.FilterListItemByLocalizedName(ref rguidProjectItemTemplates, pszLocalizedName, out pfFilter);
            return rval;
        }

        // Called to filter the templates in the Add Item dialog by the file name of the .vstemplate file. (i.e.: no path)
        // Templates the package marks for the selected node are filtered out, as are C# class templates;
        // otherwise the inner project decides.
        public int FilterListItemByTemplateFile(ref Guid rguidProjectItemTemplates, string pszTemplateFile, out int pfFilter) {
            // With nothing selected, pfFilter stays 0 and S_OK is returned without asking the
            // package or the inner filter.
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("FilterListItemByTemplateFile");
            pfFilter = 0;
            int rval = VSConstants.S_OK;

            ArrayList list = new ArrayList();
            GetSelectedNodes(ref list);

            if (list.Count > 0) {
                bool result = Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.Run(async () => {
                    // Only the first selected node is passed to the package check.
                    return await _package.ItemTemplateNeedsFilteringAsync((VsHierarchyItem)list[0], pszTemplateFile);
                });
                pfFilter = result ? 1 : 0;

                if (pfFilter == 0) {
                    string codeFileExtension = Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.Run(async () => {
                        return await CodeFileExtensionAsync();
                    });

                    // Path.GetFileName drops any directory, and both checks ignore case. So
                    // "Templates\Class.vstemplate" is filtered in a ".cs" project, while a ".vb"
                    // project leaves the choice to the inner filter.
                    if (string.Compare(Path.GetFileName(pszTemplateFile), "class.vstemplate", StringComparison.OrdinalIgnoreCase) == 0 &&
                        string.Compare(codeFileExtension, ".cs", StringComparison.OrdinalIgnoreCase) == 0) {
                        // For C#, we don't want to allow putting "Classes" inside of other classes.  That's just wrong.

                        pfFilter = 1;
                    } else if (_innerVsFilterAddProjectItemDlg != null)
                        rval = _innerVsFilterAddProjectItemDlg.FilterListItemByTemplateFile(ref rguidProjectItemTemplates, pszTemplateFile, out pfFilter);
                }
            }
            return rval;
        }
        #endregion

        #region IVsTrackProjectDocumentsEvents3 methods

        /// <summary>
        /// With no inner project the batch is accepted with S_OK. An inner project that lacks
        /// IVsTrackProjectDocumentsEvents3 yields E_NOTIMPL.
        /// </summary>
        int IVsTrackProjectDocumentsEvents3.OnBeginQueryBatch() {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OnBeginQueryBatch");
            if (_innerVsProject == null)
                return NativeMethods.S_OK;
            return (_innerVsProject as IVsTrackProjectDocumentsEvents3)?.OnBeginQueryBatch() ?? NativeMethods.E_NOTIMPL;
        }

        /// <summary>
        /// Cancelling follows the same rule: S_OK without an inner project, E_NOTIMPL when it lacks
        /// the interface.
        /// </summary>
        int IVsTrackProjectDocumentsEvents3.OnCancelQueryBatch() {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OnCancelQueryBatch");
            if (_innerVsProject == null)
                return NativeMethods.S_OK;
            return (_innerVsProject as IVsTrackProjectDocumentsEvents3)?.OnCancelQueryBatch() ?? NativeMethods.E_NOTIMPL;
        }

        /// <summary>
        /// pfActionOK is cleared before any return, so it is 0 unless the inner project sets it.
        /// </summary>
        int IVsTrackProjectDocumentsEvents3.OnEndQueryBatch(out int pfActionOK) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("OnEndQueryBatch");
            pfActionOK = 0;
            if (_innerVsProject == null) {
                return NativeMethods.S_OK;
            }
            return (_innerVsProject as IVsTrackProjectDocumentsEvents3)?.OnEndQueryBatch(out pfActionOK) ?? NativeMethods.E_NOTIMPL;
        }
        #endregion
    }
}
