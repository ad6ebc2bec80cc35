/*
 * Responds to shell events for a flavored SL project. Selection changes show or hide the browse,
 * start-page, Blend and add-item menu commands. Project load hooks up automation extenders, a
 * property sink on the active configuration, a reference-added check and configuration events.
 * Solution build events are forwarded to an inner handler, and a markup compile target runs after
 * this project builds successfully. Commands are registered hidden and disabled, and the selection
 * handler turns them on later. Shared state includes the last-selection cache and the event
 * cookies, where zero means not advised.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Application;
using Microsoft.VisualStudio.Web.Silverlight;
using Microsoft.Win32.SafeHandles;
using VBPackage;
using VSLangProj;
using VsWebSite;
using ERRORINFO = Microsoft.VisualStudio.Shell.Interop.ERRORINFO;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IPersist = Microsoft.VisualStudio.OLE.Interop.IPersist;
using IPropertyNotifySink = Microsoft.VisualStudio.OLE.Interop.IPropertyNotifySink;
using IVsProject3 = Microsoft.VisualStudio.Shell.Interop.IVsProject3;
using PersistStorageType = Microsoft.VisualStudio.Designer.Interfaces.PersistStorageType;
using Process = System.Diagnostics.Process;

namespace Microsoft.VisualStudio.Silverlight
{
    internal partial class SLProject :
        FlavoredProjectBase,
        IVsProjectFlavorCfgProvider,
        IPersistXMLFragment,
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
        IVsSilverlightProject,
        IOleServiceProvider,
        IVsProjectFlavorReferenceManager,
        IVsReferenceManagerUser
    {
        #region IVsSelectionEvents methods
        /// <summary>
        /// Always returns S_OK. Work is done only when SelectionHasChanged reports a new selection
        /// and a menu command service is available. In that case the command states are recomputed
        /// for the new item, and the view commands are recomputed for every selected node.
        /// </summary>
        public int OnSelectionChanged(
            Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierOld,
            uint itemidOld,
            Microsoft.VisualStudio.Shell.Interop.IVsMultiItemSelect pMISOld,
            ISelectionContainer pSCOld,
            Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierNew,
            uint itemidNew,
            Microsoft.VisualStudio.Shell.Interop.IVsMultiItemSelect pMISNew,
            ISelectionContainer pSCNew)
        {
            ThreadHelper.ThrowIfNotOnUIThread("OnSelectionChanged");
            // Repeated events for the same single item return here, so the FindCommand lookups
            // below run only once per real change of selection.
            if (!SelectionHasChanged(pHierNew, itemidNew, pMISNew))
            {
                return VSConstants.S_OK;
            }

            // Run blocks the UI thread until the service is returned. The as cast yields null when
            // the service is missing or is not an OleMenuCommandService, and then nothing is
            // changed.
            OleMenuCommandService mcs = ThreadHelper.JoinableTaskFactory.Run(async delegate
            {
                return await this.GetServiceAsync<IMenuCommandService>() as OleMenuCommandService;
            });

            if (mcs == null)
            {
                return VSConstants.S_OK;
            }

            // The first branch handles only one real item of this project. VSITEMID_SELECTION (a
            // multi-selection), NIL, a null hierarchy or an item of another project goes to the
            // else branch. That branch hides three commands and leaves Blend and Add New Item in
            // their previous state.
            if (pHierNew != null && itemidNew != VSConstants.VSITEMID_NIL &&
                itemidNew != VSConstants.VSITEMID_SELECTION && GetProjectFromIVsHierarchy(pHierNew) == this)
            {
                VsHierarchyItem item = new VsHierarchyItem(itemidNew, pHierNew);
                string name = item.Name;

                // Browsing is offered only in design mode, that is, while no debug session is
                // running.
                DBGMODE mode = ThreadHelper.JoinableTaskFactory.Run<DBGMODE>(async delegate
                {
                    return await SLUtil.GetDebugModeAsync(true);
                });
                // A worked case: the root node in design mode is visible. A file that
                // SupportsPreview rejects is hidden. During debugging, every item is hidden.
                bool browseVisible = mode == DBGMODE.DBGMODE_Design && (item.IsRootNode() || SupportsPreview(name));

                CommandID cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, ((int)VSConstants.VSStd97CmdID.ViewInBrowser));
                // These IDs are added by AddMenuCommandHandlersAsync. If one was never added,
                // FindCommand returns null and the property set on it throws.
                MenuCommand cmdViewInBrowser = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                cmdViewInBrowser.Visible = browseVisible;
                cmdViewInBrowser.Enabled = browseVisible;

                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, ((int)VSConstants.VSStd97CmdID.BrowseWith));
                MenuCommand cmdBrowseWith = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                cmdBrowseWith.Visible = browseVisible;
                cmdBrowseWith.Enabled = browseVisible;

                // The start page can only be a file-like item: the root, folders and names
                // rejected by SupportsStartPage are all excluded.
                bool startPageVisible = !item.IsRootNode() && !item.IsFolder && SupportsStartPage(name);
                cmdId = new CommandID(VSConstants.VSStd2K, ((int)VSConstants.VSStd2KCmdID.SETASSTARTPAGE));
                MenuCommand cmdSetAsStartPage = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                cmdSetAsStartPage.Visible = startPageVisible;
                cmdSetAsStartPage.Enabled = startPageVisible;

                cmdId = new CommandID(MenuGuids.guidSilverlightCmdId, (int)MenusIds.cmdidSLOpenInBlend);
                MenuCommand cmdOpenInBlend = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                // Needs three conditions together: Blend installed, the item a file, and a name
                // accepted by SupportsExpressionBlend. Enabled simply mirrors Visible.
                cmdOpenInBlend.Visible = _package.ExpressionBlendIsInstalled() &&
                    item.IsFile && SupportsExpressionBlend(name);
                cmdOpenInBlend.Enabled = cmdOpenInBlend.Visible;

                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, ((int)VSConstants.VSStd97CmdID.AddNewItem));
                MenuCommand cmdAddNewItem = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                bool addItemVisible, addItemEnabled;
                // Add New Item state is taken from the inner project's command target rather than
                // computed here, so visible and enabled can differ.
                DoQSOfInnerCommandTgt(VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.AddNewItem, out addItemEnabled, out addItemVisible);
                cmdAddNewItem.Visible = addItemVisible;
                cmdAddNewItem.Enabled = addItemEnabled;
            }
            else
            {
                CommandID cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, ((int)VSConstants.VSStd97CmdID.ViewInBrowser));
                MenuCommand cmdViewInBrowser = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                cmdViewInBrowser.Visible = false;
                cmdViewInBrowser.Enabled = false;

                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, ((int)VSConstants.VSStd97CmdID.BrowseWith));
                MenuCommand cmdBrowseWith = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                cmdBrowseWith.Visible = false;
                cmdBrowseWith.Enabled = false;

                cmdId = new CommandID(VSConstants.VSStd2K, ((int)VSConstants.VSStd2KCmdID.SETASSTARTPAGE));
                MenuCommand cmdSetAsStartPage = (Microsoft.VisualStudio.Shell.OleMenuCommand)mcs.FindCommand(cmdId);
                cmdSetAsStartPage.Visible = false;
                cmdSetAsStartPage.Enabled = false;
            }

            // Runs for both branches, so the view commands are also evaluated for multi-selections
            // and items of other projects.
            ArrayList selectedNodes = new ArrayList();
            AppendSelectedItemsToArray(ref selectedNodes, pHierNew, itemidNew, pMISNew);
            QueryStatusViewCommands(ref selectedNodes);

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Compares the new selection with the cached one by COM identity pointer and item id. Any
        /// multi-selection counts as changed and resets the cache, so returning to a single item
        /// after it counts as changed again. Example: select item 5, then select item 5 again, and
        /// the second call returns false. Select A, then two items, then A again, and each call
        /// returns true.
        /// </summary>
        private bool SelectionHasChanged(IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew)
        {
            bool hasSelectionChanged = false;
            if (pMISNew != null)
            {
                // For multiple selection, have selection changed so context menu is reevaluated
                hasSelectionChanged = true;
                // reset last values
                if (_lastSelectHier != IntPtr.Zero)
                {
                    _lastSelectHier = IntPtr.Zero;
                }
                _lastSelectItemid = uint.MaxValue;
                return hasSelectionChanged;
            }

            IntPtr pUnkNew = IntPtr.Zero;
            try
            {
                if (pHierNew != null)
                {
                    // GetIUnknownForObject adds a reference, which the finally block releases. The
                    // cached value is used only as an identity value for comparison.
                    pUnkNew = Marshal.GetIUnknownForObject(pHierNew);
                }

                // A null hierarchy leaves pUnkNew zero, which matches a cache cleared to zero when
                // the item id is equal too.
                if (itemidNew == _lastSelectItemid && (pUnkNew == _lastSelectHier))
                {
                    return hasSelectionChanged;
                }

                // selection has changed
                hasSelectionChanged = true;
                _lastSelectItemid = itemidNew;
                _lastSelectHier = pUnkNew;
                return hasSelectionChanged;
            }
            finally
            {
                if (pUnkNew != IntPtr.Zero)
                {
                    Marshal.Release(pUnkNew);
                }
            }
        }

        /// <summary>
        /// Forgets the last selection, so the next selection event recomputes the command states.
        /// </summary>
        private void ClearQueryStatusCache()
        {
            _lastSelectHier = IntPtr.Zero;
            // uint.MaxValue is the same value as VSITEMID_NIL. After clearing, an event with a
            // null hierarchy and a NIL item counts as unchanged, while any real item counts as
            // changed.
            _lastSelectItemid = uint.MaxValue;
        }
        #endregion

        /// <summary>
        /// Switches to the main thread first because each later step needs it. The order is:
        /// extenders, property sink, reference events, configuration events, then the
        /// startup-project command.
        /// </summary>
        private async Task DoProjectLoadInitializationAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            await _package.RegisterAutomationExtenderAsync(ProjectBrowseCATID, ProjectAutomationCATID, ProjectCfgBrowseObjCATID);

            await ConnectPropertyEventSinkAsync();

            try
            {
                // Keeping the events object in a field ties the subscription to this project. Any
                // failure reaching the references events is swallowed so loading continues without
                // the check.
                _referenceEvents = RootHierarchyItem.VSProject.Events.ReferencesEvents;
                _referenceEvents.ReferenceAdded += new _dispReferencesEvents_ReferenceAddedEventHandler(OnReferenceAdded);
            }
            catch
            {
                // Ignore errors
            }

            AdviseCfgEvents();

            // For a project that is not an application, Set as Startup Project is registered
            // hidden and disabled, with a handler that does nothing.
            if (IsSilverlightApplication == false)
            {
                OleMenuCommandService mcs = await this.GetServiceAsync<IMenuCommandService>() as OleMenuCommandService;
                if (mcs != null)
                {
                    var cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.SetStartupProject);
                    var menuItem = new OleMenuCommand(DisabledCommand, cmdId);
                    menuItem.Supported = true;
                    menuItem.Visible = false;
                    menuItem.Enabled = false;
                    mcs.AddCommand(menuItem);
                }
            }
        }

        /// <summary>
        /// A reference to an assembly file that is not built for the SL runtime is removed again,
        /// and the user is told why. A file that is not there yet cannot be checked and stays.
        /// </summary>
        private void OnReferenceAdded(Reference pReference)
        {
            ThreadHelper.ThrowIfNotOnUIThread("OnReferenceAdded");
            string path = pReference.Path;
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || SLUtil.IsSilverlightAssembly(path))
            {
                return;
            }
            // The reference is removed before the message is shown. Run waits for
            // ShowMessageBoxAsync to complete before the event handler returns.
            pReference.Remove();
            ThreadHelper.JoinableTaskFactory.Run(async delegate
            {
                await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_Reference_NotSilverlight, Path.GetFileName(path)));
            });
        }

        /// <summary>
        /// Disconnects any earlier sink first so that at most one connection exists. It is called
        /// at load and whenever this project's active configuration changes, because the sink is
        /// tied to that configuration's properties object.
        /// </summary>
        private async Task ConnectPropertyEventSinkAsync()
        {
            await DisconnectPropertyEventSinkAsync();

            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            try
            {
                // Any null step along the way (browse object, configuration settings) or any
                // exception leaves _propertyEvents null after the disconnect above.
                ProjectProperties projProps = new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, _innerVsHierarchy).BrowseObject as ProjectProperties;
                if (projProps != null)
                {
                    VSLangProj.ProjectConfigurationProperties cfgProps = projProps.ActiveConfigurationSettings as VSLangProj.ProjectConfigurationProperties;
                    if (cfgProps != null)
                    {
                        // The cookie is kept so DisconnectPropertyEventSinkAsync can unadvise it
                        // later.
                        _propertyEvents = new ConnectionPointCookie(cfgProps, this, typeof(IPropertyNotifySink));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Safe to call repeatedly: a null field means nothing is connected, and the field is
        /// cleared after disconnecting.
        /// </summary>
        private async Task DisconnectPropertyEventSinkAsync()
        {
            if (_propertyEvents != null)
            {
                await _propertyEvents.DisconnectAsync();
                _propertyEvents = null;
            }
        }

        /// <summary>
        /// Asks the inner hierarchy's root browse object for its configuration provider. Returns
        /// null when the browse object does not implement IVsGetCfgProvider or supplies none.
        /// </summary>
        protected IVsCfgProvider GetCfgProvider()
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetCfgProvider");
            IVsCfgProvider vsCfgProvider = null;
            VsHierarchyItem rootNode = new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, _innerVsHierarchy);
            IVsGetCfgProvider vsGetCfgProvider = rootNode.BrowseObject as IVsGetCfgProvider;
            vsGetCfgProvider?.GetCfgProvider(out vsCfgProvider);
            return vsCfgProvider;
        }

        private void AdviseCfgEvents()
        {
            ThreadHelper.ThrowIfNotOnUIThread("AdviseCfgEvents");
            // A zero cookie means not advised, and this guard prevents a second advise. If the
            // provider is missing or is not IVsCfgProvider2, the cookie stays zero and a later
            // call tries again.
            if (_cfgProviderEvents == 0)
            {
                (GetCfgProvider() as IVsCfgProvider2)?.AdviseCfgProviderEvents(this, out _cfgProviderEvents);
            }
        }

        private void UnadviseCfgEvents()
        {
            ThreadHelper.ThrowIfNotOnUIThread("UnadviseCfgEvents");
            if (_cfgProviderEvents != 0)
            {
                (GetCfgProvider() as IVsCfgProvider2)?.UnadviseCfgProviderEvents(_cfgProviderEvents);
                // Resetting to zero lets AdviseCfgEvents advise again.
                _cfgProviderEvents = 0;
            }
        }

        private async Task AdviseDebuggerEventsAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // A zero cookie means not advised, as for the configuration events above.
            if (_debuggerEventsCookie == 0)
            {
                IVsDebugger debugger = await this.GetServiceAsync<IVsDebugger>();
                // A missing debugger service leaves the cookie zero.
                debugger?.AdviseDebuggerEvents(this, out _debuggerEventsCookie);
            }
        }

        private async Task UnadviseDebuggerEventsAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (_debuggerEventsCookie != 0)
            {
                IVsDebugger debugger = await this.GetServiceAsync<IVsDebugger>();
                debugger?.UnadviseDebuggerEvents(_debuggerEventsCookie);
                // Resetting to zero lets AdviseDebuggerEventsAsync advise again.
                _debuggerEventsCookie = 0;
            }
        }

        #region IVsUpdateSolutionEvents implementation

        /// <summary>
        /// Each solution update event here is forwarded to _innerVsUpdateSolutionEvents when it is
        /// set, and the inner HRESULT is returned. With no inner handler, S_OK is reported. The ref
        /// cancel flag goes straight through, so the inner handler can cancel.
        /// </summary>
        public int UpdateSolution_Begin(ref int fCancelUpdate)
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateSolution_Begin");
            int hr = VSConstants.S_OK;
            if (_innerVsUpdateSolutionEvents != null)
            {
                hr = _innerVsUpdateSolutionEvents.UpdateSolution_Begin(ref fCancelUpdate);
            }

            return hr;
        }

        public int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateSolution_Done");
            int hr = VSConstants.S_OK;
            if (_innerVsUpdateSolutionEvents != null)
            {
                hr = _innerVsUpdateSolutionEvents.UpdateSolution_Done(fSucceeded, fModified, fCancelCommand);
            }

            return hr;
        }

        public int UpdateSolution_StartUpdate(ref int fCancelUpdate)
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateSolution_StartUpdate");
            int hr = VSConstants.S_OK;
            if (_innerVsUpdateSolutionEvents != null)
            {
                hr = _innerVsUpdateSolutionEvents.UpdateSolution_StartUpdate(ref fCancelUpdate);
            }

            return hr;
        }

        public int UpdateSolution_Cancel()
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateSolution_Cancel");
            int hr = VSConstants.S_OK;
            if (_innerVsUpdateSolutionEvents != null)
            {
                hr = _innerVsUpdateSolutionEvents.UpdateSolution_Cancel();
            }

            return hr;
        }

        #endregion

        #region IVsUpdateSolutionEvents2 implementation

        /// <summary>
        /// After forwarding, a configuration change of this project reconnects the property sink to
        /// the new active configuration's properties. The inner HRESULT is returned whatever the
        /// reconnect does, since it swallows its own errors.
        /// </summary>
        public int OnActiveProjectCfgChange(IVsHierarchy hier)
        {
            ThreadHelper.ThrowIfNotOnUIThread("OnActiveProjectCfgChange");
            int hr = VSConstants.S_OK;
            if (_innerVsUpdateSolutionEvents != null)
            {
                hr = _innerVsUpdateSolutionEvents.OnActiveProjectCfgChange(hier);
            }

            if (hier != null && GetProjectFromIVsHierarchy(hier) == this)
            {
                ThreadHelper.JoinableTaskFactory.Run(async delegate
                {
                    await ConnectPropertyEventSinkAsync();
                });
            }

            return hr;
        }

        public int UpdateProjectCfg_Begin(
            IVsHierarchy pHierProj,
            IVsCfg pCfgProj,
            IVsCfg pCfgSln,
            uint dwAction,
            ref int pfCancel)
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateProjectCfg_Begin");
            int hr = VSConstants.S_OK;
            if (_innerVsUpdateSolutionEvents != null)
            {
                // An inner handler that implements only the first interface is skipped, and S_OK
                // is returned.
                IVsUpdateSolutionEvents2 siesTwo = _innerVsUpdateSolutionEvents as IVsUpdateSolutionEvents2;
                if (siesTwo != null)
                {
                    hr = siesTwo.UpdateProjectCfg_Begin(pHierProj, pCfgProj, pCfgSln, dwAction, ref pfCancel);
                }
            }

            return hr;
        }

        public int UpdateProjectCfg_Done(
            IVsHierarchy pHierProj,
            IVsCfg pCfgProj,
            IVsCfg pCfgSln,
            uint dwAction,
            int fSuccess,
            int fCancel)
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateProjectCfg_Done");
            int hr = VSConstants.S_OK;

            try
            {
                // MarkupCompilePass1 runs only when three conditions hold: the update succeeded,
                // dwAction includes the build flag, and the hierarchy is this project. For
                // example, a clean-only action skips it. The target's success flag is not
                // examined, and exceptions are swallowed so forwarding still happens.
                if ((fSuccess != 0) &&
                    ((dwAction & (uint)(VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_BUILD)) != 0) &&
                    (GetProjectFromIVsHierarchy(pHierProj) == this))
                {
                    bool fSuccessBuildTarget;
                    (_innerVsHierarchy as IVsProjectBuildSystem)?.BuildTarget("MarkupCompilePass1", out fSuccessBuildTarget);
                }
            }
            catch
            {
            }

            if (_innerVsUpdateSolutionEvents != null)
            {
                IVsUpdateSolutionEvents2 siesTwo = _innerVsUpdateSolutionEvents as IVsUpdateSolutionEvents2;
                if (siesTwo != null)
                {
                    // Only an inner result that NativeMethods.Failed reports as a failure replaces
                    // hr. Any other inner result is dropped, and S_OK is returned.
                    int innerHr = siesTwo.UpdateProjectCfg_Done(pHierProj, pCfgProj, pCfgSln, dwAction, fSuccess, fCancel);
                    if (NativeMethods.Failed(innerHr))
                    {
                        hr = innerHr;
                    }
                }
            }

            return hr;
        }

        #endregion

        #region IPropertyNotifySink Members

        /// <summary>
        /// Change and edit-request notifications from the active configuration are accepted without
        /// action.
        /// </summary>
        void IPropertyNotifySink.OnChanged(int dispid)
        {
        }

        void IPropertyNotifySink.OnRequestEdit(int dispid)
        {
        }

        #endregion

        #region Command Support Routines

        /// <summary>
        /// Registers this project's handlers with the menu command service. Every command starts
        /// hidden and disabled except Toggle Designer, which starts enabled. OnSelectionChanged and
        /// the view-command query later set the real state. Without the service, nothing is
        /// registered.
        /// </summary>
        private async Task AddMenuCommandHandlersAsync()
        {
            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = await this.GetServiceAsync<IMenuCommandService>() as OleMenuCommandService;
            if (mcs != null)
            {
                //
                // Set the start page
                //
                CommandID cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.SETASSTARTPAGE);
                OleMenuCommand menuItem = new OleMenuCommand(CmdSetAsStartPage, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);
                //
                // Open in Expression Blend
                //
                cmdId = new CommandID(MenuGuids.guidSilverlightCmdId, (int)MenusIds.cmdidSLOpenInBlend);
                menuItem = new OleMenuCommand(CmdOpenInBlend, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                //
                // For items with Designer/Code/Markup, some commands are missing in UIHierarchy.
                // We need to add these to avoid fall back to IVsMenu.
                //
                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewCode);
                // View Code is registered under both the 97 and 2K command sets with the same
                // handler, so either ID reaches CmdViewCode. View Form follows the same pattern
                // below.
                menuItem = new OleMenuCommand(CmdViewCode, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                // ViewCode
                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWCODE);
                menuItem = new OleMenuCommand(CmdViewCode, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewForm);
                menuItem = new OleMenuCommand(CmdViewForm, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                // ViewForm
                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWFORM);
                menuItem = new OleMenuCommand(CmdViewForm, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                // ViewMarkup
                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWMARKUP);
                menuItem = new OleMenuCommand(CmdViewMarkup, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                // ViewComponentDesigner
                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWCOMPONENTDESIGNER);
                menuItem = new OleMenuCommand(CmdViewComponentDesigner, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                //
                // File open and new item
                //
                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.Open);
                menuItem = new OleMenuCommand(CmdOpen, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.AddNewItem);
                menuItem = new OleMenuCommand(CmdAddNewItem, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                //
                // Override toggling designer
                //
                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ToggleDesigner);
                menuItem = new OleMenuCommand(CmdToggleDesigner, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                // Unlike the others, this starts enabled but not visible.
                menuItem.Enabled = true;
                mcs.AddCommand(menuItem);

                //
                // View in Browser, Browser With
                //
                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewInBrowser);
                menuItem = new OleMenuCommand(CmdViewInBrowser, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                cmdId = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.BrowseWith);
                menuItem = new OleMenuCommand(CmdBrowseWith, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                //
                // Disable HTML priority commands
                //
                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.SINGLESTEPINTO);
                // These three IDs are bound to DisabledCommand. Because this service holds them,
                // their status comes from this registration: hidden and disabled, with a handler
                // that does nothing.
                menuItem = new OleMenuCommand(DisabledCommand, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.RUNANALYZERS);
                menuItem = new OleMenuCommand(DisabledCommand, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);

                cmdId = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.TOGGLE_BEBROWSER);
                menuItem = new OleMenuCommand(DisabledCommand, cmdId);
                menuItem.Supported = true;
                menuItem.Visible = false;
                menuItem.Enabled = false;
                mcs.AddCommand(menuItem);
            }
        }

        private void DisabledCommand(object sender, EventArgs e)
        {
            // Nothing to do, this is a disabled command
        }

        /// <summary>
        /// View In Browser command handler
        /// </summary>
        private void CmdViewInBrowser(object sender, EventArgs e)
        {
            // Acts on the first selected node only, and an empty selection does nothing. It
            // differs from CmdBrowseWith only in the second argument passed to DoPreviewAsync.
            ThreadHelper.ThrowIfNotOnUIThread("CmdViewInBrowser");
            ArrayList selectedNodes = new ArrayList();
            GetSelectedNodes(ref selectedNodes);
            if (selectedNodes.Count > 0)
            {
                VsHierarchyItem selinfo = (VsHierarchyItem)selectedNodes[0];
                ThreadHelper.JoinableTaskFactory.Run(async delegate
                {
                    await DoPreviewAsync(selinfo.ProjRelativeUrl(), false, true);
                });
            }
        }

        /// <summary>
        /// Browse With command handler
        /// </summary>
        private void CmdBrowseWith(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdBrowseWith");
            ArrayList selectedNodes = new ArrayList();
            GetSelectedNodes(ref selectedNodes);
            if (selectedNodes.Count > 0)
            {
                VsHierarchyItem selinfo = (VsHierarchyItem)selectedNodes[0];
                ThreadHelper.JoinableTaskFactory.Run(async delegate
                {
                    await DoPreviewAsync(selinfo.ProjRelativeUrl(), true, true);
                });
            }
        }

        /// <summary>
        /// Set As Start Page command handler
        /// </summary>
        private void CmdSetAsStartPage(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdSetAsStartPage");
            ArrayList selectedNodes = new ArrayList();
            GetSelectedNodes(ref selectedNodes);
            if (selectedNodes.Count > 0)
            {
                VsHierarchyItem selectedNode = (VsHierarchyItem)selectedNodes[0];
                // Backslashes become forward slashes, for example "Pages\Home.html" becomes
                // "Pages/Home.html". The start action is set to a specific page together with the
                // URL.
                this.StartPageUrl = selectedNode.PathInHierarchy.Replace('\\', '/');
                DebugStartAction = StartAction.SpecificPage;
            }
        }
        #endregion
    }
}
