using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using hresult = Microsoft.VisualStudio.Silverlight.NativeMethods;
using EnvDTE;
using EnvDTE80;
using VSLangProj;
using VSLangProj2;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.VisualStudio.VWDCommon;
using Microsoft.VisualStudio.Web.Application;
using Microsoft.VisualStudio.Web.Silverlight;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Silverlight specific project flavor
    /// </summary>
    internal partial class SLProject : FlavoredProjectBase,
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
        OleInterop.IPropertyNotifySink,
        IVsUpdateSolutionEvents2,
        IVsUpdateSolutionEvents,
        IVsFilterAddProjectItemDlg,
        IVsTrackProjectDocumentsEvents3,
        IVsCfgProviderEvents,
        IVsDebuggerEvents,
        IPersistFileFormat,
        OleInterop.IPersist,
        IVsAsynchOpenFromSccProjectEvents,
        IVsProjectSpecialFiles,
        IInternalExtenderProvider,
        IVsProjectFlavorReferences,
        IVsComponentUser,
        IVbCompilerHost,
        IVsSilverlightProject,
        IServiceProvider,
        IVsProjectFlavorReferenceManager,
        IVsReferenceManagerUser
    {
        #region FlavoredProjectBase Overrides
        /// <summary>
        /// Handles renaming of the codebehind when a file that can have one is renamed
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="oldName">Old name</param>
        protected async Task OnFileRenamedAsync(VsHierarchyItem item, string oldName)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (_innerVsProject != null)
            {
                string newName = item.FullPath();
                // Only items that can own code-behind are followed up. The project must have an
                // inner IVsProject.
                if (CanHaveCodeBehind(newName))
                {
                    await OnCodeBehindOwnerRenamedAsync(item, newName, oldName);
                }
            }
        }
        /// <summary>
        /// Renames the codebehind of a renamed item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="mkDocument">Name (for Silverlight it includes the path)</param>
        /// <param name="oldName">Old name</param>
        protected async Task OnCodeBehindOwnerRenamedAsync(VsHierarchyItem item, string mkDocument, string oldName)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // Swallows every failure: a code-behind that cannot be found or renamed must never
            // make the owner's rename fail.
            try
            {
                string strNewName = item.Name;
                VsHierarchyItem codeBehindItem = await GetCodeBehindItemAsync(item);
                // The code-behind is found by name. For the old name "Page.xaml" with ".cs" it
                // looks for "Page.xaml.cs", and the new name becomes "<new name>.cs".
                string oldCodeBehindFilename = oldName + await CodeFileExtensionAsync();
                string newCodeBehindFilename = strNewName + await CodeFileExtensionAsync();
                if (codeBehindItem == null)
                {
                    // find a code-behind
                    VsHierarchyItem child = item.FirstChild();

                    while (child != null)
                    {
                        // The child's name is compared without case. The first match wins.
                        if (string.Compare(child.Name, oldCodeBehindFilename, StringComparison.OrdinalIgnoreCase) == 0)
                            break;
                        child = child.NextSibling();
                    }
                    if (child != null)
                    {
                        // Rename the code behind
                        EnvDTE.ProjectItem projectItem = child.ExtObject as EnvDTE.ProjectItem;
                        if (projectItem != null)
                        {
                            try
                            {
                                // This will call into our rename code
                                projectItem.Name = newCodeBehindFilename;
                                codeBehindItem = child;
                            }
                            catch
                            {
                                // We should not fail if the hosting app won't rename the code behind. So swallow the exception
                            }
                        }
                    }
                }
            }
            catch
            {
            }   
        }

        /// <summary>
        /// Adds the file of the child item to the parent item
        /// </summary>
        /// <param name="parent">New parent item</param>
        /// <param name="child">Child item</param>
        internal void ReparentItem(VsHierarchyItem parent, VsHierarchyItem child)
        {
            ThreadHelper.ThrowIfNotOnUIThread("ReparentItem");

            // We don't need to deal with the reparenting of generated files.
            // Let's simply add the file to the new parent.
            try
            {
                ProjectItem parentProjectItem = parent.ExtObject as ProjectItem;
                // get_FileNames is 1-based. A child without a ProjectItem throws, and the catch
                // swallows it.
                string fileName = (child.ExtObject as ProjectItem).get_FileNames(1);
                if (!string.IsNullOrEmpty(fileName))
                {
                    // parentProjectItem is null when the parent has no ProjectItem, and the catch
                    // swallows that failure too.
                    parentProjectItem.ProjectItems.AddFromFile(fileName);
                }
            }
            catch
            {
                // Swallow all exceptions.  We're being overly cautious at this point.
            }
        }
        
        /// <summary>
        /// Returns the language template GUID for the add item templates
        /// </summary>
        protected override Guid GetGuidProperty(uint itemId, int propId)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetGuidProperty");
            if (propId == (int)__VSHPROPID2.VSHPROPID_AddItemTemplatesGuid && _factory != null)
            {
                // Blocks the UI thread until the factory answers. This is only done for the
                // add-item templates property.
                return ThreadHelper.JoinableTaskFactory.Run(async delegate {
                    return await _factory.GetLanguageTemplateGuidAsync(BaseProjectFactoryGuid);

                });
            }

            return base.GetGuidProperty(itemId, propId);
        }
        /// <summary>
        /// Overriden to inject custom icons and properties.
        /// </summary>
        protected override int GetProperty(uint itemId, int propId, out object property)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetProperty");
            property = null;

            switch(propId)
            {
                case (int)__VSHPROPID2.VSHPROPID_CfgPropertyPagesCLSIDList:
                    int hr = base.GetProperty(itemId, propId, out property);
                    ErrorHandler.ThrowOnFailure(hr);
                    string pageList = (string)property;                    
                    property = ThreadHelper.JoinableTaskFactory.Run(async delegate {
                        return await RemovePropertyPagesFromListAsync(pageList);
                    });
                    return VSConstants.S_OK;

                case (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList:
                    StringBuilder sbCFGList = new StringBuilder(512);
                    // The flavor's own page comes first, then the debug page (applications only),
                    // then the base pages with the removed ones stripped, and the signing page
                    // last.
                    sbCFGList.Append(typeof(SilverlightPropertyPageComClass).GUID.ToString("B"));
                    if (IsSilverlightApplication)
                    {
                        sbCFGList.Append(";");
                        sbCFGList.Append(typeof(DebugPropertyPageComClass).GUID.ToString("B"));
                    }
                    hr = base.GetProperty(itemId, propId, out property);
                    ErrorHandler.ThrowOnFailure(hr);
                    sbCFGList.Append(";");
                    string pageCFGList = (string)property;                    
                    property = ThreadHelper.JoinableTaskFactory.Run(async delegate {
                        return await RemovePropertyPagesFromListAsync(pageCFGList);
                    });
                    // If every base page was removed, this appends an empty string, which leaves
                    // ";;" in the final list.
                    sbCFGList.Append(property);
                    
                    sbCFGList.Append(";");
                    sbCFGList.Append(typeof(SigningPropertyPageComClass).GUID.ToString("B"));
                    property = sbCFGList.ToString();
                    return VSConstants.S_OK;

                case (int)__VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList:
                    StringBuilder sbPriorityCFGList = new StringBuilder(512);
                    sbPriorityCFGList.Append(typeof(SilverlightPropertyPageComClass).GUID.ToString("B"));
                    if (IsSilverlightApplication)
                    {
                        sbPriorityCFGList.Append(";");
                        sbPriorityCFGList.Append(typeof(DebugPropertyPageComClass).GUID.ToString("B"));
                    }
                    hr = base.GetProperty(itemId, propId, out property);
                    ErrorHandler.ThrowOnFailure(hr);
                    sbPriorityCFGList.Append(";");
                    string pagePriorityCFGList = (string)property;
                    property = ThreadHelper.JoinableTaskFactory.Run(async delegate {
                        return await RemovePropertyPagesFromListAsync(pagePriorityCFGList);
                    });
                    sbPriorityCFGList.Append(property);

                    sbPriorityCFGList.Append(";");
                    sbPriorityCFGList.Append(typeof(SigningPropertyPageComClass).GUID.ToString("B"));
                    property = sbPriorityCFGList.ToString();
                    return VSConstants.S_OK;

                case (int)__VSHPROPID3.VSHPROPID_ServiceReferenceSupported:
                    property = true;
                    return VSConstants.S_OK;

                case (int)__VSHPROPID3.VSHPROPID_WebReferenceSupported:
                    property = false;
                    return VSConstants.S_OK;

                case (int)__VSHPROPID4.VSHPROPID_SupportsAspNetIntegration:
                    property = IsSilverlightApplication;
                    return VSConstants.S_OK;

                case (int)__VSHPROPID.VSHPROPID_ParentHierarchy:
                    //Here we need to cache the result because for an unsaved new project, GetProperty would return a non-inited COM 
                    //pointer the second time around even if the project had been swapped in.
                    hr = VSConstants.S_OK;
                    if (_parentHierarchy == null)
                    {
                        hr = base.GetProperty(itemId, propId, out property);
                        // Only S_OK is cached. A failure is returned as is, and the base is asked
                        // again next time.
                        if (hr == VSConstants.S_OK)
                        {
                            _parentHierarchy = property;
                        }
                    }
                    else
                    {
                        property = _parentHierarchy;
                    }
                    return hr;

                case (int)__VSHPROPID.VSHPROPID_OpenFolderIconIndex:
                case (int)__VSHPROPID.VSHPROPID_IconIndex:
                    int iconIndex = ThreadHelper.JoinableTaskFactory.Run(async delegate {
                        return (await GetImageManagerAsync()).GetIconIndex(this, itemId, (propId == (int)__VSHPROPID.VSHPROPID_OpenFolderIconIndex));
                    });
                    // -1 from the image manager means it has no icon for this item, so the base
                    // decides.
                    if (iconIndex != -1)
                    {
                        property = iconIndex;
                        return hresult.S_OK;
                    }
                    break;

                case (int)__VSHPROPID.VSHPROPID_IconImgList:
                    // Call the base then return our icon image list
                    int returnValue = base.GetProperty(itemId, propId, out property);

                    // The image list handle is replaced only when the base succeeded with a value.
                    // The handle goes out as a 64-bit integer.
                    if (returnValue == hresult.S_OK && property != null)
                    {
                        IntPtr imageListHandle = (ThreadHelper.JoinableTaskFactory.Run<IconManager>(async delegate {
                            return await GetImageManagerAsync();
                        })).ImageList.Handle;
                        property = imageListHandle.ToInt64();
                    }

                    return returnValue;

                default:
                    break;
            }

            return base.GetProperty(itemId, propId, out property);
        }

        /// <summary>
        /// Overriden to refresh the view commands, rename codebehind files and handle target framework changes.
        /// </summary>
        protected override int SetProperty(uint itemId, int propId, Object property)
        {
            ThreadHelper.ThrowIfNotOnUIThread("SetProperty");

            switch (propId)
            {

                case (int)__VSHPROPID.VSHPROPID_ItemSubType:
                    Object oldValue;
                    // The old subtype is read before the base set, so it can be compared with the
                    // new value afterward.
                    base.GetProperty(itemId, propId, out oldValue);

                    int hr = base.SetProperty(itemId, propId, property);
                    // Compared as strings, so a non-string value on either side counts as null.
                    if (oldValue as string != property as string)
                    {
                        //Get all selected items
                        ArrayList selectedNodes = new ArrayList();
                        GetSelectedNodes(ref selectedNodes);
                        //If only this item is selected then refresh the view commands
                        if (selectedNodes.Count == 1 && ((VsHierarchyItem)selectedNodes[0]).VsItemID == itemId)
                        {
                            QueryStatusViewCommands(ref selectedNodes);
                        }
                    }
                    return hr;

                case (int)__VSHPROPID.VSHPROPID_ParentHierarchy:
                    _parentHierarchy = null;
                    break;

                case (int)__VSHPROPID.VSHPROPID_EditLabel:
                    // If we are renaming then hold off on the call until after the item is renamed
                    // and then do the on files rename.
                    VsHierarchyItem item = new VsHierarchyItem(itemId, _innerVsHierarchy);
                    string oldFilename = item.Name;
                    hr = base.SetProperty(itemId, propId, property);
                    if (NativeMethods.Succeeded(hr))
                    {
                        // Rename was successful.  Now let's rename the files
                        string newFilename = item.Name;
                        // Code-behind is renamed only when the visible name really changed.
                        if (newFilename != oldFilename)
                        {
                            ThreadHelper.JoinableTaskFactory.Run(async delegate {
                                await OnFileRenamedAsync(item, oldFilename);
                            });
                        }
                    }
                    return hr;
                case (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker:
                    hr = hresult.S_OK;
                    string currentFrameworkMoniker = TargetFrameworkMoniker;
                    string newFrameworkMoniker = (string)property;

                    // Monikers that differ only in case count as equal. In that case nothing is
                    // done and S_OK is returned without calling the base.
                    if (String.Compare(currentFrameworkMoniker, newFrameworkMoniker, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // Do the following things when we change between versions:
                        // 1) Set SignManifests to false if the new version doesn't support signed xap files.
                        // 2) Delete intellisense files when moving to version 3.
                        // 3) Fix up the current references to the SDK assemblies based on the new version, if they exist.
                        //

                        FrameworkName currentFramework = new FrameworkName(currentFrameworkMoniker);
                        FrameworkName newFramework = new FrameworkName(newFrameworkMoniker);

                        // If the new silverlight version doesn't support signed xap's (3.0 and lower), then we need to turn off SignManifests
                        // before we set the property.
                        if (!SLPackage.SLVersionSupportsFeature(SLFeature.SignedXapFiles, newFramework.Version))
                        {
                            hr = SetMSBuildBoolProperty("SignManifests", false, null);
                        }

                        // We need to remove intellisense files if we're moving TO v3.
                        if (newFramework.Version.Major == 3)
                        {
                            ThreadHelper.JoinableTaskFactory.Run(async delegate {
                                await DeleteIntellisenseFilesAsync();
                            });
                        }
                        // References are moved to the new SDK folder even when the SignManifests
                        // step failed.
                        UpdateSDKAssembliesAfterFrameworkVersionChange (currentFramework.Version, newFramework.Version);

                        // Only set the property if the previous steps succeeded.
                        if (hr == hresult.S_OK)
                        {
                            hr = base.SetProperty(itemId, propId, property);
                        }
                    }

                    return hr;
                default:
                    break;
            }

            return base.SetProperty(itemId, propId, property);
        }

        private void UpdateSDKAssembliesAfterFrameworkVersionChange(Version currentFramework, Version newFramework)
        {
            ThreadHelper.ThrowIfNotOnUIThread("UpdateSDKAssembliesAfterFrameworkVersionChange");

            try
            {
                // Matching references are collected first and changed afterward, so the references
                // collection is not modified while it is being enumerated.
                List<Reference> referenceList = new List<Reference>();
                VSLangProj.References references = new VsHierarchyItem(this).References;

                // Iterate through all the references, looking for those that live in the SDK folder
                foreach (Reference reference in references)
                {
                    if (IsValidSDKAssemblyReference(currentFramework, reference))
                    {
                        // Add it to our list for updating later.
                        referenceList.Add(reference);
                    }
                }

                foreach (Reference rref in referenceList)
                {
                    // Find the new reference, and if the new version supports it, then update the reference
                    string newAssemblyPath = Path.Combine(SLPackage.GetSilverlightSDKLibraryPath(newFramework.ToString()), rref.Name + ".dll");
                    // A reference with no matching assembly in the new SDK folder stays as it is.
                    // A failure for one reference does not stop the others.
                    if (File.Exists(newAssemblyPath))
                    {
                        try
                        {
                            // The old reference is removed before the new one is added. If the add
                            // fails, the reference is lost.
                            rref.Remove();
                            references.Add(newAssemblyPath);
                        }
                        catch
                        {
                            // Ignore the exception
                        }
                    }
                }
            }
            catch
            {
                // Ignore exception
            }
        }
        
        // Returns true if the reference has a path inside the SDK library folder of the given version.
        // Returns false if the reference has no path or a path outside that folder.
        private bool IsValidSDKAssemblyReference(Version frameworkVersion, Reference reference)
        {
            if (String.IsNullOrEmpty(reference.Path))
            {
                return false;
            }
            string SDKPath = SLPackage.GetSilverlightSDKLibraryPath(frameworkVersion.ToString());
            // This is a plain prefix test that ignores case. A sibling folder whose name starts
            // with the SDK path would also match.
            return reference.Path.StartsWith(SDKPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes the intellisense files generated for the xaml files of the project.
        /// </summary>
        protected async Task DeleteIntellisenseFilesAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (Directory.Exists(IntermediatePath))
                Directory.EnumerateFiles(IntermediatePath, "*.g.i" + await CodeFileExtensionAsync());
            // Walks the whole hierarchy. Each .xaml file's intellisense file is looked up under
            // IntermediatePath with the same relative path.
            new VsHierarchyItem(this).WalkDepthFirst(true, DoDeleteOfIntellisenseFile, null);
        }
        
        /// <summary>
        /// Deletes if this is an intellisense file.
        /// </summary>
        internal int DoDeleteOfIntellisenseFile(VsHierarchyItem item, object callerObject, out object newCallerObject)
        {
            ThreadHelper.ThrowIfNotOnUIThread("DoDeleteOfIntellisenseFile");

            int result = hresult.S_FALSE;
            newCallerObject = null;
            if (item.IsFolder)
            {
                // Only member folders return S_OK. Other folders return S_FALSE, which the
                // depth-first walk appears to use to decide whether to descend.
                if (item.IsMemberItem)
                {
                    result = hresult.S_OK;
                }
            }
            else if (item.IsFile)
            {
                if (item.Name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                {
                    string path = item.PathInHierarchy;
                    // The search is case-sensitive, while the EndsWith check above ignores case.
                    // For "Page.XAML" it returns -1, and no file is deleted.
                    int index = path.LastIndexOf(".xaml");
                    if (index > 0)
                    {
                        string codeExtension = ThreadHelper.JoinableTaskFactory.Run<string>(async delegate {
                            return await CodeFileExtensionAsync();
                        });
                        // Example: "Views\Page.xaml" with ".cs" gives
                        // IntermediatePath\Views\Page.g.i.cs.
                        string intellisenseFileName = Path.Combine(IntermediatePath, path.Substring(0, index) + ".g.i" + codeExtension);
                        try
                        {
                            if (!File.Exists(intellisenseFileName))
                            {
                                return result;
                            }

                            File.Delete(intellisenseFileName);
                        }
                        catch
                        {
                            // Swallow exceptions here.  We should not fail in this case.
                        }
                    }
                }
            }
            return result;
        }

        protected async Task<string> RemovePropertyPagesFromListAsync(string propertyPagesList)
        {
            string[] propPageClasses = await GetPropertyPagesToRemoveAsync();
            // A null removal list returns the input unchanged, casing included.
            if (propPageClasses != null)
            {
                // The whole list is upper-cased once, so every entry comes back in upper case,
                // including entries that were not removed. Matching is then ordinal on upper-cased
                // text.
                propertyPagesList = propertyPagesList.ToUpper(CultureInfo.InvariantCulture);
                foreach (string propPageClass in propPageClasses)
                {
                    // Look for the property page
                    int startPos = propertyPagesList.IndexOf(propPageClass.ToUpper(CultureInfo.InvariantCulture), StringComparison.Ordinal);

                    // If it is not there then do nothing
                    if (startPos != -1)
                    {
                        // endpos skips the class text plus one separator character. For
                        // "{A};{B};{C}" with "{B}", startPos is 4 and endpos is 8, giving
                        // "{A};{C}". When the class is last, the leading separator is trimmed
                        // instead.
                        int endpos = startPos + propPageClass.Length + 1;

                        // If we are at the end then strip the trailing separator else remove the class
                        // while preserving the semi-colons
                        propertyPagesList = (endpos < propertyPagesList.Length) ? propertyPagesList.Substring(0, startPos) + propertyPagesList.Substring(endpos) : propertyPagesList.Substring(0, startPos).TrimEnd(';');
                    }
                }
            }

            return propertyPagesList;
        }

        protected override int QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, OleInterop.OLECMD[] prgCmds, IntPtr pCmdText)
        {
            ThreadHelper.ThrowIfNotOnUIThread("QueryStatusCommand");
            // The flavor's own command target is asked first. Only an unknown group or an
            // unsupported command falls through to the base.
            int hr = ((OleInterop.IOleCommandTarget)this).QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);

            if (hr == VSConstants.OLECMDERR_E_UNKNOWNGROUP || hr == VSConstants.OLECMDERR_E_NOTSUPPORTED)
            {
                return base.QueryStatusCommand(itemid, ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
            }

            return hr;
        }

        protected override int ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            ThreadHelper.ThrowIfNotOnUIThread("ExecCommand");
            int hr = ((OleInterop.IOleCommandTarget)this).Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);

            if (hr == VSConstants.OLECMDERR_E_UNKNOWNGROUP || hr == VSConstants.OLECMDERR_E_NOTSUPPORTED)
            {
                return base.ExecCommand(itemid, ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
            }

            return hr;
        }
        #endregion

        #region IVsProjectFlavorCfgProvider Members

        public int CreateProjectFlavorCfg(IVsCfg pBaseProjectCfg, out IVsProjectFlavorCfg ppFlavorCfg)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CreateProjectFlavorCfg");
            IVsProjectFlavorCfg innerFlavorCfg = null;

            // We only need to delegate for project parts we extend (for instance debugging)
            if (_innerVsProjectFlavorCfgProvider != null)
            {
                // The inner result is ignored. A null inner configuration is passed on when no
                // inner provider exists or it fails.
                _innerVsProjectFlavorCfgProvider.CreateProjectFlavorCfg(pBaseProjectCfg, out innerFlavorCfg);
            }

            DebugCfg cfg = new DebugCfg();
            cfg.Initialize(this, pBaseProjectCfg, innerFlavorCfg);

            ppFlavorCfg = cfg;

            return VSConstants.S_OK;
        }
        #endregion

        #region IPersistXMLFragment
        /// <summary>
        /// Check if the GUID represents this flavor
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <returns>True if this is our GUID</returns>
        private bool IsMyFlavorGuid(ref Guid guid)
        {
            return (guid == typeof(SLProjectFactory).GUID);
        }
        /// <summary>
        /// Called after the project is opened.
        /// </summary>
        /// <param name="guidFlavor">Flavor ID</param>
        /// <param name="storage">Storage</param>
        public int InitNew(ref Guid guidFlavor, uint storage)
        {
            ThreadHelper.ThrowIfNotOnUIThread("InitNew");

            // We only need to delegate for project parts we extend (flavor generic parts and
            // project specific parts)
            if (IsMyFlavorGuid(ref guidFlavor))
            {
                return VSConstants.S_OK;
            }

            if ((_innerVsHierarchy != null) && (_innerVsHierarchy is IPersistXMLFragment))
            {
                return ((IPersistXMLFragment)_innerVsHierarchy).InitNew(ref guidFlavor, storage);
            }

            // Swallow if no inner
            return VSConstants.S_OK;
        }
        /// <summary>
        /// This method is called to determine if the fragment needs to be saved or not.
        /// </summary>
        /// <param name="storage">Storage</param>
        /// <param name="pfDirty">Dirty flag (ref)</param>
        public int IsFragmentDirty(uint storage, out int pfDirty)
        {
            ThreadHelper.ThrowIfNotOnUIThread("IsFragmentDirty");
            pfDirty = 0;

            // Decide whether the user or project file is dirty
            // We need to save both user and project settings
            switch (storage)
            {
                case (uint)_PersistStorageType.PST_PROJECT_FILE:
                    if (_ProjectFileIsDirty)
                    {
                        pfDirty |= 1;
                    }

                    break;

                case (uint)_PersistStorageType.PST_USER_FILE:
                    if (_UserFileIsDirty)
                    {
                        pfDirty |= 1;
                    }

                    break;
            }

            // Delegate to the inner hierarchy
            if (pfDirty == 0)
            {
                if ((_innerVsHierarchy != null) && (_innerVsHierarchy is IPersistXMLFragment))
                {
                    return ((IPersistXMLFragment)_innerVsHierarchy).IsFragmentDirty(storage, out pfDirty);
                }
            }

            return VSConstants.S_OK;
        }
        /// <summary>
        /// Called to load the stuff we saved in SaveXml.
        /// This is also called when our project is reloaded.
        /// </summary>
        /// <param name="guidFlavor">Flavor</param>
        /// <param name="storage">Storage</param>
        /// <param name="pszXMLFragment">Fragment</param>
        public int Load(
            ref Guid guidFlavor,
            uint storage,
            string pszXMLFragment)
        {
            ThreadHelper.ThrowIfNotOnUIThread("Load");
            int hr = VSConstants.S_OK;

            // Load our info! 
            if (IsMyFlavorGuid(ref guidFlavor))
            {
                try
                {
                    // Turn the XML fragment into an XML  document
                    switch (storage)
                    {
                        case (uint)_PersistStorageType.PST_USER_FILE:
                            {
                                // Turn the XML fragment into an XML document
                                XmlDocument doc = new XmlDocument();
                                XmlNode node = doc.CreateElement(tagRootNode);

                                // Set InnerXml
                                node.InnerXml = pszXMLFragment;
                                // The fragment is expected to be wrapped in a single element whose
                                // children are the settings. Unknown elements are skipped, and for
                                // a repeated tag the last one wins.
                                if (node.FirstChild != null && node.FirstChild.ChildNodes.Count > 0)
                                {
                                    for (int i = 0; i < node.FirstChild.ChildNodes.Count; i++)
                                    {
                                        // Load information in the order of the node tree..
                                        // Start page Url
                                        if (node.FirstChild.ChildNodes[i].Name == tagStartPageUrl)
                                        {
                                            _startPageUrl = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        // ASP.Net
                                        else if (node.FirstChild.ChildNodes[i].Name == tagAspNetDebugging)
                                        {
                                            SetBoolProperty(node.FirstChild.ChildNodes[i].InnerText, ref _AspNetDebugging);
                                        }
                                        // Native
                                        else if (node.FirstChild.ChildNodes[i].Name == tagNativeDebugging)
                                        {
                                            SetBoolProperty(node.FirstChild.ChildNodes[i].InnerText, ref _NativeDebugging);
                                        }
                                        // SQL Server
                                        else if (node.FirstChild.ChildNodes[i].Name == tagSQLDebugging)
                                        {
                                            SetBoolProperty(node.FirstChild.ChildNodes[i].InnerText, ref _SQLDebugging);
                                        }
                                        // Start action
                                        else if (node.FirstChild.ChildNodes[i].Name == tagStartAction)
                                        {
                                            try
                                            {
                                                // Enum.Parse is case-sensitive here. A value that
                                                // does not parse keeps the previous start action.
                                                _startAction = (StartAction)Enum.Parse(typeof(StartAction), node.FirstChild.ChildNodes[i].InnerText);
                                            }
                                            catch
                                            {
                                                // Just swallow XML parsing exception and don't retrieve these properties.
                                            }
                                        }
                                        // External program name
                                        else if (node.FirstChild.ChildNodes[i].Name == tagExternalProgram)
                                        {
                                            _externalProgram = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        // StartWithSpecificURL URL
                                        else if (node.FirstChild.ChildNodes[i].Name == tagExternalURL)
                                        {
                                            _externalUrl = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        // Command line arguments
                                        else if (node.FirstChild.ChildNodes[i].Name == tagCmdLineArguments)
                                        {
                                            _cmdLineArguments = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        // Working directory
                                        else if (node.FirstChild.ChildNodes[i].Name == tagWorkingDirectory)
                                        {
                                            _workingDirectory = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        else if (node.FirstChild.ChildNodes[i].Name == tagShowWebRefOnDebugPrompt)
                                        {
                                            SetBoolProperty(node.FirstChild.ChildNodes[i].InnerText, ref _showWebRefOnDebugPrompt);
                                        }
                                        else if (node.FirstChild.ChildNodes[i].Name == tagOutOfBrowserProjectToDebug)
                                        {
                                            OutOfBrowserProjectToDebug = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        else if (node.FirstChild.ChildNodes[i].Name == tagShowRiaSvcsOnDebugPrompt)
                                        {
                                            SetBoolProperty(node.FirstChild.ChildNodes[i].InnerText, ref _showRiaSvcsOnDebugPrompt);
                                        }
                                    }
                                }
                                // The dirty flag is cleared even when parsing failed partway,
                                // because the outer catch swallows the error and execution
                                // continues.
                                _UserFileIsDirty = false;

                                break;
                            }

                        case (uint)_PersistStorageType.PST_PROJECT_FILE:
                            {
                                // Turn the XML fragment into an XML document
                                XmlDocument doc = new XmlDocument();
                                XmlNode node = doc.CreateElement(tagRootNode);

                                // Set InnerXml
                                node.InnerXml = pszXMLFragment;
                                if (node.FirstChild != null && node.FirstChild.ChildNodes.Count > 0)
                                {
                                    for (int i = 0; i < node.FirstChild.ChildNodes.Count; i++)
                                    {
                                        if (node.FirstChild.ChildNodes[i].Name == tagStartPageUrl)
                                        {
                                            _startPageUrl = node.FirstChild.ChildNodes[i].InnerText;
                                        }
                                        else if (node.FirstChild.ChildNodes[i].Name == tagStartAction)
                                        {
                                            try
                                            {
                                                _startAction = (StartAction)Enum.Parse(typeof(StartAction), node.FirstChild.ChildNodes[i].InnerText);
                                            }
                                            catch
                                            {
                                                // Just swallow XML parsing exception and don't retreive this property. 
                                            }
                                        }
                                    }
                                }
                                _ProjectFileIsDirty = false;
                                break;
                            }
                    }
                }
                catch
                {
                }
            }

            // The rule to respect is that QI of the inner hierarchy should always succeed
            if (NativeMethods.Succeeded(hr) && (_innerVsHierarchy != null) && (_innerVsHierarchy is IPersistXMLFragment))
            {
                return ((IPersistXMLFragment)_innerVsHierarchy).Load(ref guidFlavor, storage, pszXMLFragment);
            }

            return hr;
        }
        /// <summary>
        /// Called to save the flavor specific stuff
        /// </summary>
        /// <param name="guidFlavor">Flavor</param>
        /// <param name="storage">Storage</param>
        /// <param name="pbstrXMLFragment">Fragment</param>
        /// <param name="fClearDirty">Dirty flag </param>
        public int Save(ref Guid guidFlavor, uint storage, out string pbstrXMLFragment, int fClearDirty)
        {
            pbstrXMLFragment = null;

            if (IsMyFlavorGuid(ref guidFlavor))
            {
                try
                {
                    switch (storage)
                    {
                        case (uint)_PersistStorageType.PST_PROJECT_FILE:
                            {
                                // The project file fragment is saved as an empty root element. The
                                // start URL and start action that Load reads from it are saved
                                // only in the user file.
                                XmlDocument doc = new XmlDocument();
                                XmlNode node = doc.CreateElement(tagRootNode);

                                // Add the name child node
                                doc.AppendChild(node);

                                // Set the output XML
                                pbstrXMLFragment = doc.InnerXml;

                                // Reset the Flag
                                if (fClearDirty != 0)
                                {
                                    _ProjectFileIsDirty = false;
                                }
                                break;
                            }

                        case (uint)_PersistStorageType.PST_USER_FILE:
                            {
                                XmlDocument doc = new XmlDocument();
                                XmlNode node;
                                XmlNode outerNode;

                                // Add our outer  node with namespace
                                outerNode = doc.CreateElement(tagRootNode);
                                node = doc.CreateElement(tagStartPageUrl);
                                node.AppendChild(doc.CreateTextNode(_startPageUrl));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagStartAction);
                                node.AppendChild(doc.CreateTextNode(_startAction.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagAspNetDebugging);
                                node.AppendChild(doc.CreateTextNode(_AspNetDebugging.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagNativeDebugging);
                                node.AppendChild(doc.CreateTextNode(_NativeDebugging.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagSQLDebugging);
                                node.AppendChild(doc.CreateTextNode(_SQLDebugging.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagExternalProgram);
                                // ToString on a null string field throws. The outer catch then
                                // swallows it and returns S_OK with a null fragment, and the dirty
                                // flag stays set.
                                node.AppendChild(doc.CreateTextNode(_externalProgram.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagExternalURL);
                                node.AppendChild(doc.CreateTextNode(_externalUrl.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagCmdLineArguments);
                                node.AppendChild(doc.CreateTextNode(_cmdLineArguments.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagWorkingDirectory);
                                node.AppendChild(doc.CreateTextNode(_workingDirectory.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagShowWebRefOnDebugPrompt);
                                node.AppendChild(doc.CreateTextNode(_showWebRefOnDebugPrompt.ToString()));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagOutOfBrowserProjectToDebug);
                                // A null text value creates an empty text node, unlike the
                                // ToString calls above.
                                node.AppendChild(doc.CreateTextNode(OutOfBrowserProjectToDebug));
                                outerNode.AppendChild(node);

                                node = doc.CreateElement(tagShowRiaSvcsOnDebugPrompt);
                                node.AppendChild(doc.CreateTextNode(_showRiaSvcsOnDebugPrompt.ToString()));
                                outerNode.AppendChild(node);

                                // Add the outernode child node
                                doc.AppendChild(outerNode);

                                // Set the output XML
                                pbstrXMLFragment = doc.InnerXml;

                                // Reset the Flag
                                if (fClearDirty != 0)
                                {
                                    _UserFileIsDirty = false;
                                }
                                break;
                            }
                    }
                }
                catch
                {
                }
            }

            // Always S_OK, even when building the fragment failed.
            return VSConstants.S_OK;
        }
        /// <summary>
        /// Convert the string representation of a bool to the equivalent bool.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        private bool SetBoolProperty(string value, ref bool property)
        {
            bool success = false;
            try
            {
                // Boolean.Parse accepts only "True" or "False" (any case, surrounding whitespace
                // allowed). Anything else leaves the field unchanged and returns false.
                property = Boolean.Parse(value);
                success = true;
                return success;
            }
            // Just swallow XML parsing exception and don't retreive thse properties
            catch
            {
                return success;
            }
        }

        /// <summary>
        /// Convert the string representation of an int to the equivalent int.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        private bool SetIntegerProperty(string value, ref int property)
        {
            bool success = false;
            try
            {
                // Parsed with the invariant culture, so the result does not depend on the user's
                // locale. On failure the field is unchanged.
                property = Int32.Parse(value, CultureInfo.InvariantCulture);
                success = true;
                return success;
            }
            // Just swallow XML parsing exception and don't retreive thse properties
            catch
            {
                return success;
            }
        }
        #endregion

        #region IVsSelectionEvents

        public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
        {
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsSelectionEvents
        /// <summary>
        /// Notifies that an element value of the selection has changed. Nothing to do here.
        /// </summary>
        /// <param name="elementid">ID of the element that has changed.</param>
        /// <param name="oldValue">The old value of the element.</param>
        /// <param name="newValue">The new value of the element.</param>
        /// <returns>S_OK</returns>
        public int OnElementValueChanged(uint elementid, object oldValue, object newValue)
        {
            return VSConstants.S_OK;
        }
        #endregion
    }
}
