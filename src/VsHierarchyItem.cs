using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// One node of a project tree: a hierarchy and an item id in it. Every answer is read when it
    /// is asked for, from the hierarchy (GetProperty, GetCanonicalName, ParseCanonicalName), from
    /// the automation objects it hands out, from the running document table or from the solution,
    /// so an item stays valid while the tree changes around it.
    /// </summary>
    internal class VsHierarchyItem
    {
        /// <summary>
        /// Called for each item of a walk. S_OK walks on into the item's children with
        /// newCallerObject, S_FALSE (or another success code) skips them, a failure stops the walk.
        /// </summary>
        internal delegate int ProcessItemDelegate(VsHierarchyItem item, object callerObject, out object newCallerObject);

        private readonly uint _itemid;
        private readonly IVsHierarchy _hierarchy;

        /// <summary>
        /// The root node of a hierarchy.
        /// </summary>
        public VsHierarchyItem(IVsHierarchy hierarchy)
            : this(VSConstants.VSITEMID_ROOT, hierarchy)
        {
        }

        public VsHierarchyItem(uint itemid, IVsHierarchy hierarchy)
        {
            _itemid = itemid;
            _hierarchy = hierarchy;
        }

        #region creation

        /// <summary>
        /// The item of the project whose path relative to the project folder is the given URL
        /// ("Pages/Home.html"); null when the project has no such item.
        /// </summary>
        public static VsHierarchyItem CreateFromProjRelativeUrl(string projRelativeUrl, SLProject project)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            VsHierarchyItem root = new VsHierarchyItem((IVsHierarchy)project);
            string projectDir = root.ProjectDir;
            if (projRelativeUrl == null || string.IsNullOrEmpty(projectDir))
            {
                return null;
            }
            string relativePath = projRelativeUrl.Replace('/', Path.DirectorySeparatorChar);
            return CreateFromMoniker(Path.Combine(projectDir, relativePath), project);
        }

        /// <summary>
        /// The item of the hierarchy whose document is the given moniker (full path); null when
        /// the hierarchy has no such item.
        /// </summary>
        public static VsHierarchyItem CreateFromMoniker(string moniker, IVsHierarchy hierarchy)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (hierarchy == null || string.IsNullOrEmpty(moniker))
            {
                return null;
            }
            if (NativeMethods.Failed(hierarchy.ParseCanonicalName(moniker, out uint itemid)) || itemid == VSConstants.VSITEMID_NIL)
            {
                return null;
            }
            return new VsHierarchyItem(itemid, hierarchy);
        }

        /// <summary>
        /// The item shown in the active document window; null when no document window is active.
        /// </summary>
        public static async Task<VsHierarchyItem> SelectedDocumentAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsMonitorSelection monitorSelection = await SLUtil.GetServiceAsync<IVsMonitorSelection>();
            if (monitorSelection == null ||
                NativeMethods.Failed(monitorSelection.GetCurrentElementValue((uint)VSConstants.VSSELELEMID.SEID_DocumentFrame, out object frameValue)))
            {
                return null;
            }
            IVsWindowFrame frame = frameValue as IVsWindowFrame;
            if (frame == null ||
                NativeMethods.Failed(frame.GetProperty((int)__VSFPROPID.VSFPROPID_Hierarchy, out object hierarchy)) ||
                NativeMethods.Failed(frame.GetProperty((int)__VSFPROPID.VSFPROPID_ItemID, out object itemid)))
            {
                return null;
            }
            uint id = ToItemId(itemid);
            if (!(hierarchy is IVsHierarchy) || id == VSConstants.VSITEMID_NIL)
            {
                return null;
            }
            return new VsHierarchyItem(id, (IVsHierarchy)hierarchy);
        }

        #endregion

        #region identity and kind

        public uint VsItemID
        {
            get { return _itemid; }
        }

        public IVsHierarchy Hierarchy
        {
            get { return _hierarchy; }
        }

        public string Name
        {
            get { return GetProperty(_itemid, (int)__VSHPROPID.VSHPROPID_Name) as string; }
        }

        public bool IsRootNode()
        {
            return _itemid == VSConstants.VSITEMID_ROOT;
        }

        public bool IsFile
        {
            get { return GetTypeGuid(_itemid) == VSConstants.GUID_ItemType_PhysicalFile; }
        }

        public bool IsFolder
        {
            get
            {
                Guid type = GetTypeGuid(_itemid);
                return type == VSConstants.GUID_ItemType_PhysicalFolder || type == VSConstants.GUID_ItemType_VirtualFolder;
            }
        }

        /// <summary>
        /// False for an item the tree only shows (such as a file on disk that the project does
        /// not include).
        /// </summary>
        public bool IsMemberItem
        {
            get { return !IsTrue(GetProperty(_itemid, (int)__VSHPROPID.VSHPROPID_IsNonMemberItem)); }
        }

        /// <summary>
        /// True for a file the project includes from outside its own folder.
        /// </summary>
        public bool IsLinkFile
        {
            get { return IsTrue(GetProperty(_itemid, (int)__VSHPROPID2.VSHPROPID_IsLinkFile)); }
        }

        /// <summary>
        /// The project type GUID of the hierarchy, as "{...}".
        /// </summary>
        public string Kind
        {
            get { return GetTypeGuid(VSConstants.VSITEMID_ROOT).ToString("B", CultureInfo.InvariantCulture).ToUpperInvariant(); }
        }

        public Guid GetProjectIdGuid()
        {
            if (_hierarchy != null &&
                NativeMethods.Succeeded(_hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out Guid guid)))
            {
                return guid;
            }
            return Guid.Empty;
        }

        #endregion

        #region tree

        public VsHierarchyItem Parent
        {
            get { return ItemOrNull(GetProperty(_itemid, (int)__VSHPROPID.VSHPROPID_Parent)); }
        }

        /// <summary>
        /// The nearest ancestor that is a folder or the root: for a file nested under another
        /// file, the folder that holds both.
        /// </summary>
        public VsHierarchyItem ParentFolder
        {
            get
            {
                VsHierarchyItem parent = Parent;
                while (parent != null && parent.IsFile)
                {
                    parent = parent.Parent;
                }
                return parent;
            }
        }

        public VsHierarchyItem FirstChild(bool visibleOnly = false)
        {
            int propId = visibleOnly ? (int)__VSHPROPID.VSHPROPID_FirstVisibleChild : (int)__VSHPROPID.VSHPROPID_FirstChild;
            return ItemOrNull(GetProperty(_itemid, propId));
        }

        public VsHierarchyItem NextSibling(bool visibleOnly = false)
        {
            int propId = visibleOnly ? (int)__VSHPROPID.VSHPROPID_NextVisibleSibling : (int)__VSHPROPID.VSHPROPID_NextSibling;
            return ItemOrNull(GetProperty(_itemid, propId));
        }

        /// <summary>
        /// True when the item is the given one or lies below it.
        /// </summary>
        public bool HasAncestor(VsHierarchyItem ancestor)
        {
            if (ancestor == null)
            {
                return false;
            }
            for (VsHierarchyItem item = this; item != null; item = item.Parent)
            {
                if (item._itemid == ancestor._itemid && item._hierarchy == ancestor._hierarchy)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calls processItem for every item below this one, parents before their children.
        /// Returns the first failure, else the last result.
        /// </summary>
        public int WalkDepthFirst(bool visibleOnly, ProcessItemDelegate processItem, object callerObject)
        {
            int hr = VSConstants.S_OK;
            for (VsHierarchyItem child = FirstChild(visibleOnly); child != null; child = child.NextSibling(visibleOnly))
            {
                hr = processItem(child, callerObject, out object newCallerObject);
                if (NativeMethods.Failed(hr))
                {
                    break;
                }
                if (hr == VSConstants.S_OK)
                {
                    hr = child.WalkDepthFirst(visibleOnly, processItem, newCallerObject);
                    if (NativeMethods.Failed(hr))
                    {
                        break;
                    }
                }
            }
            return hr;
        }

        #endregion

        #region paths

        /// <summary>
        /// The full path of the item's document (its canonical name); for the root, the project
        /// file.
        /// </summary>
        public string FullPath()
        {
            if (_hierarchy != null && NativeMethods.Succeeded(_hierarchy.GetCanonicalName(_itemid, out string name)))
            {
                return name;
            }
            return null;
        }

        /// <summary>
        /// The item's path relative to the project folder ("" for the root); the full path when
        /// the two share no base.
        /// </summary>
        public string ProjRelativePath()
        {
            if (IsRootNode())
            {
                return string.Empty;
            }
            string fullPath = FullPath();
            string projectDir = ProjectDir;
            if (string.IsNullOrEmpty(fullPath) || string.IsNullOrEmpty(projectDir))
            {
                return fullPath;
            }
            return SLUtil.MakeRelativePath(fullPath, projectDir);
        }

        /// <summary>
        /// ProjRelativePath with '/' separators: "Pages/Home.html".
        /// </summary>
        public string ProjRelativeUrl()
        {
            string path = ProjRelativePath();
            return path == null ? null : path.Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// The names of the folders from the root down to the item, and the item's own name:
        /// "Views\Page.xaml" ("" for the root). A file nested under another file sits in the
        /// parent file's folder.
        /// </summary>
        public string PathInHierarchy
        {
            get
            {
                if (IsRootNode())
                {
                    return string.Empty;
                }
                string path = Name;
                for (VsHierarchyItem folder = ParentFolder; folder != null && !folder.IsRootNode(); folder = folder.ParentFolder)
                {
                    path = folder.Name + Path.DirectorySeparatorChar + path;
                }
                return path;
            }
        }

        #endregion

        #region project

        /// <summary>
        /// The project file: the root's canonical name.
        /// </summary>
        public string ProjectFile
        {
            get { return new VsHierarchyItem(_hierarchy).FullPath(); }
        }

        /// <summary>
        /// The name of the project, read from the root node, which even a project whose load is
        /// deferred answers.
        /// </summary>
        public string ProjectName
        {
            get { return GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name) as string; }
        }

        private string ProjectDir
        {
            get { return GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectDir) as string; }
        }

        public object ExtObject
        {
            get { return GetProperty(_itemid, (int)__VSHPROPID.VSHPROPID_ExtObject); }
        }

        public object BrowseObject
        {
            get { return GetProperty(_itemid, (int)__VSHPROPID.VSHPROPID_BrowseObject); }
        }

        public ProjectItem ProjectItem
        {
            get { return ExtObject as ProjectItem; }
        }

        public Project Project
        {
            get { return GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject) as Project; }
        }

        /// <summary>
        /// The items below this one: the project's items for the root.
        /// </summary>
        public ProjectItems ProjectItems()
        {
            return IsRootNode() ? Project?.ProjectItems : ProjectItem?.ProjectItems;
        }

        /// <summary>
        /// The automation properties of the item, or of the project for the root.
        /// </summary>
        public Properties Properties()
        {
            return IsRootNode() ? Project?.Properties : ProjectItem?.Properties;
        }

        public VSLangProj.VSProject VSProject
        {
            get { return Project?.Object as VSLangProj.VSProject; }
        }

        public VSLangProj.References References
        {
            get { return VSProject?.References; }
        }

        public bool IsWebSiteProject
        {
            get { return Project?.Object is VsWebSite.VSWebSite; }
        }

        #endregion

        #region documents and solution

        /// <summary>
        /// True when the item's document is open and has unsaved changes.
        /// </summary>
        public bool IsDirty()
        {
            IVsRunningDocumentTable rdt = ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.GetServiceAsync<IVsRunningDocumentTable>());
            string moniker = FullPath();
            if (rdt == null || string.IsNullOrEmpty(moniker) || !(_hierarchy is IVsPersistHierarchyItem persistItem))
            {
                return false;
            }
            IntPtr docData = IntPtr.Zero;
            try
            {
                if (NativeMethods.Succeeded(rdt.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, moniker, out IVsHierarchy _, out uint _, out docData, out uint _)) &&
                    docData != IntPtr.Zero &&
                    NativeMethods.Succeeded(persistItem.IsItemDirty(_itemid, docData, out int isDirty)))
                {
                    return isDirty != 0;
                }
            }
            finally
            {
                if (docData != IntPtr.Zero)
                {
                    Marshal.Release(docData);
                }
            }
            return false;
        }

        /// <summary>
        /// The window frame in which the item's document is open, in any view; null when it is
        /// not open.
        /// </summary>
        public IVsWindowFrame DocumentFrame()
        {
            IVsUIShellOpenDocument openDocument = ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.GetServiceAsync<IVsUIShellOpenDocument>());
            string moniker = FullPath();
            if (openDocument == null || string.IsNullOrEmpty(moniker))
            {
                return null;
            }
            Guid logicalView = Guid.Empty;
            uint[] itemidOpen = new uint[1];
            if (NativeMethods.Succeeded(openDocument.IsDocumentOpen(_hierarchy as IVsUIHierarchy, _itemid, moniker, ref logicalView,
                    (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView, out IVsUIHierarchy _, itemidOpen, out IVsWindowFrame frame, out int isOpen)) &&
                isOpen != 0)
            {
                return frame;
            }
            return null;
        }

        /// <summary>
        /// Opens the item's document in its designer view and shows it.
        /// </summary>
        public void OpenDesigner()
        {
            IVsUIShellOpenDocument openDocument = ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.GetServiceAsync<IVsUIShellOpenDocument>());
            string moniker = FullPath();
            if (openDocument == null || string.IsNullOrEmpty(moniker))
            {
                return;
            }
            Guid logicalView = VSConstants.LOGVIEWID_Designer;
            if (NativeMethods.Succeeded(openDocument.OpenDocumentViaProject(moniker, ref logicalView, out IOleServiceProvider _, out IVsUIHierarchy _, out uint _, out IVsWindowFrame frame)) &&
                frame != null)
            {
                frame.Show();
            }
        }

        public async Task<SolutionBuild> GetSolutionBuildAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            DTE dte = await SLUtil.GetServiceAsync<DTE>();
            return dte?.Solution?.SolutionBuild;
        }

        /// <summary>
        /// True when the item's project is one of the solution's startup projects.
        /// </summary>
        public async Task<bool> IsInStartupProjectAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            SolutionBuild solutionBuild = await GetSolutionBuildAsync();
            string uniqueName = Project?.UniqueName;
            if (solutionBuild == null || string.IsNullOrEmpty(uniqueName))
            {
                return false;
            }
            // A single startup project may come back as one name, several as an array of names.
            object startupProjects = solutionBuild.StartupProjects;
            if (startupProjects is string name)
            {
                return string.Equals(name, uniqueName, StringComparison.OrdinalIgnoreCase);
            }
            if (startupProjects is Array names)
            {
                foreach (object entry in names)
                {
                    if (string.Equals(entry as string, uniqueName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region helpers

        private object GetProperty(uint itemid, int propId)
        {
            if (_hierarchy != null && NativeMethods.Succeeded(_hierarchy.GetProperty(itemid, propId, out object value)))
            {
                return value;
            }
            return null;
        }

        private Guid GetTypeGuid(uint itemid)
        {
            if (_hierarchy != null && NativeMethods.Succeeded(_hierarchy.GetGuidProperty(itemid, (int)__VSHPROPID.VSHPROPID_TypeGuid, out Guid type)))
            {
                return type;
            }
            return Guid.Empty;
        }

        private VsHierarchyItem ItemOrNull(object itemid)
        {
            uint id = ToItemId(itemid);
            return id == VSConstants.VSITEMID_NIL ? null : new VsHierarchyItem(id, _hierarchy);
        }

        /// <summary>
        /// Item ids come back boxed as int or uint; anything else counts as no item.
        /// </summary>
        private static uint ToItemId(object value)
        {
            if (value is int i)
            {
                return (uint)i;
            }
            if (value is uint u)
            {
                return u;
            }
            return VSConstants.VSITEMID_NIL;
        }

        private static bool IsTrue(object value)
        {
            return value is bool b && b;
        }

        #endregion
    }
}
