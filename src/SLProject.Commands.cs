using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;
using Microsoft.VisualStudio.Web.TemplateWizard;
using Microsoft.VisualStudio.Web.Application;
using System.Runtime.Versioning;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Silverlight
{
internal partial class SLProject : FlavoredProjectBase, IVsProjectFlavorCfgProvider
                                                , IPersistXMLFragment
                                                , IVsSelectionEvents
                                                , IVsPersistHierarchyItem, IVsPrivateSLInterface
                                                , IVsHierarchyDropDataSource
                                                , IVsRunningDocTableEvents
                                                , IVsRunningDocTableEvents2
                                                , IVsRunningDocTableEvents3
                                                , IVsProjectUpgrade
                                                , IVsProject
                                                , IVsProject2
                                                , IVsProject3
                                                , IPropertyNotifySink
                                                , IVsUpdateSolutionEvents2
                                                , IVsUpdateSolutionEvents
                                                , IVsFilterAddProjectItemDlg
                                                , IVsTrackProjectDocumentsEvents3
                                                , IVsCfgProviderEvents
                                                , IVsDebuggerEvents
                                                , IPersistFileFormat
                                                , IPersist
                                                , IVsAsynchOpenFromSccProjectEvents
                                                , IVsProjectSpecialFiles
                                                , EnvDTE80.IInternalExtenderProvider
                                                , IVsProjectFlavorReferences
                                                , IVsComponentUser
                                                , IVbCompilerHost
                                                , IVsSilverlightProject
                                                , Microsoft.VisualStudio.OLE.Interop.IServiceProvider
                                                , IVsProjectFlavorReferenceManager
                                                , IVsReferenceManagerUser
{

        private void CmdOpenInBlend(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdOpenInBlend");
            ArrayList nodeList = new ArrayList();
            GetSelectedNodes(ref nodeList);

            // The command acts on exactly one item. A multi-selection or an empty selection does
            // nothing.
            if (nodeList.Count != 1)
            {
                return;
            }
            VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);

            if (!vsItem.IsFile || !SupportsExpressionBlend(vsItem.Name))
            {
                return;
            }
            //Always save before Blend
            IVsSolution vsSolution = ThreadHelper.JoinableTaskFactory.Run(async () => await GetServiceAsync<IVsSolution>());
            if (vsSolution != null)
            {
                // The project is saved first so the external tool opens the file as it stands on
                // disk.
                int hr = vsSolution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_ForceSave, this, 0);

                // A cancelled save stops the command without opening the file. Only a real failure
                // is turned into an exception.
                if (hr == VSConstants.E_ABORT ||
                    hr == VSConstants.OLE_E_PROMPTSAVECANCELLED)
                {
                    return;
                }
                else if (NativeMethods.Failed(hr))
                {
                    throw new COMException(ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.GetErrorInfoAsync()), hr);
                }
            }

            // The page is passed as a path relative to the project file.
            _package.OpenPageInExpressionBlend(ProjectFile, vsItem.ProjRelativePath());
        }

        // this exec handler is called if the user invokes Code from
        // the context menu.
        private void CmdViewCode(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdViewCode");
            ArrayList nodeList = new ArrayList();
            GetSelectedNodes(ref nodeList);

            if (nodeList.Count != 1)
            {
                return;
            }
            VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);
            uint item = vsItem.VsItemID;

            if (vsItem.IsFile)
            {
                if (this.CanHaveCodeBehind(vsItem.Name))
                {
                    // For a page that can own code-behind, the code child is opened instead. If
                    // there is no child, ViewCode runs on the page itself.
                    VsHierarchyItem codeItem = ThreadHelper.JoinableTaskFactory.Run(async () => await GetCodeBehindItemAsync(vsItem));
                    if (null != codeItem)
                    {
                        item = codeItem.VsItemID;
                    }
                }
            }

            Guid g = VSConstants.GUID_VSStandardCommandSet97;
            base.ExecCommand(item, ref g, (uint)VSConstants.VSStd97CmdID.ViewCode, 0, IntPtr.Zero, IntPtr.Zero);
        }

        // this exec handler is called if the user invokes Designer from
        // the context menu.
        private void CmdViewForm(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdViewForm");
            ArrayList nodeList = new ArrayList();
            GetSelectedNodes(ref nodeList);

            if (nodeList.Count != 1)
            {
                return;
            }
            VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);
            uint item = vsItem.VsItemID;

            if (vsItem.IsFile)
            {
                string relPath = vsItem.Name;
                if (!this.SupportsDesigner(relPath))
                {
                    // this could be a code behind file - in which case we are going to 
                    // want to open up the parent
                    VsHierarchyItem parentItem = vsItem.Parent;
                    // A code-behind file has no designer of its own, so its parent page is shown
                    // in the designer when that parent supports one.
                    if (null != parentItem && parentItem.IsFile && this.SupportsDesigner(parentItem.Name))
                    {
                        item = parentItem.VsItemID;
                    }
                }
            }

            Guid g = VSConstants.GUID_VSStandardCommandSet97;
            base.ExecCommand(item, ref g, (uint)VSConstants.VSStd97CmdID.ViewForm, 0, IntPtr.Zero, IntPtr.Zero);
        }

        // this exec handler is called if the user invokes Add New Item from
        // the context menu.
        private void CmdAddNewItem(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdAddNewItem");
            ArrayList nodeList = new ArrayList();
            GetSelectedNodes(ref nodeList);

            // Add new file only supports single selection
            if (nodeList.Count == 1)
            {

                // Convert VSHierarchyItems to VSItemIDs
                // for all those selected VSHierarchyItems.
                uint itemId = ((VsHierarchyItem)nodeList[0]).VsItemID;
                Guid g = VSConstants.GUID_VSStandardCommandSet97;

                // Batch editing wraps the dialog so that all project file changes made while
                // adding the item are committed together. The finally block ends the batch even if
                // the command throws.
                IVsProjectBuildSystem buildSystem = this as IVsProjectBuildSystem;
                if (null != buildSystem)
                    buildSystem.StartBatchEdit();

                try
                {
                    base.ExecCommand(itemId, ref g, (uint)VSConstants.VSStd97CmdID.AddNewItem, 0, IntPtr.Zero, IntPtr.Zero);
                }
                finally
                {
                    if (null != buildSystem)
                        buildSystem.EndBatchEdit();
                }
            }
        }

        // this exec handler is called if the user invokes Open from
        // the context menu.
        private void CmdOpen(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdOpen");
            ArrayList nodeList = new ArrayList();
            GetSelectedNodes(ref nodeList);

            // Open file only supports single selection
            if (nodeList.Count == 1)
            {
                // Convert VSHierarchyItems to VSItemIDs
                // for all those selected VSHierarchyItems.
                uint itemId = ((VsHierarchyItem)nodeList[0]).VsItemID;
                Guid g = VSConstants.GUID_VSStandardCommandSet97;
                base.ExecCommand(itemId, ref g, (uint)VSConstants.VSStd97CmdID.Open, 0, IntPtr.Zero, IntPtr.Zero);
            }
        }

        // this exec handler is called if the user invokes Toggle Designer from
        // the context menu.
        // Based on the currently opened view (either form, code, or markup) we will need
        // to figure out the matching target and display that in the editor.
        private void CmdToggleDesigner(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CmdToggleDesigner");
            ArrayList nodeList = new ArrayList();
            GetSelectedNodes(ref nodeList);

            // ToggleDesigner only supports single selection
            if (nodeList.Count != 1)
            {
                return;
            }
            VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);

            // If the user has selected the editor node in the project hierarchy,
            // then take the edit document view instead.
            VsHierarchyItem selectedDocument = ThreadHelper.JoinableTaskFactory.Run(async () => await VsHierarchyItem.SelectedDocumentAsync());
            // The selection is switched to the active document only when it belongs to the same
            // hierarchy but is a different item, so a document from another project never replaces
            // the selection.
            if (selectedDocument != null
                && selectedDocument.Hierarchy == vsItem.Hierarchy
                && selectedDocument.VsItemID != vsItem.VsItemID)
                vsItem = selectedDocument;

            // try to switch to code if we are currently in a designer
            if (!ThreadHelper.JoinableTaskFactory.Run(async () => await CmdToggleDesignerImplAsync(vsItem)))
            {
                Guid g = VSConstants.GUID_VSStandardCommandSet97;
                // If neither the code-behind switch nor the parent-designer switch applies, the
                // command falls back to the inner target's standard Toggle Designer command.
                base.ExecCommand(vsItem.VsItemID, ref g, (uint)VSConstants.VSStd97CmdID.ToggleDesigner, 0, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private async Task<bool> CmdToggleDesignerImplAsync(VsHierarchyItem vsItem)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (null != vsItem && vsItem.IsFile)
            {
                string filename = vsItem.Name;
                // First path )
                // This call view code action. 
                if (this.CanHaveCodeBehind(filename))
                {
                    VsHierarchyItem codeItem = await GetCodeBehindItemAsync(vsItem);
                    if (null != codeItem)
                    {
                        Guid g = VSConstants.GUID_VSStandardCommandSet97;
                        base.ExecCommand(codeItem.VsItemID, ref g, (uint)VSConstants.VSStd97CmdID.Open, 0, IntPtr.Zero, IntPtr.Zero);
                        return true;
                    }
                }
                // Second path ( Switch between *.xaml and *.xaml.*)
                // This call view design action.
                else if (await LooksLikeCodeBehindFileAsync(filename))
                {
                    VsHierarchyItem parentNode = vsItem.Parent;
                    bool bHasParentCodeBehind = (null != parentNode
                                              && parentNode.IsFile
                                              && CanHaveCodeBehind(parentNode.Name)
                                              && (await GetCodeBehindItemAsync(parentNode) != null));

                    if (bHasParentCodeBehind)
                    {
                        // An already open frame for the parent is just brought forward so its
                        // current view is kept. Otherwise the parent is opened with the default
                        // editor.
                        IVsWindowFrame frame = parentNode.DocumentFrame();
                        if (null != frame)
                        {
                            frame.Show();
                            return true;
                        }
                        else
                        {
                            Guid g = VSConstants.GUID_VSStandardCommandSet97;
                            base.ExecCommand(parentNode.VsItemID, ref g, (uint)VSConstants.VSStd97CmdID.Open, 0, IntPtr.Zero, IntPtr.Zero);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
  
  // this exec handler is called if the user invokes Markup from
  // the context menu.
  private void CmdViewMarkup(object sender, EventArgs e)
  {
    ThreadHelper.ThrowIfNotOnUIThread("CmdViewMarkup");
    ArrayList nodeList = new ArrayList();
    GetSelectedNodes(ref nodeList);

    if (nodeList.Count != 1)
    {
      return;
    }
    VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);

    Guid g = VSConstants.GUID_VSStandardCommandSet97;
    base.ExecCommand(vsItem.VsItemID, ref g, (uint)VSConstants.VSStd97CmdID.ViewCode, 0, IntPtr.Zero, IntPtr.Zero);
  }

  // this exec handler is called if the user invokes View Component Designer from
  // the context menu.
  private void CmdViewComponentDesigner(object sender, EventArgs e)
  {
    ThreadHelper.ThrowIfNotOnUIThread("CmdViewComponentDesigner");
    ArrayList nodeList = new ArrayList();
    GetSelectedNodes(ref nodeList);

    if (nodeList.Count != 1)
    {
      return;
    }
    VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);

    if (vsItem.IsFile)
    {
            string relpath = vsItem.Name;
            if (this.CanHaveCodeBehind(relpath))
            {
                VsHierarchyItem codeItem = ThreadHelper.JoinableTaskFactory.Run(async () => await GetCodeBehindItemAsync(vsItem));
                if (null != codeItem)
                {
                    // Nothing happens when the file cannot own code-behind or has no code child.
                    codeItem.OpenDesigner();
                }
      }
    }
  }
        internal void QueryStatusViewCommands(ref ArrayList nodeList)
        {
            ThreadHelper.ThrowIfNotOnUIThread("QueryStatusViewCommands");
            try
            {
                bool bEnableViewFormCommand = false;
                bool bShowViewFormCommand = false;
                bool bEnableViewCodeCommand = false;
                bool bShowViewCodeCommand = false;
                bool bShowViewMarkup = false;
                bool bShowViewComponentDesigner = false;
                // With zero or several items selected, every view command stays hidden and
                // disabled.
                if (nodeList.Count == 1)
                {
                    VsHierarchyItem vsItem = ((VsHierarchyItem)nodeList[0]);
                    // check the file for support of ViewCode and ViewDesigner
                    if (vsItem.IsFile)
                    {
                        string relpath = vsItem.Name;

                        // check to see if current node is Silverlight.xaml - if so, should always be able to see codebehind
                        bShowViewMarkup = this.SupportsMarkup(relpath);
                        bool bToggleDesignerCanShowDesigner = this.SupportsDesigner(relpath);
                        bShowViewComponentDesigner = this.SupportsComponentDesigner(relpath);

                        // A file that has a designer or can own code-behind always gets ViewCode
                        // enabled. For any other file, the inner target decides.
                        if (bToggleDesignerCanShowDesigner || this.CanHaveCodeBehind(relpath))
                        {
                            // the current node should have code 
                            bEnableViewCodeCommand = true;
                            bShowViewCodeCommand = true;
                        }
                        else
                        {
                            // if the file does not support either markup/code, then default to script
                            // for ViewCode command
                            DoQSOfInnerCommandTgt(VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.ViewCode,
                                out bEnableViewCodeCommand, out bShowViewCodeCommand);
                        }

                        VsHierarchyItem parentItem = vsItem.Parent;
                        // next we need to check for ViewForm requests - if the parent node
                        // is a Silverlight.xaml or if the node supports designer views, then we need 
                        // to show the form view
                        if (bToggleDesignerCanShowDesigner ||
                            (null != parentItem
                                && parentItem.IsFile
                                && this.SupportsDesigner(parentItem.Name) == true))
                        {
                            bShowViewFormCommand = true;
                            bEnableViewFormCommand = true;
                        }
                        else
                        {
                            DoQSOfInnerCommandTgt(VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.ViewForm, out bEnableViewFormCommand, out bShowViewFormCommand);
                        }

                    }
                    else
                    {
                        // get the default implementations to check the other types
                        DoQSOfInnerCommandTgt(VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.ViewCode, out bEnableViewCodeCommand, out bShowViewCodeCommand);
                        DoQSOfInnerCommandTgt(VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.ViewForm, out bEnableViewFormCommand, out bShowViewFormCommand);
                    }
                }
                OleMenuCommandService serv = ThreadHelper.JoinableTaskFactory.Run(async () => (await GetServiceAsync<IMenuCommandService>()) as OleMenuCommandService);
                if (null != serv)
                {
                    CommandID cmd = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewCode);
                    // The cast and the property sets assume every command is registered. A missing
                    // one throws, and the catch below only reports it in debug builds.
                    OleMenuCommand menu = (OleMenuCommand)serv.FindCommand(cmd);
                    menu.Visible = bShowViewCodeCommand;
                    menu.Enabled = bEnableViewCodeCommand;

                    // The code-behind command mirrors ViewCode's state, and the designer command
                    // mirrors ViewForm's, so both menu pairs always agree.
                    cmd = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWCODE); //View in Code Behind
                    menu = (OleMenuCommand)serv.FindCommand(cmd);
                    menu.Visible = bShowViewCodeCommand;
                    menu.Enabled = bEnableViewCodeCommand;

                    cmd = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewForm);
                    menu = (OleMenuCommand)serv.FindCommand(cmd);
                    menu.Visible = bShowViewFormCommand;
                    menu.Enabled = bEnableViewFormCommand;


                    cmd = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWFORM); //View in Designer
                    menu = (OleMenuCommand)serv.FindCommand(cmd);
                    menu.Visible = bShowViewFormCommand;
                    menu.Enabled = bEnableViewFormCommand;

                    cmd = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWMARKUP);
                    menu = (OleMenuCommand)serv.FindCommand(cmd);
                    // The markup and component designer commands use the same flag for both
                    // visible and enabled.
                    menu.Visible = bShowViewMarkup;
                    menu.Enabled = bShowViewMarkup;

                    cmd = new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWCOMPONENTDESIGNER); //View in Component Designer
                    menu = (OleMenuCommand)serv.FindCommand(cmd);
                    menu.Visible = bShowViewComponentDesigner; 
                    menu.Enabled = bShowViewComponentDesigner;

                    // Handle the Open command - now that we have an editor factory, open should open based on the
                    // preferred editor type
                    // check for open on provided item
                    bool bIsOpenSupported;
                    bool bIsOpenVisible;
                    // The state of Open always comes from the inner target, even when the
                    // selection is empty or holds several items.
                    DoQSOfInnerCommandTgt(VSConstants.GUID_VSStandardCommandSet97,
                        (uint)VSConstants.VSStd97CmdID.Open, out bIsOpenSupported, out bIsOpenVisible);
                    cmd = new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.Open);
                    menu = (OleMenuCommand)serv.FindCommand(cmd);
                    menu.Visible = bIsOpenVisible;
                    menu.Enabled = bIsOpenSupported;
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed so that a failed status query never escapes into the
                // shell. Any menu states already set remain in place.
                Debug.Fail("Unexpected exception, trace: " + Environment.StackTrace);
            }
        }
  
  internal void DoQSOfInnerCommandTgt(Guid guid, uint cmdid, out bool enabled, out bool visible)
  {
    ThreadHelper.ThrowIfNotOnUIThread("DoQSOfInnerCommandTgt");
    enabled = false;
    visible = false;
    // With no inner target, or when the command is not reported as supported, both outputs stay
    // false.
    if (null != _innerOleCommandTarget)
    {
      var cmds = new OLECMD[1];
      cmds[0].cmdf = 0;
      cmds[0].cmdID = cmdid;
      int hr = _innerOleCommandTarget.QueryStatus(ref guid, 1, cmds, IntPtr.Zero);
      if (ErrorHandler.Succeeded(hr) && ((cmds[0].cmdf & (uint)OLECMDF.OLECMDF_SUPPORTED) != 0))
      {
        enabled = (cmds[0].cmdf & (uint)OLECMDF.OLECMDF_ENABLED) != 0;
        // Visibility is the inverse of the INVISIBLE flag, so a supported command without that
        // flag counts as visible.
        visible = (cmds[0].cmdf & (uint)OLECMDF.OLECMDF_INVISIBLE) == 0;
      }
    }
  }
  
  // returns true iff the command is from the view submenu
  internal bool IsViewFormCommand(ref Guid guid, uint cmdid)
  {
    // Both the standard-97 ViewForm id and VIEWFORM in the 2K set count as a view-form request.
    return cmdid == (uint)VSConstants.VSStd97CmdID.ViewForm && guid.CompareTo(VSConstants.GUID_VSStandardCommandSet97) == 0
        || cmdid == (uint)VSConstants.VSStd2KCmdID.VIEWFORM && guid.CompareTo(VSConstants.VSStd2K) == 0;
  }
  
  // will test the given filename to see if it ends with one of the given extensions
  internal bool EndsWithExtension(string filename, string[] extensions)
  {
    // A null or empty extension list, or an empty file name, always gives false.
    if (extensions == null || extensions.Length == 0 || string.IsNullOrEmpty(filename))
        return false;
        
    foreach (string extension in extensions)
    {
        if (filename.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            return true;
    }
    return false;
  }

  internal bool SupportsPreview(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsPreview) != 0;
  }

  internal bool SupportsDesignerFile(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsDesignerFile) != 0;
  }

  internal bool CanHaveCodeBehind(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.CanHaveCodeBehind) != 0;
  }
  
  internal bool SupportsDesigner(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsDesigner) != 0;
  }
  
  internal bool SupportsComponentDesigner(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsComponentDesigner) != 0;
  }
  
  internal bool SupportsMarkup(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsMarkup) != 0;
  }

  internal bool SupportsStartPage(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsStartPage) != 0;
  }
  
  /// <summary>
  /// Returns true if the filename should be opened with Expression Blend
  /// </summary>
  internal bool SupportsExpressionBlend(string filename)
  {
      return (_package.GetExtensionInfo(filename) & ExtInfo.SupportsExpressionBlend) != 0;
  }

  internal async Task<bool> LooksLikeCodeBehindFileAsync(string filename)
  {
    // The extension list is built once and cached, so a later change to the code file extension is
    // not picked up.
    if (_extensionsLooksLikeCodeBehindFile == null)
    {
      string requiredDesignerFileExtension = await CodeFileExtensionAsync();

      // Example: with a ".cs" code extension, the list holds ".xaml.cs" and matches "Page.xaml.cs"
      // regardless of case.
      _extensionsLooksLikeCodeBehindFile = new string[]{
                                    ".xaml" + requiredDesignerFileExtension
                                };
    }
    return EndsWithExtension(filename, _extensionsLooksLikeCodeBehindFile);
  }
  
  internal bool ShouldNotHaveNumericalSuffix(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.WithoutNumericalSuffix) != 0;
  }
 
  internal bool NeedsToBeMarkedContent(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.NeedToBeMarkedContent) != 0;
  }
  internal bool NeedsToBeMarkedResource(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.NeedToBeMarkedResource) != 0;
  }
  internal bool NeedsToBeMarkedNone(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.NeedToBeMarkedNone) != 0;
  }

  internal string GetDefaultItemType(string filename)
  {
    // The checks run in a fixed order. A file flagged for more than one type gets Resource first,
    // then None, then Content. A file with none of these flags returns null.
    if (NeedsToBeMarkedResource(filename))
      return "Resource";
    if (NeedsToBeMarkedNone(filename))
      return "None";
    if (NeedsToBeMarkedContent(filename))
      return "Content";
    return null;
  }

  internal bool NeedsXamlGenerator(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.NeedsXamlGenerator) != 0;
  }

  internal bool NeedsToBeMarkedDoNotCopy(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.NeedsToBeMarkedDoNotCopy) != 0;
  }

  internal bool IsContentTypeData(string filename)
  {
    return (_package.GetExtensionInfo(filename) & ExtInfo.ContentTypeData) != 0;
  }

  // Given an item in the hierarchy, return the code-behind child item of this node
  // If there is no child for this node then null is returned
  internal async Task<VsHierarchyItem> GetCodeBehindItemAsync(VsHierarchyItem vsItem)
  {
    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
    string filename = vsItem.Name;

    // figure out our code behind extension
    string requiredCodeFileName = filename + await CodeFileExtensionAsync();

    // only get the immediate children
    for (VsHierarchyItem child = vsItem.FirstChild(false); null != child; child = child.NextSibling(false))
    {
      if (string.Compare(child.Name, requiredCodeFileName, StringComparison.OrdinalIgnoreCase) == 0)
      {
        return child;
      }
    }
    return null;
  }
  
        // get all the selected nodes within the project
        // this is a little annoying since IVsMultiItemSelect has two
        // possible methods of returning the selection.
        //
        // thus my call can receive any of the following:
        // 1. a return code indicating a fatal error
        // 2. no items selected
        // 3. a single item selected
        // 4. multiple items selected
        //
        public int GetSelectedNodes(ref ArrayList nodeList)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetSelectedNodes");
            int hr = Microsoft.VisualStudio.VSConstants.S_OK;
            // This starts as the nil item, so if the call below fails before writing it, nothing
            // is treated as selected.
            uint nCurrentSelectionItemId = VSConstants.VSITEMID_NIL;
            IVsHierarchy pIVsHierarchy = null;
            IVsMonitorSelection svcMonitorSelection = ThreadHelper.JoinableTaskFactory.Run(async () => await GetServiceAsync<IVsMonitorSelection>());
            if (null == svcMonitorSelection)
            {
                return Microsoft.VisualStudio.VSConstants.E_FAIL;
            }
            IntPtr pvHier = IntPtr.Zero, pvVotedForItem = IntPtr.Zero;
            IVsMultiItemSelect pIVsMultiItemSelect;
            // Get IVsMultiItemSelect or IVsHierarchy / item ID
            hr = svcMonitorSelection.GetCurrentSelection(out pvHier,
                                                         out nCurrentSelectionItemId,
                                                         out pIVsMultiItemSelect,
                                                         out pvVotedForItem);
            // On failure neither returned pointer is released. Callers get the HRESULT and an
            // untouched list.
            if (hr < 0) //failed
            {
                return hr;
            }

            // Release the hierarchy we got back, since we don't need it
            if (IntPtr.Zero != pvVotedForItem)
                System.Runtime.InteropServices.Marshal.Release(pvVotedForItem);

            // If we got a hierarchy back, then we can convert it into an IVsHierarchy
            if (IntPtr.Zero != pvHier)
            {
                // The managed wrapper keeps its own reference, so the raw pointer can be released
                // right after conversion. If it is not released, the hierarchy's COM count leaks
                // on every query.
                pIVsHierarchy = Marshal.GetObjectForIUnknown(pvHier) as IVsHierarchy;
                Marshal.Release(pvHier);
            }
            return AppendSelectedItemsToArray(ref nodeList, pIVsHierarchy, nCurrentSelectionItemId, pIVsMultiItemSelect);
        }

        private int AppendSelectedItemsToArray(ref ArrayList nodeList, IVsHierarchy pIVsHierarchy, uint itemid, IVsMultiItemSelect pIVsMultiItemSelect)
        {
            ThreadHelper.ThrowIfNotOnUIThread("AppendSelectedItemsToArray");
            int hr = VSConstants.S_OK;
            if (VSConstants.VSITEMID_NIL == itemid)
            //nothing selected
            {
                // A nil item id returns S_FALSE and leaves the list unchanged, so callers that
                // only check Count treat "nothing selected" the same as "not our project".
                return VSConstants.S_FALSE;
            }

            if (VSConstants.VSITEMID_SELECTION != itemid)
            {
                if (GetProjectFromIVsHierarchy(pIVsHierarchy) == this)
                {
                    nodeList.Add(new VsHierarchyItem(itemid, pIVsHierarchy));
                }
            }
            else if (null != pIVsMultiItemSelect)
            {
                uint numItemsSelected;
                int fSingleHierarchy;
                hr = pIVsMultiItemSelect.GetSelectionInfo(out numItemsSelected, out fSingleHierarchy);
                if (hr < 0)
                {
                    return hr;
                }
                if (0 != numItemsSelected)
                {
                    bool fSameHier = fSingleHierarchy != 0;
                    // A multi-selection in one hierarchy is accepted only if that hierarchy is
                    // this project. A mixed selection is always walked item by item so this
                    // project's items can still be picked out.
                    if ((fSameHier && GetProjectFromIVsHierarchy(pIVsHierarchy) == this)
                         || (!fSameHier)
                       )
                    {
                        // The array is sized from numItemsSelected and every slot is first set to
                        // a nil item id and a null hierarchy, so a slot GetSelectedItems leaves
                        // unfilled never holds a stale value.
                        VSITEMSELECTION[] items = new VSITEMSELECTION[numItemsSelected];
                        if (null != items)
                        {
                            for (int i = 0; i < numItemsSelected; i++)
                            {
                                items[i].itemid = VSConstants.VSITEMID_NIL;
                                items[i].pHier = null;
                            }
                            uint fGrabFlags = 0;
                            hr = pIVsMultiItemSelect.GetSelectedItems(fGrabFlags, numItemsSelected, items);
                            if (hr < 0)
                            {
                                return hr;
                            }
                            for (int i = 0; i < numItemsSelected; i++)
                            {
                                // When the selection spans several hierarchies, each item is
                                // filtered on its own. When it is a single hierarchy, the project
                                // check above has already passed, so every item is taken.
                                if (fSameHier || GetProjectFromIVsHierarchy(items[i].pHier) == this)
                                {
                                    nodeList.Add(new VsHierarchyItem(items[i].itemid, items[i].pHier));
                                }
                            }
                        }
                        else
                        {
                            hr = VSConstants.E_OUTOFMEMORY;
                        }
                    }
                }
            }
            else
            {
                hr = VSConstants.E_UNEXPECTED; // should never get this - nil handled above, project and within project should be covered above
            }
            return hr;
        }

        // this reduces multiple selection items down into the smallest set of parents 
        // that have selected items as descendants
        //
        // this is useful since you can only expand to descendants
        public void ReduceSelection(ref ArrayList nodeList)
        {
            ThreadHelper.ThrowIfNotOnUIThread("ReduceSelection");
            // this is O(n^2) complexity in terms of the number of nodes selected
            //
            // this will move parents to the head of the list, and will remove duplicate nodes
            ArrayList added = new ArrayList();
            // Each pass takes the head and drops any later node that lies under it. If the head
            // itself lies under a later node, the head is discarded instead. Duplicates are
            // removed because each node counts as its own ancestor through HasAncestor. Example:
            // [A/B, A, C] ends as [A, C].
            while (nodeList.Count > 0)
            {
                VsHierarchyItem head = (VsHierarchyItem)nodeList[0];
                nodeList.RemoveAt(0);

                // check for project equality - if we have the project selected, nothing else matters
                if (head.VsItemID == VSConstants.VSITEMID_ROOT)
                {
                    nodeList.RemoveRange(0, nodeList.Count);
                    nodeList.Add(head);
                    return;
                }
                for (int i = 0; i < nodeList.Count; i++)
                {
                    VsHierarchyItem check = (VsHierarchyItem)nodeList[i];
                    if (head.HasAncestor(check))
                    {
                        head = null;
                        break;
                    }
                    else if (check.HasAncestor(head))
                    {
                        nodeList.RemoveAt(i);
                        // Stepping back one keeps the index on the element that moved into the
                        // removed slot.
                        --i;
                    }
                }
                if (null != head)
                {
                    added.Add(head);
                }
            }
            // now add all the nodes that haven't been added to the back
            foreach (VsHierarchyItem hitem in added)
                nodeList.Add(hitem);
        }

        internal bool PathUnderProject(string pathIn, out string relPath)
        {
            ThreadHelper.ThrowIfNotOnUIThread("PathUnderProject");
            relPath = null;
            bool pathUnderProject = false;
            // The match ignores case and only checks the prefix. The relative path keeps whatever
            // follows ProjectDirectory, so it has no leading separator only if ProjectDirectory
            // ends with one. relPath stays null when the path is outside the project.
            if (pathIn.StartsWith(ProjectDirectory, true, CultureInfo.InstalledUICulture))
            {
                pathUnderProject = true;
                relPath = pathIn.Remove(0, ProjectDirectory.Length);
            }
            return pathUnderProject;
        }

        /// <summary>
        /// Implementation of DoPreview from IVsSilverlightProject. Gets the necessary
        /// project URLs and delegates UI to the package.
        /// </summary>
        /// <param name="strRelativeUrl">Relative URL of the webpage to preview.</param>
        /// <param name="bBuildFirst">Whether the project must be built prior to showing the preview.</param>
        internal async Task DoPreviewAsync(string strRelativeUrl, bool bPreviewWith, bool bBuildFirst)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            int hr;

            // Figure out whether we want to build first.
            if (bBuildFirst)
            {
                // Build the project.
                hr = await BuildProjectAsync();
                // S_FALSE from the build means it finished with errors. The user can still choose
                // to preview. Any other failure is thrown with the shell's error text.
                if (VSConstants.S_FALSE == hr)
                {
                    //if build errors occured, ask if are willing to preview
                    if (await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_BuildFailed_PreviewAnyway), MessageBoxButtons.YesNo) == DialogResult.No)
                        return;
                }
                else if (NativeMethods.Failed(hr))
                {
                    IVsUIShell shell = await GetServiceAsync<IVsUIShell>();
                    shell.GetErrorInfo(out string bstrErrorMsg);
                    throw new COMException(bstrErrorMsg, hr);
                }
            }
            else  //to ensure that client does not see an unsaved dialog after preview is on browser
            {
                // The user is asked only when documents are dirty. Answering No previews what is
                // on disk without saving.
                bool bSaveNecessary = await ProjectContainsDirtyDocumentsAsync();
                if (bSaveNecessary)
                    bSaveNecessary = await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_SaveBeforePreview), MessageBoxButtons.YesNo) == DialogResult.Yes;
                if (bSaveNecessary)
                {
                    // The raw option value is passed unchanged to SaveSolutionElement; any failed
                    // HRESULT, including a cancelled prompt, is rethrown here as a COMException,
                    // unlike the Blend command, which returns quietly on cancel.
                    var saveOptions = (__VSSLNSAVEOPTIONS)28;

                    IVsSolution sol = await GetServiceAsync<IVsSolution>();
                    hr = sol.SaveSolutionElement((uint)saveOptions, this, 0);
                    if (NativeMethods.Failed(hr))
                    {
                        IVsUIShell shell = await GetServiceAsync<IVsUIShell>();
                        shell.GetErrorInfo(out string bstrErrorMsg);
                        throw new COMException(bstrErrorMsg, hr);
                    }
                }
            }

            string url;
            if (string.IsNullOrEmpty(strRelativeUrl))  // preview all private files with the Debug config (loose files inside the project)
                url = DebugUrl;
            else                                       // preview a file using the Browse config (file deployed within a xap)
            {
                url = BrowseUrl;
                // Ensure that the url is terminated with '/' plus the relative url.
                if (!url.EndsWith("/"))
                    url += "/";
                url += strRelativeUrl;
            }

            // Display the page.
            await LaunchWebBrowserAsync(url,bPreviewWith);
        }
    }
}
