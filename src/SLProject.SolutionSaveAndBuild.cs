/*
 * Handles the start, load, save and build steps of a project flavor that wraps an inner project
 * and hands most work to it. Browser and debug launch checks run when the project is started.
 * Solution and project events trigger load initialization and make references resolve. Lookup
 * helpers walk the loaded projects of the solution and feed the RIA Services link notifications.
 * Saves go to the inner persistence object, and a Save As also copies the code-behind file and
 * nests it under the new name. Building saves as a shell property asks, then builds through the
 * automation model. A separate check compares the XAP's time with its inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editors;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms.Design;
using IVsPersistXMLFragment = Microsoft.VisualStudio.Shell.Interop.IPersistXMLFragment;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using VSLangProj;
using VSLangProj2;
using VSLangProj80;
using VSLangProj90;
using VSLangProj110;
using VSLangProj140;
using Microsoft.Win32;
using System.Linq;

namespace Microsoft.VisualStudio.Silverlight
{
    internal partial class SLProject :
        FlavoredProjectBase,
        IVsProjectFlavorCfgProvider,
        IVsPersistXMLFragment,
        IVsSelectionEvents,
        IVsPersistHierarchyItem,
        IVsPrivateSLInterface,
        IVsHierarchyDropDataSource,
        IVsRunningDocTableEvents,
        IVsRunningDocTableEvents2,
        IVsRunningDocTableEvents3,
        IVsProjectUpgrade,
        IVsProject,
        IVsProject2,
        IVsProject3,
        IPropertyNotifySink,
        IVsUpdateSolutionEvents2,
        IVsUpdateSolutionEvents,
        IVsFilterAddProjectItemDlg,
        IVsTrackProjectDocumentsEvents3,
        IVsCfgProviderEvents,
        IVsDebuggerEvents,
        IPersistFileFormat,
        IPersist,
        IVsAsynchOpenFromSccProjectEvents,
        IVsProjectSpecialFiles,
        IInternalExtenderProvider,
        IVsProjectFlavorReferences,
        IVsComponentUser,
        IVbCompilerHost,
        Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProject,
        Microsoft.VisualStudio.OLE.Interop.IServiceProvider,
        IVsProjectFlavorReferenceManager,
        IVsReferenceManagerUser
    {
        #region Start URL
        /// <summary>
        /// Opens a URL for preview. When bPreviewWith is false, the web browser service is tried
        /// first. The standard previewer is used instead when bPreviewWith is true, when that
        /// service is missing or fails, or when it reports that nothing was launched. The method
        /// throws when the last attempt made fails.
        /// </summary>
        internal async Task LaunchWebBrowserAsync(string strUrl, bool bPreviewWith)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // Starts as E_FAIL. If no service is reached, the fallback runs, and the method throws
            // when that fallback also gets nothing.
            int hr = VSConstants.E_FAIL;
            // Only the browser service sets this. It stays false when that branch is skipped,
            // which sends control to the previewer.
            bool fIELaunched = false;

            if (!bPreviewWith)
            {
                // Try to launch IE
                IWebBrowserService webBrowserService = await this.GetServiceAsync<IWebBrowserService>();
                if (webBrowserService != null)
                {
                    hr = webBrowserService.LaunchIEBrowserForPreview(strUrl, out fIELaunched);
                }
            }
            // Example: bPreviewWith is false and the service returns S_OK, but fIELaunched comes
            // back false. The previewer is still tried.
            if (bPreviewWith || NativeMethods.Failed(hr) || !fIELaunched)
            {
                // We're not supposed to launch IE, or we failed to launch IE;
                // launch the appropriate preview handler
                if (await this.GetServiceAsync<IVsUIShellOpenDocument>() is IVsUIShellOpenDocument uiShellOpenDoc)
                {
                    // Stays 0 for a plain preview. Only bPreviewWith sets the single flag below.
                    uint action = 0;
                    if (bPreviewWith)
                    {
                        action = 0x10000000u;
                    }

                    // This HRESULT replaces the browser service's, so only the last attempt
                    // decides whether the method throws.
                    hr = uiShellOpenDoc.OpenStandardPreviewer(action, strUrl, 0, 0);
                }
            }

            if (NativeMethods.Failed(hr))
            {
                // The exception carries the HRESULT of the attempt that failed last, so callers
                // can tell the cause apart.
                throw new COMException(SR.GetString(SR.Project_BrowserNotLaunched), hr);
            }
        }

        /// <summary>
        /// Called before the project is launched for debugging. The launch is valid unless the user
        /// stops it at a prompt: the project's own pages run outside a web project, where the
        /// services of a linked RIA Services project and of service references cannot be reached.
        /// Each prompt is asked only while its setting of the user file is on.
        /// </summary>
        internal void OnBeforeDebugLaunch(out bool bDebugLaunchIsValid)
        {
            // The prompts below block this thread with JoinableTaskFactory.Run, so the method must
            // start on the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            // Starts as valid. Each prompt can only turn it false, and once it is false it stays
            // false.
            bDebugLaunchIsValid = true;
            if (_showRiaSvcsOnDebugPrompt && !string.IsNullOrEmpty(LinkedServerProject))
            {
                // Any answer other than Yes marks the launch invalid.
                bDebugLaunchIsValid = ThreadHelper.JoinableTaskFactory.Run(async () =>
                    await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_RiaSvcsWarnOnDebugMsg, ProjectName), MessageBoxButtons.YesNo)) == DialogResult.Yes;
            }
            // Skipped once the first prompt was declined. It is only asked when
            // ServiceReferences.ClientConfig is found as an item of this project.
            if (bDebugLaunchIsValid && _showWebRefOnDebugPrompt &&
                VsHierarchyItem.CreateFromProjRelativeUrl("ServiceReferences.ClientConfig", this) != null)
            {
                bDebugLaunchIsValid = ThreadHelper.JoinableTaskFactory.Run(async () =>
                    await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_WebRefWarnOnDebugMsg, ProjectName), MessageBoxButtons.YesNo)) == DialogResult.Yes;
            }
        }
        #endregion

        #region Project events
        /// <summary>
        /// The check skips events for other hierarchies, so only this project's own open runs load
        /// initialization.
        /// </summary>
        public async Task<int> OnAfterOpenProjectAsync(IVsHierarchy pHierarchy, int fAdded)
        {
            if (GetProjectFromIVsHierarchy(pHierarchy) == this)
                await DoProjectLoadInitializationAsync();

            return VSConstants.S_OK;
        }

        /// <summary>
        /// pRealHierarchy is checked for null before the lookup. A reload of this project runs the
        /// same initialization as an open.
        /// </summary>
        public async Task<int> OnAfterLoadProjectAsync(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            if (pRealHierarchy != null && GetProjectFromIVsHierarchy(pRealHierarchy) == this)
                await DoProjectLoadInitializationAsync();

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Never objects to closing. It returns S_OK without doing anything.
        /// </summary>
        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            return VSConstants.S_OK;
        }
        #endregion

        #region IVsSolutionEvents
        /// <summary>
        /// Called to report that we have finished opening the solution.
        /// </summary>
        /// <param name="pUnkReserved">Reserved parameter.</param>
        /// <param name="fNewSolution">Indicates whether this is a new solution.</param>
        /// <returns>S_OK if we succeeded in handling the event, or an error code.</returns>
        public int OnAfterOpenSolution(Object pUnkReserved, int fNewSolution)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            // please note fNewSolution is TRUE if the solution is newly created via the New Project dialog box.
            if (fNewSolution == 0) // if opening an existing solution (not a new solution)
            {
                // References come from the automation object of the root item. A root that exposes
                // no References collection is left alone.
                References refs = RootHierarchyItem.References as References;
                if (refs != null)
                {
                    // Any exception from the parallel loop is swallowed, including the
                    // AggregateException that Parallel.ForEach wraps errors in. Opening the
                    // solution therefore still returns S_OK.
                    try
                    {
                        // Each unresolved Reference3 is visited in parallel. References of other
                        // types are filtered out by OfType.
                        System.Threading.Tasks.Parallel.ForEach(refs.OfType<Reference3>(), (item) =>
                        {
                            // Loading the path will cause it to resolve it
                            if (!item.Resolved)
                            {
                                // The value is discarded. The property is read only for the
                                // resolution this read triggers.
                                string p = item.Path;
                            }
                        });
                    }
                    catch { }
                }
            }
            return VSConstants.S_OK;
        }
        #endregion

        #region helpers

        /// <summary>
        /// Given a project file name, get the project with that file name
        /// </summary>
        async Task<EnvDTE.Project> GetProjectOfProjectFileAsync(string projectFilename)
        {
            // Returns null when no loaded project matches, or when the matching root has no
            // project object.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            VsHierarchyItem item = await GetProjectHierarchyItemOfProjectFileAsync(projectFilename);
            return item?.Project;
        }

        /// <summary>
        /// Given a project file name, get the hierarchy item of the project with that file name.
        /// </summary>
        private async Task<VsHierarchyItem> GetProjectHierarchyItemOfProjectFileAsync(string projectFilename)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // Only file names are compared, ignoring case, so C:\a\App.csproj matches
            // D:\b\app.csproj. The first match in enumeration order wins.
            string projFile = Path.GetFileName(projectFilename);
            IVsSolution solution = await this.GetServiceAsync<IVsSolution>();
            Guid emptyGuid = Guid.Empty;
            // Only projects loaded in the solution are enumerated, so an unloaded project can
            // never match.
            solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref emptyGuid, out IEnumHierarchies ppenum);
            if (ppenum != null)
            {
                // One hierarchy is fetched per Next call. The loop ends when Next returns anything
                // other than S_OK or fetches nothing.
                IVsHierarchy[] rg = new IVsHierarchy[1];
                uint nFetched;
                while (ppenum.Next(1, rg, out nFetched) == VSConstants.S_OK && nFetched > 0)
                {
                    // Each hierarchy is wrapped at its root item, so ProjectFile reads the
                    // project's own file.
                    VsHierarchyItem item = new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, rg[0]);
                    if (string.Compare(projFile, Path.GetFileName(item.ProjectFile), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return item;
                    }
                }
            }
            return null; ;
        }

        /// <summary>
        /// Given an outputPath, get the project that contains that as its output
        /// </summary>
        async Task<EnvDTE.Project> GetProjectOfOutputAsync(string outputPath)
        {
            // Finds the first loaded project whose Built group key output equals outputPath.
            // Unlike the file-name lookup, the whole paths are compared, ignoring case.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsSolution solution = await this.GetServiceAsync<IVsSolution>();
            Guid emptyGuid = Guid.Empty;
            solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref emptyGuid, out IEnumHierarchies ppenum);
            if (ppenum != null)
            {
                IVsHierarchy[] rg = new IVsHierarchy[1];
                uint nFetched;
                while (ppenum.Next(1, rg, out nFetched) == VSConstants.S_OK && nFetched > 0)
                {
                    // Get the key output of the built group of the project
                    string keyOutput = await GetKeyOutputForGroupAsync(rg[0], "Built");
                    // Projects with no active configuration, no Built group or no key output give
                    // null and are skipped.
                    if (keyOutput != null && string.Compare(outputPath, keyOutput, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Returns the root's automation object, or null when that object is not an
                        // EnvDTE.Project.
                        return (new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, rg[0])).ExtObject as EnvDTE.Project;
                    }
                }
            }
            return null; ;
        }
        /// <summary>
        /// Given a project reference string, get the project that matches
        /// </summary>
        async Task<EnvDTE.Project> GetProjectOfProjRefAsync(string projRefString)
        {
            // Resolves the reference string to a hierarchy through the solution, then returns that
            // hierarchy's automation project.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsHierarchy hier = await GetHierarchyOfProjRefAsync(projRefString);
            if (hier != null)
            {
                VsHierarchyItem item = new VsHierarchyItem(hier);
                return (item.ExtObject as EnvDTE.Project);
            }
            // Reached when the solution resolved no hierarchy for the reference string.
            return null;
        }

        async Task<IVsHierarchy> GetHierarchyOfProjRefAsync(string projRefString)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsSolution solution = await this.GetServiceAsync<IVsSolution>();
            // No reason array is passed, and the second output is discarded. Whatever hierarchy
            // comes back, null included, is returned as is.
            solution.GetProjectOfProjref(projRefString, out IVsHierarchy projectHierarchy, out _, rgReason: null);
            return projectHierarchy;
        }

        /// <summary>
        /// Static, and reaches the build manager through the package, so no project instance is
        /// needed. Returns null when the build manager is missing or the active configuration is
        /// not an IVsProjectCfg2.
        /// </summary>
        public static async Task<IVsProjectCfg2> GetActiveConfigAsync(IVsHierarchy hier)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsSolutionBuildManager solutionBuildManager = await SLPackage.Package.GetServiceAsync<IVsSolutionBuildManager>();
            if (solutionBuildManager != null)
            {
                IVsProjectCfg[] activeCfg = new IVsProjectCfg[1];
                // The result is written into the one-slot array passed in.
                solutionBuildManager.FindActiveProjectCfg(IntPtr.Zero, IntPtr.Zero, hier, activeCfg);
                if (activeCfg[0] != null && activeCfg[0] is IVsProjectCfg2)
                {
                    return (IVsProjectCfg2)activeCfg[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the key output (for example the built assembly) of an output group of the active
        /// configuration of a project, or null.
        /// </summary>
        internal async Task<string> GetKeyOutputForGroupAsync(IVsHierarchy hier, string groupName)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsProjectCfg2 cfg = await GetActiveConfigAsync(hier);
            // Each step must succeed in order: the active configuration, then opening the group by
            // name, then reading its key output. Any failure or a null group gives null.
            if (cfg != null && NativeMethods.Succeeded(cfg.OpenOutputGroup(groupName, out IVsOutputGroup group)) && group != null
                && NativeMethods.Succeeded(group.get_KeyOutput(out string keyOutput)))
            {
                return keyOutput;
            }
            return null;
        }

        /// <summary>
        /// Tells the RIA Services extension that this project is now linked to the server project
        /// that LinkedServerProject names.
        /// </summary>
        internal async Task RiaServicesLinkAddedAsync()
        {
            // Reads LinkedServerProject when called, so that property must already hold the new
            // server project file.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            await NotifyRiaServicesLinkAsync(LinkedServerProject, true);
        }

        /// <summary>
        /// Tells the RIA Services extension that the link to the given server project was removed.
        /// </summary>
        internal async Task RiaServicesLinkRemovedAsync(string oldServerProject)
        {
            // Takes the old server project file as an argument rather than reading
            // LinkedServerProject.
            await NotifyRiaServicesLinkAsync(oldServerProject, false);
        }

        /// <summary>
        /// Nothing is told when the server project is not loaded or the extension is not installed.
        /// </summary>
        private async Task NotifyRiaServicesLinkAsync(string serverProjectFile, bool added)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // The server project is found by file name only, using the same lookup as
            // GetProjectOfProjectFileAsync.
            VsHierarchyItem serverProject = await GetProjectHierarchyItemOfProjectFileAsync(serverProjectFile);
            if (serverProject == null)
                return;
            // The extension object is created by its class GUID on each call. A null result means
            // it could not be created.
            IVsRiaServicesExtensions extensions = await SLUtil.CreateInstanceAsync<IVsRiaServicesExtensions>(Constants.RiaServicesExtensionObjectGuid);
            if (extensions == null)
                return;
            // Both notifications pass this project and the server project's hierarchy.
            if (added)
                extensions.OnRiaServicesLinkAdded(this, serverProject.Hierarchy);
            else
                extensions.OnRiaServicesLinkRemoved(this, serverProject.Hierarchy);
        }

        #endregion //helpers

        #region Utilities

        public string MakeRelativeToProject(string path)
        {
            // Must run on the UI thread, where ProjectDirectory is read. SLUtil.MakeRelativePath
            // builds the relative form.
            ThreadHelper.ThrowIfNotOnUIThread();
            return SLUtil.MakeRelativePath(path, ProjectDirectory);
        }
        #endregion

        #region Registry

        /// <summary>
        /// Reads a named value under the SilverlightProjects subkey of the package's registry root
        /// in HKEY_CURRENT_USER, opened read-only. Returns null when the root is empty, when the
        /// key or value is missing, or when any exception is thrown.
        /// </summary>
        public async Task<string> GetProjectPropertyStringAsync(string propertyName)
        {
            string result = null;
            try
            {
                string regRoot = await _package.GetRegistryRootAsync();
                if (!String.IsNullOrEmpty(regRoot))
                {
                    // Example: a registry root of R gives the subkey R\SilverlightProjects.
                    string keyName = regRoot + "\\SilverlightProjects";
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, false))
                    {
                        if (key == null)
                        {
                            return result;
                        }
                        // A value that is not a string makes this cast throw. The empty catch
                        // below turns that into a null result.
                        result = (string)key.GetValue(propertyName);
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Uses the same lookup as the string version but returns 0 on every failure. A missing
        /// value and a stored 0 therefore look the same to callers.
        /// </summary>
        public async Task<int> GetProjectPropertyIntAsync(string propertyName)
        {
            int result = 0;
            try
            {
                string regRoot = await _package.GetRegistryRootAsync();
                if (!String.IsNullOrEmpty(regRoot))
                {
                    string keyName = regRoot + "\\SilverlightProjects";
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, false))
                    {
                        if (key == null)
                        {
                            return result;
                        }
                        // A missing value gives null, and unboxing null to int throws, so that
                        // case also ends as 0. A value stored as a string throws and gives 0 the
                        // same way.
                        result = (int)key.GetValue(propertyName);
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Any nonzero stored value is true. A missing key or value, or a read error, gives false.
        /// </summary>
        public async Task<bool> GetProjectPropertyBoolAsync(string propertyName)
        {
            int value = await GetProjectPropertyIntAsync(propertyName);
            if (value != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region IVsPersistHierarchyItem

        /// <summary>
        /// Forwards to the inner project's persistence object. Without one, the item reports clean
        /// with S_OK.
        /// </summary>
        int IVsPersistHierarchyItem.IsItemDirty(uint itemid, IntPtr docData, out int isDirty)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            isDirty = 0;
            if (_innerVsPersistHierarchyItem != null)
            {
                return _innerVsPersistHierarchyItem.IsItemDirty(itemid, docData, out isDirty);
            }
            return VSConstants.S_OK;
        }

        [SuppressMessage("Microsoft.Security",
            "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "Necessary for interop")]
        int IVsPersistHierarchyItem.SaveItem(
            VSSAVEFLAGS saveFlags,
            string document,
            uint itemid,
            IntPtr docData,
            out int isCanceled)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            _innerVsPersistHierarchyItem.IsItemDirty(itemid, docData, out var isDirty);
            VsHierarchyItem sourceVsItem = new VsHierarchyItem(itemid, _innerVsHierarchy);
            // An empty document name means the item keeps its current path. The full path is
            // filled in for the code-behind check and for the name compare after the save.
            if (string.IsNullOrEmpty(document))
            {
                document = sourceVsItem.FullPath();
            }
            VsHierarchyItem oldCodeBehindItem = null;
            // The code-behind item is looked up before the inner save runs, from the item as it
            // stands at that point.
            if (CanHaveCodeBehind(document))
            {
                oldCodeBehindItem = ThreadHelper.JoinableTaskFactory.Run(async () => await GetCodeBehindItemAsync(sourceVsItem));
            }

            // The inner project performs the actual save. Its HRESULT is what this method returns,
            // whatever happens after.
            int hr = _innerVsPersistHierarchyItem.SaveItem(saveFlags, document, itemid, docData, out isCanceled);

            // The follow-up runs only when the save returned S_OK, was not canceled, and a
            // code-behind item was found.
            if (hr == VSConstants.S_OK && isCanceled == 0 && oldCodeBehindItem != null)
            {
                // A Save As is detected when the document's current file after saving differs from
                // the requested name, ignoring case. Example: Page.xaml saved as Main.xaml gives a
                // new name, so the code-behind is handled.
                if (Marshal.GetObjectForIUnknown(docData) is IPersistFileFormat persistFileFormat
                    && NativeMethods.Succeeded(persistFileFormat.GetCurFile(out var newMkDocument, out _))
                    && string.Compare(document, newMkDocument, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () =>
                    {
                        await ProcessAfterSaveAsAsync(sourceVsItem, document, newMkDocument, oldCodeBehindItem);
                    });
                }
            }
            return hr;
        }

        #endregion

        #region IPersistFileFormat

        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Without an inner implementation there is no current file to report.
            ppszFilename = null;
            pnFormatIndex = 0;
            if (_innerIPersistFileFormat != null)
            {
                // The inner object's outputs replace the defaults set above.
                return _innerIPersistFileFormat.GetCurFile(out ppszFilename, out pnFormatIndex);
            }
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        #region Save as Handling

        /// <summary>
        /// Copies the old code-behind file to the new document name plus the code file extension,
        /// then nests the copy under the new item. With an extension of .cs, Main.xaml gets
        /// Main.xaml.cs.
        /// </summary>
        public async Task ProcessAfterSaveAsAsync(
            VsHierarchyItem oldVsItem,
            string oldMkDocument,
            string newMkDocument,
            VsHierarchyItem oldCodeBehindItem)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // This flag is set for the whole code-behind move.
            _disableReparenting = true;

            // The parent is looked up from the new name. It is the saved document's item when that
            // name is in the project, and null otherwise.
            VsHierarchyItem parentItem = VsHierarchyItem.CreateFromMoniker(newMkDocument, this);

            if (oldCodeBehindItem != null)
            {
                var newCodeBehindPath = newMkDocument + await CodeFileExtensionAsync();
                var oldCodeBehindPath = oldCodeBehindItem.FullPath();
                await SaveAsNestedFileAsync(parentItem, oldCodeBehindItem, oldCodeBehindPath, newCodeBehindPath);
            }
            // Cleared after the nested save returns. SaveAsNestedFileAsync's bool result is not
            // checked here.
            _disableReparenting = false;
        }

        /// <summary>
        /// Copies oldpath to newPath and makes sure the copy is in the project under parentItem.
        /// Returns false when checkout of an existing target fails, when the parent has no
        /// ProjectItem, or when any step throws. Returns true otherwise, including when the target
        /// was already in the project or there is no parent.
        /// </summary>
        public async Task<bool> SaveAsNestedFileAsync(
            VsHierarchyItem parentItem,
            VsHierarchyItem nestedItem,
            string oldpath,
            string newPath)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            bool result = true;

            try
            {
                // A non-null item means newPath already belongs to the project. In that case only
                // the file contents are replaced, and no item is added.
                VsHierarchyItem targetParentOrSelf = VsHierarchyItem.CreateFromMoniker(newPath, this);

                // If the file is in the project already, it has to be checked out before it is overwritten
                if (targetParentOrSelf != null
                    && await CheckoutFileAsync(newPath, false) != VSConstants.S_OK)
                {
                    return false;
                }

                // Overwrites any file already at newPath. The copy is made before any delete
                // below, so the contents survive it.
                File.Copy(oldpath, newPath, true);

                if (targetParentOrSelf != null)
                {
                    return result;
                }

                if (parentItem == null)
                {
                    // There is no parent item; nothing to do here.
                    return result;
                }

                // For a linked parent, the old nested item is dropped. A nested file that is not
                // linked is deleted from storage; a linked one is only removed from the project.
                if (parentItem.IsLinkFile)
                {
                    if (parentItem.Hierarchy is IVsHierarchyDeleteHandler deleteHandler)
                    {
                        uint grfFlags = (uint)(!nestedItem.IsLinkFile
                            ? __VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage
                            : __VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject);

                        deleteHandler.DeleteItem(grfFlags, nestedItem.VsItemID);
                    }
                }
                // Get the parent item object
                EnvDTE.ProjectItem parentProjectItem = parentItem.ProjectItem;
                if (parentProjectItem != null)
                {
                    // Add the file as the dependent of the file that it depends on
                    parentProjectItem.ProjectItems.AddFromFile(newPath);
                }
                else
                {
                    // Without a ProjectItem, the file is copied on disk but not added to the
                    // project, and false is returned.
                    return false;
                }

                return result;
            }
            catch
            {
                // Any failure, such as from File.Copy, checkout or AddFromFile, gives false
                // instead of an exception.
                return false;
            }
        }

        #endregion

        #region dte utilities (impl of ISLProject)
        /// <summary>
        /// Returns a new SLProjectHolder wrapping this project on every call.
        /// </summary>
        public object GetSLProject()
        {
            return new SLProjectHolder(this);
        }
        #endregion

        #region implementation


        /// <summary>
        /// Saves the project as the build settings ask for and builds it in the active configuration
        /// </summary>
        internal async Task<int> BuildProjectAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            int hrResult = VSConstants.S_OK;
            IVsShell shellService = await this.GetServiceAsync<IVsShell>();
            IVsSolution solutionService = await this.GetServiceAsync<IVsSolution>();
            // The shell property is read by this numeric id.
            const int saveBeforeBuildPropertyId = -9008;
            shellService.GetProperty(saveBeforeBuildPropertyId, out var saveBeforeBuild);
            // A value of 2 skips saving. A value of 3 maps to save option 1, a value of 4 to 28,
            // and any other value to 0. Example: a value of 4 calls SaveSolutionElement with 28
            // for this project only.
            if ((int)saveBeforeBuild != 2)
            {
                uint saveOptions = 0;
                if ((int)saveBeforeBuild == 3)
                {
                    saveOptions = 1;
                }
                else if ((int)saveBeforeBuild == 4)
                {
                    saveOptions = 28;
                }

                // A failed save stops the build, and its HRESULT is returned.
                hrResult = solutionService.SaveSolutionElement(saveOptions, this, 0);
                if (NativeMethods.Failed(hrResult))
                {
                    return hrResult;
                }
            }

            // Without the DTE service no build happens, and the result of the save step is
            // returned.
            if (await this.GetServiceAsync<DTE>() is DTE dte)
            {
                SolutionBuild sb = dte.Solution.SolutionBuild;
                // The build uses the name of the solution's active configuration.
                string configurationName = sb.ActiveConfiguration.Name;

                // The automation model identifies the project to build by this unique name.
                hrResult = solutionService.GetUniqueNameOfProject(this, out string uniqueName);
                if (NativeMethods.Succeeded(hrResult))
                {
                    try
                    {
                        // The true argument makes BuildProject wait for the build to finish, so
                        // LastBuildInfo below reflects this build.
                        sb.BuildProject(configurationName, uniqueName, true);
                        // A nonzero LastBuildInfo, or an exception thrown by the build, gives
                        // S_FALSE, a success code. Callers therefore have to treat any
                        // value other than S_OK as a failure.
                        if (sb.LastBuildInfo != 0)
                        {
                            return VSConstants.S_FALSE;
                        }
                    }
                    catch
                    {
                        return VSConstants.S_FALSE;
                    }
                }
            }
            // Returns S_OK after a clean build, or the failure from GetUniqueNameOfProject, or the
            // save result when no DTE was found.
            return hrResult;
        }

        /// <summary>
        /// The base project's up-to-date check does not see what only the XAP holds: an application
        /// that builds a XAP is up to date only when the XAP exists and is not older than the
        /// built assembly, the manifest template, the settings files in use and the Content items.
        /// </summary>
        internal async Task<bool> IsUpToDateAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // Projects that are not XAP-producing applications, or that have no XAP file name,
            // always count as up to date here.
            if (!IsSilverlightApplication || !XapOutputs || string.IsNullOrEmpty(XapFilename))
                return true;

            string xapPath = Path.Combine(OutputDirectory, XapFilename);
            // A missing XAP is always out of date, whatever the inputs.
            if (!File.Exists(xapPath))
                return false;

            var inputs = new List<string>();
            if (!string.IsNullOrEmpty(OutputFilename))
                inputs.Add(Path.Combine(OutputDirectory, OutputFilename));
            if (GenerateManifest && !string.IsNullOrEmpty(ManifestFileTemplate))
                inputs.Add(Path.Combine(ProjectDirectory, ManifestFileTemplate));
            if (EnableOutOfBrowser)
                inputs.Add(OutofBrowserSettingsFilepath);
            if (RequireInBrowserElevation)
                inputs.Add(InBrowserSettingsFilepath);
            // Walks every item depth first and collects files whose ItemType is Content. The
            // null-conditional chain skips items without a ProjectItem.
            RootHierarchyItem.WalkDepthFirst(true, (VsHierarchyItem item, object callerObject, out object newCallerObject) =>
            {
                newCallerObject = null;
                if (item.IsFile && (string)item.ProjectItem?.Properties.Item("ItemType")?.Value == "Content")
                    inputs.Add(item.FullPath());
                return VSConstants.S_OK;
            }, null);

            DateTime xapTime = File.GetLastWriteTimeUtc(xapPath);
            // Inputs that do not exist are ignored. Example: an assembly written at 10:05 against
            // a XAP written at 10:00 gives false. Equal times count as up to date.
            return inputs.All(input => !File.Exists(input) || File.GetLastWriteTimeUtc(input) <= xapTime);
        }

        /// <summary>
        /// Walks this project's open documents one at a time and stops at the first dirty one. With
        /// no open documents, the result is false.
        /// </summary>
        internal async Task<bool> ProjectContainsDirtyDocumentsAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            bool result = false;

            OpenProjectDocumentEnum docEnum = new OpenProjectDocumentEnum(this);
            VsHierarchyItem docItem = await docEnum.NextAsync();
            while (docItem != null)
            {
                if (docItem.IsDirty())
                {
                    result = true;
                    break;
                }
                docItem = await docEnum.NextAsync();
            }
            return result;
        }



        /// <summary>
        /// Creates the extender on the first call and returns that same instance afterwards.
        /// Arguments of later calls are ignored.
        /// </summary>
        public SLProjectExtender GetProjectExtender(object extendeeObject, IExtenderSite extenderSite, int cookie)
        {
            if (_ProjectExtender == null)
            {
                _ProjectExtender = new SLProjectExtender(this, extendeeObject, extenderSite, cookie);
            }
            return _ProjectExtender;
        }

        /// <summary>
        /// Keeps one configuration extender per extendee object, created on first request. A repeat
        /// call for the same object returns the cached one and ignores the new site and cookie.
        /// </summary>
        public SLProjectCfgExtender GetProjectCfgExtender(object extendeeObject, IExtenderSite extenderSite, int cookie)
        {
            if (_ProjectCfgExtenders == null)
            {
                _ProjectCfgExtenders = new Dictionary<object, SLProjectCfgExtender>();
            }

            if (!_ProjectCfgExtenders.TryGetValue(extendeeObject, out var cfgExt))
            {
                cfgExt = new SLProjectCfgExtender(this, extendeeObject, extenderSite, cookie);
                _ProjectCfgExtenders.Add(extendeeObject, cfgExt);
            }

            return cfgExt;
        }
        #endregion


        #region explicit interface implementations to make sure main thread is checked

        /// <summary>
        /// Each explicit member in this region throws when not on the UI thread, then passes its
        /// arguments unchanged to the class's own member of the same name. The same pattern repeats
        /// for IVsProject2 and IVsProject3.
        /// </summary>
        int IVsProject.AddItem(
            uint itemidLoc,
            VSADDITEMOPERATION dwAddItemOperation,
            string pszItemName,
            uint cFilesToOpen,
            string[] rgpszFilesToOpen,
            IntPtr hwndDlgOwner,
            VSADDRESULT[] pResult)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
        }

        int IVsProject.GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
        }

        int IVsProject.GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GetItemContext(itemid, out ppSP);
        }

        int IVsProject.GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GetMkDocument(itemid, out pbstrMkDocument);
        }

        int IVsProject.IsDocumentInProject(
            string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return IsDocumentInProject(pszMkDocument, out pfFound, pdwPriority, out pitemid);
        }

        int IVsProject.OpenItem(
            uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return OpenItem(itemid, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        int IVsProject2.AddItem(
            uint itemidLoc,
            VSADDITEMOPERATION dwAddItemOperation,
            string pszItemName,
            uint cFilesToOpen,
            string[] rgpszFilesToOpen,
            IntPtr hwndDlgOwner,
            VSADDRESULT[] pResult)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
        }

        int IVsProject2.GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
        }

        int IVsProject2.GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GetItemContext(itemid, out ppSP);
        }

        int IVsProject2.GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GetMkDocument(itemid, out pbstrMkDocument);
        }

        int IVsProject2.IsDocumentInProject(
            string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return IsDocumentInProject(pszMkDocument, out pfFound, pdwPriority, out pitemid);
        }

        int IVsProject2.OpenItem(
            uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return OpenItem(itemid, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>
        /// RemoveItem and ReopenItem appear from IVsProject2 on and follow the same
        /// check-then-forward pattern.
        /// </summary>
        int IVsProject2.RemoveItem(uint dwReserved, uint itemid, out int pfResult)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return RemoveItem(dwReserved, itemid, out pfResult);
        }

        int IVsProject2.ReopenItem(
            uint itemid,
            ref Guid rguidEditorType,
            string pszPhysicalView,
            ref Guid rguidLogicalView,
            IntPtr punkDocDataExisting,
            out IVsWindowFrame ppWindowFrame)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return ReopenItem(itemid, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        int IVsProject3.AddItem(
            uint itemidLoc,
            VSADDITEMOPERATION dwAddItemOperation,
            string pszItemName,
            uint cFilesToOpen,
            string[] rgpszFilesToOpen,
            IntPtr hwndDlgOwner,
            VSADDRESULT[] pResult)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
        }

        /// <summary>
        /// The editor type and logical view are passed by ref, so any change the callee makes flows
        /// back to the caller.
        /// </summary>
        int IVsProject3.AddItemWithSpecific(
            uint itemidLoc,
            VSADDITEMOPERATION dwAddItemOperation,
            string pszItemName,
            uint cFilesToOpen,
            string[] rgpszFilesToOpen,
            IntPtr hwndDlgOwner,
            uint grfEditorFlags,
            ref Guid rguidEditorType,
            string pszPhysicalView,
            ref Guid rguidLogicalView,
            VSADDRESULT[] pResult)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return AddItemWithSpecific(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, grfEditorFlags, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, pResult);
        }

        int IVsProject3.GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
        }

        int IVsProject3.GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return GetItemContext(itemid, out ppSP);
        }
        #endregion
    }
}
