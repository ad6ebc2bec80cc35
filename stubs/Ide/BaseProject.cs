// The IDE stand-in's own part: the base C#/VB project that the SL factories flavor. A hierarchy over a real
// MSBuild project file on disk (MSBuildFile): its items (files, folders taken from the paths, files nested
// under their owner by DependentUpon), properties of the project and .user file, configurations, and the
// flavors' XML data kept under ProjectExtensions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

namespace IdeStandIn
{
    /// <summary>One node of the project tree: the root, a folder or a file.</summary>
    public class BaseProjectNode
    {
        public uint ItemId { get; internal set; }
        public BaseProjectNode Parent { get; internal set; }
        public List<BaseProjectNode> Children { get; } = new List<BaseProjectNode>();
        /// <summary>The item of the project file; null for the root and for a folder that only the paths name.</summary>
        public XElement Element { get; internal set; }
        public bool IsFolder { get; internal set; }
        public string FullPath { get; internal set; }
        public string Name { get { return Path.GetFileName(FullPath.TrimEnd(Path.DirectorySeparatorChar)); } }
        public string Include { get { return Element == null ? null : (string)Element.Attribute("Include"); } }
        public string ItemType { get { return Element == null ? null : Element.Name.LocalName; } }
    }

    public partial class BaseProject :
        IVsHierarchy, IVsUIHierarchy, OleInterop.IOleCommandTarget,
        IVsProject, IVsProject2, IVsProject3,
        IVsBuildPropertyStorage, IVsBuildPropertyStorage2,
        IVsAggregatableProject, IPersistXMLFragment, IPersistFileFormat
    {
        public const string CSharpProjectType = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        public const string VBProjectType = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        // The CATIDs under which the project's browse, automation and configuration browse objects are extended.
        public const string ProjectBrowseCATID = "{5A3F3C0E-2B61-4E3A-9B4C-6E0B3F1D2C11}";
        public const string ProjectAutomationCATID = "{610D4614-D0D5-11D2-8599-006097C68E81}";
        public const string DebugPageClsid = "{6185191F-1008-4FB2-A715-3A4E4F27E610}";
        public const string ProjectCfgBrowseCATID = "{5A3F3C0E-2B61-4E3A-9B4C-6E0B3F1D2C12}";

        // The item types that are files or folders of the tree; others (references, ...) are not shown.
        static readonly string[] FileItemTypes = { "Compile", "Page", "Content", "None", "Resource", "EmbeddedResource", "ApplicationDefinition", "SplashScreen", "Folder" };

        readonly IServiceProvider _site;
        readonly Dictionary<uint, BaseProjectNode> _nodes = new Dictionary<uint, BaseProjectNode>();
        readonly Sinks<IVsHierarchyEvents> _eventSinks = new Sinks<IVsHierarchyEvents>();
        uint _nextId = 1;
        Guid _projectGuid;
        bool _dirty;

        public MSBuildFile File { get; private set; }
        public BaseProjectNode Root { get; private set; }
        /// <summary>The outermost project of the aggregation (the flavor); the project itself until a flavor sets it.</summary>
        public object Outer { get; set; }
        public BaseProjectDte Dte { get; private set; }
        public BaseCfgProvider CfgProvider { get; private set; }

        public BaseProject(string projectFile, IServiceProvider site)
        {
            _site = site;
            File = new MSBuildFile(projectFile);
            Outer = this;
            Guid.TryParse(File.GetProperty("ProjectGuid", null, false) ?? "", out _projectGuid);
            if (_projectGuid == Guid.Empty)
                _projectGuid = Guid.NewGuid();
            Root = new BaseProjectNode { ItemId = VSConstants.VSITEMID_ROOT, FullPath = File.FullPath };
            _nodes[Root.ItemId] = Root;
            foreach (var element in File.Items.Where(IsFileItem).ToList())
                AddNode(element);
            foreach (var node in _nodes.Values.Where(n => n.Element != null).ToList())
                NestUnderOwner(node);
            CfgProvider = new BaseCfgProvider(this);
            Dte = new BaseProjectDte(this);
        }

        public string FullPath { get { return File.FullPath; } }
        public string ProjectDirectory { get { return File.Directory; } }
        public string Name { get { return Path.GetFileNameWithoutExtension(File.FullPath); } }
        public Guid ProjectGuid { get { return _projectGuid; } }
        public bool IsDirty { get { return _dirty; } }
        public IServiceProvider Site { get { return _site; } }

        /// <summary>The base project type: C# or VB by the file's extension.</summary>
        public Guid ProjectType
        {
            get { return new Guid(string.Equals(Path.GetExtension(FullPath), ".vbproj", StringComparison.OrdinalIgnoreCase) ? VBProjectType : CSharpProjectType); }
        }

        public IEnumerable<BaseProjectNode> Nodes { get { return _nodes.Values; } }

        public BaseProjectNode Node(uint itemid)
        {
            BaseProjectNode node;
            return _nodes.TryGetValue(itemid, out node) ? node : null;
        }

        /// <summary>The node of a full path (a file or a folder, with or without the trailing separator); null when none.</summary>
        public BaseProjectNode FindNode(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return null;
            string wanted = Normalize(fullPath);
            return _nodes.Values.FirstOrDefault(n => string.Equals(Normalize(n.FullPath), wanted, StringComparison.OrdinalIgnoreCase));
        }

        static string Normalize(string path)
        {
            try { path = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar)); }
            catch (ArgumentException) { }
            return path.TrimEnd(Path.DirectorySeparatorChar);
        }

        internal void MarkDirty() { _dirty = true; }

        #region tree

        static bool IsFileItem(XElement element)
        {
            return FileItemTypes.Contains(element.Name.LocalName) && element.Attribute("Include") != null;
        }

        /// <summary>The full path of an Include (project-relative, with '\' separators as MSBuild writes them).</summary>
        public string ToFullPath(string include)
        {
            return Path.GetFullPath(Path.Combine(ProjectDirectory, include.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>The Include of a full path: relative to the project folder when inside it.</summary>
        public string ToInclude(string fullPath)
        {
            string dir = ProjectDirectory + Path.DirectorySeparatorChar;
            string include = fullPath.StartsWith(dir, StringComparison.OrdinalIgnoreCase) ? fullPath.Substring(dir.Length) : fullPath;
            return include.Replace(Path.DirectorySeparatorChar, '\\');
        }

        BaseProjectNode AddNode(XElement element)
        {
            string include = (string)element.Attribute("Include");
            bool isFolder = element.Name.LocalName == "Folder";
            // A linked file shows where its Link metadata puts it.
            string shownPath = File.GetMetadata(element, "Link") ?? include;
            string[] parts = shownPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            BaseProjectNode parent = Root;
            for (int i = 0; i < parts.Length - 1; i++)
                parent = EnsureFolder(parent, parts[i]);
            if (parts.Length == 0)
                return null;
            if (isFolder)
            {
                var folder = EnsureFolder(parent, parts[parts.Length - 1]);
                folder.Element = element;
                return folder;
            }
            var node = new BaseProjectNode { ItemId = _nextId++, Element = element, FullPath = ToFullPath(include) };
            Attach(parent, node);
            return node;
        }

        BaseProjectNode EnsureFolder(BaseProjectNode parent, string name)
        {
            var folder = parent.Children.FirstOrDefault(c => c.IsFolder && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
            {
                string parentDir = parent == Root ? ProjectDirectory : parent.FullPath;
                folder = new BaseProjectNode { ItemId = _nextId++, IsFolder = true, FullPath = Path.Combine(parentDir, name) };
                Attach(parent, folder);
            }
            return folder;
        }

        void Attach(BaseProjectNode parent, BaseProjectNode node)
        {
            node.Parent = parent;
            parent.Children.Add(node);
            _nodes[node.ItemId] = node;
        }

        /// <summary>Moves a file with DependentUpon metadata under its owner, a file of the same folder.</summary>
        void NestUnderOwner(BaseProjectNode node)
        {
            string owner = File.GetMetadata(node.Element, "DependentUpon");
            if (string.IsNullOrEmpty(owner))
                return;
            var ownerNode = FindNode(Path.Combine(Path.GetDirectoryName(node.FullPath), owner.Replace('\\', Path.DirectorySeparatorChar)));
            if (ownerNode == null || ownerNode == node || ownerNode.IsFolder)
                return;
            node.Parent.Children.Remove(node);
            node.Parent = ownerNode;
            ownerNode.Children.Add(node);
        }

        /// <summary>The node of a folder path relative to the project ("" for the root), created when missing.</summary>
        BaseProjectNode FolderNodeOf(string fullDirectory)
        {
            string rel = ToInclude(Normalize(fullDirectory));
            if (Normalize(fullDirectory) == Normalize(ProjectDirectory))
                return Root;
            BaseProjectNode parent = Root;
            foreach (var part in rel.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                parent = EnsureFolder(parent, part);
            return parent;
        }

        /// <summary>
        /// Adds a file (already on disk or not) to the project file and the tree, under the node of its folder;
        /// the item type follows the extension. The hierarchy's sinks and the IDE's project documents tracker are told.
        /// Returns the existing node when the file is already in the project.
        /// </summary>
        public BaseProjectNode AddFile(string fullPath, string link = null)
        {
            var existing = FindNode(fullPath);
            if (existing != null)
                return existing;
            var element = File.AddItem(ItemTypeForExtension(Path.GetExtension(fullPath)), ToInclude(fullPath));
            if (link != null)
                File.SetMetadata(element, "Link", link);
            var parent = link == null ? FolderNodeOf(Path.GetDirectoryName(fullPath)) : Root;
            if (link != null)
                foreach (var part in link.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).Reverse().Skip(1).Reverse())
                    parent = EnsureFolder(parent, part);
            var node = new BaseProjectNode { ItemId = _nextId++, Element = element, FullPath = Path.GetFullPath(fullPath) };
            Attach(parent, node);
            _dirty = true;
            RaiseItemAdded(node);
            NotifyFileAdded(node);
            return node;
        }

        /// <summary>Adds a folder item (and the folder on disk).</summary>
        public BaseProjectNode AddFolder(string fullPath)
        {
            Directory.CreateDirectory(fullPath);
            var node = FolderNodeOf(fullPath);
            if (node.Element == null && node != Root)
            {
                node.Element = File.AddItem("Folder", ToInclude(Normalize(fullPath)) + "\\");
                _dirty = true;
                RaiseItemAdded(node);
            }
            return node;
        }

        /// <summary>The build action that a file gets when it is added, by its extension.</summary>
        public string ItemTypeForExtension(string extension)
        {
            switch ((extension ?? "").ToLowerInvariant())
            {
                case ".cs": case ".vb": return "Compile";
                case ".xaml": return "Page";
                case ".resx": return "EmbeddedResource";
                case ".html": case ".htm": case ".js": case ".css": case ".xml": case ".xap": case ".png": case ".jpg": case ".gif": return "Content";
                default: return "None";
            }
        }

        /// <summary>Removes an item (and what lies below it) from the project file and the tree; the file stays on disk.</summary>
        public void RemoveNode(BaseProjectNode node)
        {
            foreach (var child in node.Children.ToList())
                RemoveNode(child);
            if (node.Element != null)
                node.Element.Remove();
            node.Parent.Children.Remove(node);
            _nodes.Remove(node.ItemId);
            _dirty = true;
            foreach (var sink in _eventSinks.Listeners)
                sink.OnItemDeleted(node.ItemId);
        }

        /// <summary>Renames a file item on disk and in the project file; its nested files keep pointing at it.</summary>
        public int Rename(BaseProjectNode node, string newName)
        {
            if (node == Root || node.IsFolder || string.IsNullOrEmpty(newName) || newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return VSConstants.E_INVALIDARG;
            if (newName == node.Name)
                return VSConstants.S_OK;
            string oldName = node.Name;
            string newPath = Path.Combine(Path.GetDirectoryName(node.FullPath), newName);
            if (System.IO.File.Exists(node.FullPath) && !string.Equals(node.FullPath, newPath, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(newPath))
                return VSConstants.E_FAIL;
            if (System.IO.File.Exists(node.FullPath))
                System.IO.File.Move(node.FullPath, newPath);
            string oldPath = node.FullPath;
            node.FullPath = newPath;
            node.Element.SetAttributeValue("Include", ToInclude(newPath));
            foreach (var child in node.Children.Where(c => c.Element != null))
                if (string.Equals(File.GetMetadata(child.Element, "DependentUpon"), oldName, StringComparison.OrdinalIgnoreCase))
                    File.SetMetadata(child.Element, "DependentUpon", newName);
            _dirty = true;
            foreach (var sink in _eventSinks.Listeners)
                sink.OnPropertyChanged(node.ItemId, (int)__VSHPROPID.VSHPROPID_Name, 0);
            return VSConstants.S_OK;
        }

        void RaiseItemAdded(BaseProjectNode node)
        {
            int index = node.Parent.Children.IndexOf(node);
            uint previous = index > 0 ? node.Parent.Children[index - 1].ItemId : VSConstants.VSITEMID_NIL;
            foreach (var sink in _eventSinks.Listeners)
                sink.OnItemAdded(node.Parent.ItemId, previous, node.ItemId);
        }

        /// <summary>Makes a file nested under another file: writes DependentUpon and moves it in the tree.</summary>
        public void SetOwner(BaseProjectNode node, BaseProjectNode owner)
        {
            File.SetMetadata(node.Element, "DependentUpon", owner == null ? null : owner.Name);
            node.Parent.Children.Remove(node);
            node.Parent = owner ?? FolderNodeOf(Path.GetDirectoryName(node.FullPath));
            node.Parent.Children.Add(node);
            _dirty = true;
            foreach (var sink in _eventSinks.Listeners)
                sink.OnItemDeleted(node.ItemId);
            RaiseItemAdded(node);
        }

        /// <summary>Changes a node's item type (its build action).</summary>
        public void SetItemType(BaseProjectNode node, string itemType)
        {
            if (node.Element == null || node.ItemType == itemType)
                return;
            node.Element = File.SetItemType(node.Element, itemType);
            _dirty = true;
        }

        /// <summary>Sets or clears item metadata ("" or null removes it).</summary>
        public void SetItemMetadata(BaseProjectNode node, string name, string value)
        {
            if (node.Element == null)
                return;
            File.SetMetadata(node.Element, name, value);
            _dirty = true;
            if (name == "SubType")
                foreach (var sink in _eventSinks.Listeners)
                    sink.OnPropertyChanged(node.ItemId, (int)__VSHPROPID.VSHPROPID_ItemSubType, 0);
        }

        #endregion

        #region properties and configurations

        static readonly Regex ConfigCondition = new Regex(@"==\s*'([^'|]+)\|([^']+)'");

        /// <summary>The configuration|platform pairs that the project file's property groups name, in file order.</summary>
        public IList<string> ConfigurationNames
        {
            get
            {
                var names = File.Project.Root.Elements(File.Project.Root.Name.Namespace + "PropertyGroup")
                    .Select(g => ConfigCondition.Match((string)g.Attribute("Condition") ?? ""))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value.Trim() + "|" + m.Groups[2].Value.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (names.Count == 0)
                    names.Add(DefaultValue("Configuration", "Debug") + "|" + DefaultValue("Platform", "AnyCPU"));
                return names;
            }
        }

        /// <summary>The active configuration: the default that the file gives for Configuration and Platform.</summary>
        public string ActiveConfigurationName
        {
            get
            {
                // The active configuration is read only from the project file's default
                // Configuration and Platform values, so it never follows a choice made elsewhere,
                // unlike Visual Studio, where it comes from the solution's active configuration.
                string active = DefaultValue("Configuration", "Debug") + "|" + DefaultValue("Platform", "AnyCPU");
                return ConfigurationNames.FirstOrDefault(n => string.Equals(n, active, StringComparison.OrdinalIgnoreCase)) ?? ConfigurationNames[0];
            }
        }

        // The value of e.g. <Configuration Condition=" '$(Configuration)' == '' ">Debug</Configuration>.
        string DefaultValue(string name, string fallback)
        {
            var ns = File.Project.Root.Name.Namespace;
            var element = File.Project.Root.Elements(ns + "PropertyGroup").Elements(ns + name).FirstOrDefault();
            return element == null || string.IsNullOrEmpty(element.Value) ? fallback : element.Value.Trim();
        }

        /// <summary>
        /// The evaluated value of a property in a configuration (the active one when null): the last definition
        /// that applies, with $(Name) references expanded; null when the property is not defined.
        /// </summary>
        public string GetEvaluatedProperty(string name, string config, bool user)
        {
            return Evaluate(name, config ?? ActiveConfigurationName, user, 0);
        }

        string Evaluate(string name, string config, bool user, int depth)
        {
            string configuration = config.Split('|')[0];
            string platform = config.Contains("|") ? config.Split('|')[1] : DefaultValue("Platform", "AnyCPU");
            switch (name)
            {
                case "Configuration": return configuration;
                case "Platform": return platform;
                case "MSBuildProjectDirectory": return ProjectDirectory;
                case "MSBuildProjectName": return Name;
                case "MSBuildProjectFile": return Path.GetFileName(FullPath);
            }
            string value = (user ? File.GetProperty(name, config, true) : null) ?? File.GetProperty(name, config, false);
            if (value == null || depth > 16)
                return value;
            return Regex.Replace(value, @"\$\(([A-Za-z_][\w\-]*)\)", m =>
                Evaluate(m.Groups[1].Value, config, user, depth + 1) ?? Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? "");
        }

        public string TargetFrameworkMoniker
        {
            get
            {
                string identifier = GetEvaluatedProperty("TargetFrameworkIdentifier", null, false);
                string version = GetEvaluatedProperty("TargetFrameworkVersion", null, false);
                if (string.IsNullOrEmpty(version))
                    return null;
                string profile = GetEvaluatedProperty("TargetFrameworkProfile", null, false);
                return (string.IsNullOrEmpty(identifier) ? ".NETFramework" : identifier) + ",Version=" + version +
                       (string.IsNullOrEmpty(profile) ? "" : ",Profile=" + profile);
            }
        }

        /// <summary>"Debug" names the configuration of that name on the project's platform: "Debug|AnyCPU".</summary>
        public string CanonicalConfigName(string config)
        {
            if (string.IsNullOrEmpty(config) || config.Contains("|"))
                return string.IsNullOrEmpty(config) ? null : config;
            return ConfigurationNames.FirstOrDefault(n => n.StartsWith(config + "|", StringComparison.OrdinalIgnoreCase))
                   ?? config + "|" + DefaultValue("Platform", "AnyCPU");
        }

        // IVsBuildPropertyStorage
        public int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue)
        {
            pbstrPropValue = GetEvaluatedProperty(pszPropName, CanonicalConfigName(pszConfigName), storage == (uint)_PersistStorageType.PST_USER_FILE);
            return pbstrPropValue == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int SetPropertyValue(string pszPropName, string pszConfigName, uint storage, string pszPropValue)
        {
            File.SetProperty(pszPropName, CanonicalConfigName(pszConfigName), storage == (uint)_PersistStorageType.PST_USER_FILE, pszPropValue);
            _dirty = true;
            return VSConstants.S_OK;
        }

        // IVsBuildPropertyStorage2
        public int SetPropertyValueEx(string pszPropName, string pszPropertyGroupCondition, uint storage, string pszPropValue)
        {
            if (string.IsNullOrEmpty(pszPropertyGroupCondition))
                return SetPropertyValue(pszPropName, null, storage, pszPropValue);
            File.SetConditionalProperty(pszPropName, pszPropertyGroupCondition, pszPropValue);
            _dirty = true;
            return VSConstants.S_OK;
        }

        public int GetItemAttribute(uint item, string pszAttributeName, out string pbstrAttributeValue)
        {
            var node = Node(item);
            pbstrAttributeValue = node == null || node.Element == null ? null : File.GetMetadata(node.Element, pszAttributeName);
            return node == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int SetItemAttribute(uint item, string pszAttributeName, string pszAttributeValue)
        {
            var node = Node(item);
            if (node == null || node.Element == null)
                return VSConstants.E_INVALIDARG;
            SetItemMetadata(node, pszAttributeName, pszAttributeValue);
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsHierarchy, IVsUIHierarchy, IOleCommandTarget

        static object Id(uint itemid) { return unchecked((int)itemid); }

        // The images of the project's icon list (a native image list, comctl32 stand-in), in this order; the IDE's
        // art is not here, so they are blank placeholders.
        const int ProjectIcon = 0, FolderIcon = 1, FileIcon = 2, IconCount = 3;
        static IntPtr _icons;

        [DllImport("comctl32.dll")]
        static extern IntPtr ImageList_Create(int cx, int cy, uint flags, int cInitial, int cGrow);

        [DllImport("comctl32.dll")]
        static extern bool ImageList_SetImageCount(IntPtr himl, uint uNewCount);

        static IntPtr Icons
        {
            get
            {
                if (_icons == IntPtr.Zero)
                {
                    _icons = ImageList_Create(16, 16, 0x18 /* ILC_COLOR24 */, IconCount, 0);
                    ImageList_SetImageCount(_icons, IconCount);
                }
                return _icons;
            }
        }

        static BaseProjectNode Sibling(BaseProjectNode node)
        {
            if (node.Parent == null)
                return null;
            int index = node.Parent.Children.IndexOf(node);
            return index + 1 < node.Parent.Children.Count ? node.Parent.Children[index + 1] : null;
        }

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            var node = Node(itemid);
            if (node == null)
                return VSConstants.E_INVALIDARG;
            bool root = node == Root;
            switch (propid)
            {
                case (int)__VSHPROPID.VSHPROPID_Parent:
                    pvar = Id(root ? VSConstants.VSITEMID_NIL : node.Parent.ItemId); break;
                case (int)__VSHPROPID.VSHPROPID_FirstChild:
                case (int)__VSHPROPID.VSHPROPID_FirstVisibleChild:
                    pvar = Id(node.Children.Count > 0 ? node.Children[0].ItemId : VSConstants.VSITEMID_NIL); break;
                case (int)__VSHPROPID.VSHPROPID_NextSibling:
                case (int)__VSHPROPID.VSHPROPID_NextVisibleSibling:
                    var next = Sibling(node);
                    pvar = Id(next == null ? VSConstants.VSITEMID_NIL : next.ItemId); break;
                case (int)__VSHPROPID.VSHPROPID_Name:
                case (int)__VSHPROPID.VSHPROPID_EditLabel:
                    pvar = root ? Name : node.Name; break;
                case (int)__VSHPROPID.VSHPROPID_SaveName:
                    pvar = root ? Path.GetFileName(FullPath) : node.Name; break;
                case (int)__VSHPROPID.VSHPROPID_ProjectDir:
                    pvar = ProjectDirectory; break;
                case (int)__VSHPROPID.VSHPROPID_ExtObject:
                    pvar = root ? (object)Dte.Project : Dte.ItemOf(node); break;
                case (int)__VSHPROPID.VSHPROPID_BrowseObject:
                    pvar = root ? (object)Dte.ProjectProperties : Dte.ItemOf(node).Properties; break;
                case (int)__VSHPROPID.VSHPROPID_IsNonMemberItem:
                    // Every node counts as a member of the project here, because the tree holds
                    // only the file's items and the folders their paths name; unlike Visual
                    // Studio's C# and VB projects, there are no non-member nodes for files that
                    // are on disk but not in the project, as Show All Files shows them.
                    pvar = false; break;
                case (int)__VSHPROPID.VSHPROPID_IconImgList:
                    if (!root) return VSConstants.E_NOTIMPL;
                    pvar = Icons.ToInt64(); break;
                case (int)__VSHPROPID.VSHPROPID_IconIndex:
                    pvar = root ? ProjectIcon : node.IsFolder ? FolderIcon : FileIcon; break;
                case (int)__VSHPROPID.VSHPROPID_ItemSubType:
                    if (node.Element == null) return VSConstants.E_NOTIMPL;
                    pvar = File.GetMetadata(node.Element, "SubType") ?? ""; break;
                case (int)__VSHPROPID2.VSHPROPID_IsLinkFile:
                    pvar = node.Element != null && File.GetMetadata(node.Element, "Link") != null; break;
                case (int)__VSHPROPID2.VSHPROPID_BrowseObjectCATID:
                    if (!root) return VSConstants.E_NOTIMPL;
                    pvar = ProjectBrowseCATID; break;
                case (int)__VSHPROPID2.VSHPROPID_ExtObjectCATID:
                    if (!root) return VSConstants.E_NOTIMPL;
                    pvar = ProjectAutomationCATID; break;
                case (int)__VSHPROPID2.VSHPROPID_CfgBrowseObjectCATID:
                    if (!root) return VSConstants.E_NOTIMPL;
                    pvar = ProjectCfgBrowseCATID; break;
                case (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker:
                    if (!root || TargetFrameworkMoniker == null) return VSConstants.E_NOTIMPL;
                    pvar = TargetFrameworkMoniker; break;
                case (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList:
                case (int)__VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList:
                case (int)__VSHPROPID2.VSHPROPID_CfgPropertyPagesCLSIDList:
                    // The base project's own pages (the stand-in has only its Debug page, which flavors may replace).
                    if (!root) return VSConstants.E_NOTIMPL;
                    pvar = DebugPageClsid; break;
                default:
                    return VSConstants.E_NOTIMPL;
            }
            return VSConstants.S_OK;
        }

        public int SetProperty(uint itemid, int propid, object var)
        {
            var node = Node(itemid);
            if (node == null)
                return VSConstants.E_INVALIDARG;
            switch (propid)
            {
                case (int)__VSHPROPID.VSHPROPID_EditLabel:
                    return Rename(node, var as string);
                case (int)__VSHPROPID.VSHPROPID_ItemSubType:
                    if (node.Element == null) return VSConstants.E_INVALIDARG;
                    SetItemMetadata(node, "SubType", var as string);
                    return VSConstants.S_OK;
                case (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker:
                    // "Identifier,Version=v5.0[,Profile=...]" goes back into the two properties.
                    var parts = ((string)var ?? "").Split(',');
                    var version = parts.FirstOrDefault(p => p.Trim().StartsWith("Version=", StringComparison.OrdinalIgnoreCase));
                    if (node != Root || version == null)
                        return VSConstants.E_INVALIDARG;
                    SetPropertyValue("TargetFrameworkIdentifier", null, (uint)_PersistStorageType.PST_PROJECT_FILE, parts[0].Trim());
                    SetPropertyValue("TargetFrameworkVersion", null, (uint)_PersistStorageType.PST_PROJECT_FILE, version.Trim().Substring("Version=".Length));
                    return VSConstants.S_OK;
            }
            return VSConstants.E_NOTIMPL;
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            var node = Node(itemid);
            if (node == null)
                return VSConstants.E_INVALIDARG;
            switch (propid)
            {
                case (int)__VSHPROPID.VSHPROPID_TypeGuid:
                    pguid = node == Root ? ProjectType : node.IsFolder ? VSConstants.GUID_ItemType_PhysicalFolder : VSConstants.GUID_ItemType_PhysicalFile;
                    return VSConstants.S_OK;
                case (int)__VSHPROPID.VSHPROPID_ProjectIDGuid:
                    if (node != Root) return VSConstants.E_NOTIMPL;
                    pguid = _projectGuid;
                    return VSConstants.S_OK;
            }
            return VSConstants.E_NOTIMPL;
        }

        public int SetGuidProperty(uint itemid, int propid, ref Guid rguid)
        {
            if (itemid == VSConstants.VSITEMID_ROOT && propid == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)
            {
                _projectGuid = rguid;
                return VSConstants.S_OK;
            }
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>The full path: the project file for the root, a folder's path ends with a separator.</summary>
        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            var node = Node(itemid);
            pbstrName = node == null ? null : node.IsFolder ? node.FullPath + Path.DirectorySeparatorChar : node.FullPath;
            return node == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int ParseCanonicalName(string pszName, out uint pitemid)
        {
            var node = FindNode(pszName);
            pitemid = node == null ? VSConstants.VSITEMID_NIL : node.ItemId;
            return node == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int GetSite(out OleInterop.IServiceProvider ppSP)
        {
            ppSP = _site as OleInterop.IServiceProvider;
            return ppSP == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        /// <summary>Closes the project: the event sinks are let go; unsaved changes stay unsaved.</summary>
        public int Close()
        {
            _eventSinks.Clear();
            return VSConstants.S_OK;
        }

        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie)
        {
            return _eventSinks.Advise(pEventSink, out pdwCookie);
        }

        public int UnadviseHierarchyEvents(uint dwCookie)
        {
            return _eventSinks.Unadvise(dwCookie);
        }

        // The base project's commands for an item (SolutionExplorer.cs); as a command target, for the selected item.
        public int QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, OleInterop.OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return QueryCommands(Node(itemid), pguidCmdGroup, cCmds, prgCmds);
        }

        public int ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return RunCommand(Node(itemid), pguidCmdGroup, nCmdID);
        }

        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OleInterop.OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return QueryCommands(SelectedNode(), pguidCmdGroup, cCmds, prgCmds);
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return RunCommand(SelectedNode(), pguidCmdGroup, nCmdID);
        }

        #endregion

        #region IVsProject3

        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            var node = FindNode(pszMkDocument);
            pfFound = node == null ? 0 : 1;
            pitemid = node == null ? VSConstants.VSITEMID_NIL : node.ItemId;
            if (pdwPriority != null && pdwPriority.Length > 0)
                pdwPriority[0] = node == null ? VSDOCUMENTPRIORITY.DP_CanAddAsExternal : VSDOCUMENTPRIORITY.DP_Standard;
            return VSConstants.S_OK;
        }

        public int GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            return GetCanonicalName(itemid, out pbstrMkDocument);
        }

        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            pbstrItemName = null;
            var location = Node(itemidLoc);
            if (location == null)
                return VSConstants.E_INVALIDARG;
            string dir = location == Root ? ProjectDirectory : location.IsFolder ? location.FullPath : Path.GetDirectoryName(location.FullPath);
            string root = string.IsNullOrEmpty(pszSuggestedRoot) ? "Item" : pszSuggestedRoot;
            for (int i = 1; ; i++)
            {
                string name = root + i + pszExt;
                string full = Path.Combine(dir, name);
                if (!System.IO.File.Exists(full) && !Directory.Exists(full) && FindNode(full) == null)
                {
                    pbstrItemName = name;
                    return VSConstants.S_OK;
                }
            }
        }

        public int GetItemContext(uint itemid, out OleInterop.IServiceProvider ppSP)
        {
            ppSP = null;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Adds files: VSADDITEMOP_OPENFILE adds a file where it is (copied into the target folder when it lies
        /// elsewhere), VSADDITEMOP_CLONEFILE copies a template file to the name given, VSADDITEMOP_LINKTOFILE adds a
        /// link to a file outside the project. Files are opened afterwards when the caller asks for it.
        /// </summary>
        public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
                           string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult)
        {
            Guid editor = Guid.Empty, view = Guid.Empty;
            return AddItemWithSpecific(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, 0, ref editor, null, ref view, pResult);
        }

        public int AddItemWithSpecific(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
                                       string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, uint grfEditorFlags, ref Guid rguidEditorType,
                                       string pszPhysicalView, ref Guid rguidLogicalView, VSADDRESULT[] pResult)
        {
            if (pResult != null && pResult.Length > 0)
                pResult[0] = VSADDRESULT.ADDRESULT_Failure;
            var location = Node(itemidLoc);
            if (location == null || rgpszFilesToOpen == null)
                return VSConstants.E_INVALIDARG;
            // A file as location stands for its folder.
            while (location != Root && !location.IsFolder)
                location = location.Parent;
            string targetDir = location == Root ? ProjectDirectory : location.FullPath;
            for (int i = 0; i < cFilesToOpen && i < rgpszFilesToOpen.Length; i++)
            {
                string source = Path.GetFullPath(rgpszFilesToOpen[i].Replace('\\', Path.DirectorySeparatorChar));
                switch (dwAddItemOperation)
                {
                    case VSADDITEMOPERATION.VSADDITEMOP_LINKTOFILE:
                        string shown = location == Root ? Path.GetFileName(source) : ToInclude(Path.Combine(targetDir, Path.GetFileName(source)));
                        AddFile(source, source.StartsWith(ProjectDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ? null : shown);
                        break;
                    case VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE:
                        string name = cFilesToOpen == 1 && !string.IsNullOrEmpty(pszItemName) ? Path.GetFileName(pszItemName) : Path.GetFileName(source);
                        string cloned = Path.Combine(targetDir, name);
                        Directory.CreateDirectory(targetDir);
                        System.IO.File.Copy(source, cloned, true);
                        AddFile(cloned);
                        break;
                    case VSADDITEMOPERATION.VSADDITEMOP_OPENFILE:
                        string target = Path.Combine(targetDir, Path.GetFileName(source));
                        if (!string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
                        {
                            Directory.CreateDirectory(targetDir);
                            System.IO.File.Copy(source, target, true);
                        }
                        AddFile(target);
                        break;
                    default:
                        return VSConstants.E_NOTIMPL;
                }
            }
            if (pResult != null && pResult.Length > 0)
                pResult[0] = VSADDRESULT.ADDRESULT_Success;
            return VSConstants.S_OK;
        }

        public int RemoveItem(uint dwReserved, uint itemid, out int pfResult)
        {
            pfResult = 0;
            var node = Node(itemid);
            if (node == null || node == Root)
                return VSConstants.E_INVALIDARG;
            RemoveNode(node);
            pfResult = 1;
            return VSConstants.S_OK;
        }

        public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            Guid editor = Guid.Empty;
            return OpenItemWithSpecific(itemid, 0, ref editor, null, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        public int ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
                              IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            return OpenItemWithSpecific(itemid, 0, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>Opens the item's document through the IDE's open-document service, in the editor and view asked for.</summary>
        public int OpenItemWithSpecific(uint itemid, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView,
                                        ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            ppWindowFrame = null;
            var node = Node(itemid);
            if (node == null || node == Root || node.IsFolder)
                return VSConstants.E_INVALIDARG;
            var opener = _site == null ? null : _site.GetService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (opener == null)
                return VSConstants.E_NOTIMPL;
            return opener.OpenSpecificEditor(grfEditorFlags, node.FullPath, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView,
                node.Name, this, itemid, punkDocDataExisting, _site as OleInterop.IServiceProvider, out ppWindowFrame);
        }

        public int TransferItem(string pszMkDocumentOld, string pszMkDocumentNew, IVsWindowFrame punkWindowFrame)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>Tells the IDE's project documents tracker that a file was added, as the IDE's projects do.</summary>
        void NotifyFileAdded(BaseProjectNode node)
        {
            var track = _site == null ? null : _site.GetService(typeof(SVsTrackProjectDocuments)) as IVsTrackProjectDocuments2;
            if (track != null)
                track.OnAfterAddFilesEx(Outer as IVsProject ?? this, 1, new[] { node.FullPath }, new VSADDFILEFLAGS[1]);
        }

        #endregion

        #region aggregation, flavor data, saving

        // IVsAggregatableProject: the base project is the innermost one, so it has no inner project of its own.
        public int SetInnerProject(IntPtr punkInnerIUnknown) { return VSConstants.E_NOTIMPL; }

        /// <summary>
        /// The outer project (set Outer first) joins the base project, whose file is already open: the flavors get
        /// their XML data now (LoadFlavorData), as the IDE's projects hand it over while they open.
        /// </summary>
        public int InitializeForOuter(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject,
                                      out IntPtr ppvProject, out int pfCanceled)
        {
            ppvProject = IntPtr.Zero;
            pfCanceled = 0;
            if (!string.IsNullOrEmpty(pszFilename) && FindNode(pszFilename) != Root)
                return VSConstants.E_INVALIDARG;
            LoadFlavorData();
            return VSConstants.S_OK;
        }

        public int OnAggregationComplete() { return VSConstants.S_OK; }

        public int GetAggregateProjectTypeGuids(out string pbstrProjTypeGuids)
        {
            pbstrProjTypeGuids = File.GetProperty("ProjectTypeGuids", null, false) ?? ProjectType.ToString("B").ToUpperInvariant();
            return VSConstants.S_OK;
        }

        public int SetAggregateProjectTypeGuids(string lpstrProjTypeGuids)
        {
            string current;
            GetAggregateProjectTypeGuids(out current);
            if (string.Equals(current, lpstrProjTypeGuids, StringComparison.OrdinalIgnoreCase))
                return VSConstants.S_OK;
            File.SetProperty("ProjectTypeGuids", null, false, lpstrProjTypeGuids);
            _dirty = true;
            return VSConstants.S_OK;
        }

        IEnumerable<Guid> FlavorGuids()
        {
            string guids;
            GetAggregateProjectTypeGuids(out guids);
            foreach (var text in guids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Guid guid;
                if (Guid.TryParse(text.Trim(), out guid) && guid != ProjectType)
                    yield return guid;
            }
        }

        /// <summary>
        /// Hands each flavor its XML data from the project file and the .user file (IPersistXMLFragment.Load on the
        /// outer project), or InitNew when the file holds none; the IDE's projects do this when they open.
        /// </summary>
        public void LoadFlavorData()
        {
            var fragment = Outer as IPersistXMLFragment;
            if (fragment == null)
                return;
            foreach (var flavor in FlavorGuids())
                foreach (bool user in new[] { false, true })
                {
                    var guid = flavor;
                    uint storage = (uint)(user ? _PersistStorageType.PST_USER_FILE : _PersistStorageType.PST_PROJECT_FILE);
                    string xml = File.GetFlavorData(flavor, user);
                    if (xml == null)
                        fragment.InitNew(ref guid, storage);
                    else
                        fragment.Load(ref guid, storage, xml);
                }
        }

        /// <summary>Asks each flavor for its dirty XML data and writes it, with the project, to the project file and the .user file.</summary>
        public void Save()
        {
            var fragment = Outer as IPersistXMLFragment;
            if (fragment != null)
                foreach (var flavor in FlavorGuids())
                    foreach (bool user in new[] { false, true })
                    {
                        var guid = flavor;
                        uint storage = (uint)(user ? _PersistStorageType.PST_USER_FILE : _PersistStorageType.PST_PROJECT_FILE);
                        int dirty;
                        if (ErrorHandler.Failed(fragment.IsFragmentDirty(storage, out dirty)) || dirty == 0)
                            continue;
                        string xml;
                        if (ErrorHandler.Succeeded(fragment.Save(ref guid, storage, out xml, 1)))
                            File.SetFlavorData(flavor, user, xml);
                    }
            File.Save();
            _dirty = false;
        }

        // IPersistXMLFragment: the base project keeps no XML data of its own; the flavors' data is in the file.
        public int InitNew(ref Guid guidFlavor, uint storage) { return VSConstants.S_OK; }
        public int IsFragmentDirty(uint storage, out int pfDirty) { pfDirty = 0; return VSConstants.S_OK; }
        public int Load(ref Guid guidFlavor, uint storage, string pszXMLFragment) { return VSConstants.S_OK; }
        public int Save(ref Guid guidFlavor, uint storage, out string pbstrXMLFragment, int fClearDirty) { pbstrXMLFragment = null; return VSConstants.S_OK; }

        // IPersistFileFormat
        public int GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            ppszFilename = FullPath;
            pnFormatIndex = 0;
            return VSConstants.S_OK;
        }

        #endregion
    }

    /// <summary>
    /// The project file as the IDE's upgrade hands it to a flavor's factory (IVsUpgradeBuildPropertyStorage):
    /// properties and imports, read and written before the project opens.
    /// </summary>
    public class UpgradeBuildPropertyStorage : IVsUpgradeBuildPropertyStorage, IVsBuildPropertyStorage2
    {
        public MSBuildFile File { get; private set; }

        public UpgradeBuildPropertyStorage(MSBuildFile file) { File = file; }

        public int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue)
        {
            pbstrPropValue = File.GetProperty(pszPropName, pszConfigName, storage == (uint)_PersistStorageType.PST_USER_FILE);
            return pbstrPropValue == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int SetPropertyValue(string pszPropName, string pszConfigName, uint storage, string pszPropValue)
        {
            File.SetProperty(pszPropName, pszConfigName, storage == (uint)_PersistStorageType.PST_USER_FILE, pszPropValue);
            return VSConstants.S_OK;
        }

        public int SetPropertyValueEx(string pszPropName, string pszPropertyGroupCondition, uint storage, string pszPropValue)
        {
            if (string.IsNullOrEmpty(pszPropertyGroupCondition))
                return SetPropertyValue(pszPropName, null, storage, pszPropValue);
            File.SetConditionalProperty(pszPropName, pszPropertyGroupCondition, pszPropValue);
            return VSConstants.S_OK;
        }

        public int GetImports(out Array pImports, out Array pConditions)
        {
            pImports = File.Imports.Select(i => (string)i.Attribute("Project") ?? "").ToArray();
            pConditions = File.Imports.Select(i => (string)i.Attribute("Condition") ?? "").ToArray();
            return VSConstants.S_OK;
        }

        public int ReplaceImport(string pszOldImport, string pszOldCondition, string pszNewImport, string pszNewCondition)
        {
            return File.ReplaceImport(pszOldImport, pszOldCondition, pszNewImport, pszNewCondition) ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }
    }
}
