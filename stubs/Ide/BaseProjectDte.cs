// The IDE stand-in's own part: the automation (DTE) objects of the base C#/VB project: Project, ProjectItems,
// ProjectItem, Properties over the MSBuild file, the VSLangProj project with its references, and the project's
// browse object (ProjectProperties, which also gives the configuration provider).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;

namespace IdeStandIn
{
    public class BaseProjectDte
    {
        readonly BaseProject _project;
        readonly ConditionalWeakTable<BaseProjectNode, BaseProjectItem> _items = new ConditionalWeakTable<BaseProjectNode, BaseProjectItem>();

        public BaseProjectDte(BaseProject project)
        {
            _project = project;
            Project = new BaseDteProject(this, project);
            ProjectProperties = new BaseProjectProperties(project);
            VSProject = new BaseVSProject(project);
        }

        public BaseDteProject Project { get; private set; }
        public BaseProjectProperties ProjectProperties { get; private set; }
        public BaseVSProject VSProject { get; private set; }

        public BaseProjectItem ItemOf(BaseProjectNode node)
        {
            return node == null ? null : _items.GetValue(node, n => new BaseProjectItem(this, _project, n));
        }

        public DTE DTE
        {
            get { return _project.Site == null ? null : _project.Site.GetService(typeof(DTE)) as DTE; }
        }
    }

    public class BaseDteProject : Project
    {
        readonly BaseProjectDte _dte;
        readonly BaseProject _project;

        public BaseDteProject(BaseProjectDte dte, BaseProject project) { _dte = dte; _project = project; }

        public string Name { get { return _project.Name; } }
        public string FullName { get { return _project.FullPath; } }
        public string FileName { get { return _project.FullPath; } }
        /// <summary>
        /// UniqueName is the project file's full path here. In Visual Studio it is the project's
        /// path relative to the solution folder.
        /// </summary>
        public string UniqueName { get { return _project.FullPath; } }
        public string Kind { get { return _project.ProjectType.ToString("B").ToUpperInvariant(); } }
        public ProjectItems ProjectItems { get { return new BaseProjectItems(_dte, _project, _project.Root); } }
        public Properties Properties { get { return new BaseProjectPropertySet(_project); } }
        public object Object { get { return _dte.VSProject; } }
        public DTE DTE { get { return _dte.DTE; } }
    }

    /// <summary>The items below the root or below an item (folder contents, or the files nested under a file).</summary>
    public class BaseProjectItems : ProjectItems, IEnumerable
    {
        readonly BaseProjectDte _dte;
        readonly BaseProject _project;
        readonly BaseProjectNode _node;

        public BaseProjectItems(BaseProjectDte dte, BaseProject project, BaseProjectNode node) { _dte = dte; _project = project; _node = node; }

        public int Count { get { return _node.Children.Count; } }

        /// <summary>By name (any case) or by 1-based index.</summary>
        public ProjectItem Item(object index)
        {
            BaseProjectNode child = index is int ? _node.Children.ElementAtOrDefault((int)index - 1)
                : _node.Children.FirstOrDefault(c => string.Equals(c.Name, index as string, StringComparison.OrdinalIgnoreCase));
            if (child == null)
                throw new ArgumentException("No item " + index + " in " + _node.Name);
            return _dte.ItemOf(child);
        }

        public IEnumerator GetEnumerator()
        {
            return _node.Children.Select(c => (ProjectItem)_dte.ItemOf(c)).ToList().GetEnumerator();
        }

        string Folder { get { return _node == _project.Root ? _project.ProjectDirectory : _node.IsFolder ? _node.FullPath : Path.GetDirectoryName(_node.FullPath); } }

        /// <summary>Adds a file where it is; below a file, the new file is nested under it.</summary>
        public ProjectItem AddFromFile(string FileName)
        {
            var node = _project.AddFile(Path.GetFullPath(FileName.Replace('\\', Path.DirectorySeparatorChar)));
            if (_node != _project.Root && !_node.IsFolder && node.Parent != _node)
                _project.SetOwner(node, _node);
            return _dte.ItemOf(node);
        }

        /// <summary>Copies a file into this folder and adds the copy.</summary>
        public ProjectItem AddFromFileCopy(string FilePath)
        {
            string source = Path.GetFullPath(FilePath.Replace('\\', Path.DirectorySeparatorChar));
            string target = Path.Combine(Folder, Path.GetFileName(source));
            Directory.CreateDirectory(Folder);
            if (!string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
                File.Copy(source, target, true);
            return AddFromFile(target);
        }

        /// <summary>Adds a folder and, below it, every file and folder it holds.</summary>
        public ProjectItem AddFromDirectory(string Directory)
        {
            string dir = Path.GetFullPath(Directory.Replace('\\', Path.DirectorySeparatorChar));
            var folder = _project.AddFolder(dir);
            foreach (var file in System.IO.Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                _project.AddFile(file);
            return _dte.ItemOf(folder);
        }

        public ProjectItem AddFolder(string Name, string Kind)
        {
            return _dte.ItemOf(_project.AddFolder(Path.Combine(Folder, Name)));
        }
    }

    public class BaseProjectItem : ProjectItem
    {
        readonly BaseProjectDte _dte;
        readonly BaseProject _project;

        public BaseProjectItem(BaseProjectDte dte, BaseProject project, BaseProjectNode node) { _dte = dte; _project = project; Node = node; }

        public BaseProjectNode Node { get; private set; }

        /// <summary>Setting the name renames the file.</summary>
        public string Name
        {
            get { return Node.Name; }
            set
            {
                if (ErrorHandler.Failed(_project.Rename(Node, value)))
                    throw new ArgumentException("Cannot rename " + Node.Name + " to " + value);
            }
        }

        public DTE DTE { get { return _dte.DTE; } }
        public Project ContainingProject { get { return _dte.Project; } }
        public ProjectItems ProjectItems { get { return new BaseProjectItems(_dte, _project, Node); } }
        /// <summary>The items that hold this one: its parent's items.</summary>
        public ProjectItems Collection { get { return new BaseProjectItems(_dte, _project, Node.Parent); } }
        public Properties Properties { get { return new BaseItemPropertySet(_project, Node); } }
        /// <summary>No document model: an item has no open document here.</summary>
        public Document Document { get { return null; } }
        public string get_FileNames(short index) { return Node.IsFolder ? Node.FullPath + Path.DirectorySeparatorChar : Node.FullPath; }
        public string Kind { get { return (Node.IsFolder ? VSConstants.GUID_ItemType_PhysicalFolder : VSConstants.GUID_ItemType_PhysicalFile).ToString("B").ToUpperInvariant(); } }
    }

    public class BaseProperty : Property
    {
        readonly Func<object> _get;
        readonly Action<object> _set;

        public BaseProperty(string name, Func<object> get, Action<object> set) { Name = name; _get = get; _set = set; }

        public string Name { get; private set; }
        public object Value { get { return _get(); } set { _set(value); } }
    }

    /// <summary>The project's properties: the MSBuild properties of the project file by name (evaluated in the active configuration).</summary>
    public class BaseProjectPropertySet : Properties
    {
        readonly BaseProject _project;

        public BaseProjectPropertySet(BaseProject project) { _project = project; }

        public Property Item(object index)
        {
            string name = index as string;
            switch (name)
            {
                case "FullPath": return new BaseProperty(name, () => _project.ProjectDirectory + Path.DirectorySeparatorChar, v => { throw new InvalidOperationException(name + " is read-only"); });
                case "FileName": return new BaseProperty(name, () => Path.GetFileName(_project.FullPath), v => { throw new InvalidOperationException(name + " is read-only"); });
            }
            // Any name not handled above gives a property over the MSBuild property of that name.
            // It reads as an empty string when unset and never fails. Visual Studio's project
            // Properties.Item throws for a name its property set does not define.
            return new BaseProperty(name, () => _project.GetEvaluatedProperty(name, null, false) ?? "",
                v => _project.SetPropertyValue(name, null, (uint)_PersistStorageType.PST_PROJECT_FILE, Convert.ToString(v)));
        }
    }

    /// <summary>
    /// An item's properties: ItemType (its build action), CustomTool, CopyToOutputDirectory (0 never, 1 always,
    /// 2 if newer), FullPath, FileName (setting it renames); any other name is the item metadata of that name.
    /// </summary>
    public class BaseItemPropertySet : Properties
    {
        static readonly string[] CopyValues = { null, "Always", "PreserveNewest" };
        readonly BaseProject _project;
        readonly BaseProjectNode _node;

        public BaseItemPropertySet(BaseProject project, BaseProjectNode node) { _project = project; _node = node; }

        string Metadata(string name) { return _node.Element == null ? null : _project.File.GetMetadata(_node.Element, name); }

        public Property Item(object index)
        {
            string name = index as string;
            switch (name)
            {
                case "ItemType":
                case "BuildAction":
                    return new BaseProperty(name, () => _node.ItemType, v => _project.SetItemType(_node, (string)v));
                case "CustomTool":
                    return new BaseProperty(name, () => Metadata("Generator") ?? "", v => _project.SetItemMetadata(_node, "Generator", (string)v));
                case "CopyToOutputDirectory":
                    return new BaseProperty(name, () => (uint)Math.Max(0, Array.IndexOf(CopyValues, Metadata("CopyToOutputDirectory"))),
                        v => _project.SetItemMetadata(_node, "CopyToOutputDirectory", CopyValues[Convert.ToUInt32(v)]));
                case "FullPath":
                case "LocalPath":
                    return new BaseProperty(name, () => _node.IsFolder ? _node.FullPath + Path.DirectorySeparatorChar : _node.FullPath, v => { throw new InvalidOperationException(name + " is read-only"); });
                case "FileName":
                    return new BaseProperty(name, () => _node.Name, v => _project.Rename(_node, (string)v));
            }
            // An unknown name here likewise becomes item metadata of that name instead of an
            // error, unlike Visual Studio, whose item Properties.Item throws for names it does not
            // define.
            return new BaseProperty(name, () => Metadata(name) ?? "", v => _project.SetItemMetadata(_node, name, Convert.ToString(v)));
        }
    }

    /// <summary>The project's browse object: its properties, the active configuration's settings, and the configurations.</summary>
    public class BaseProjectProperties : ProjectProperties, IVsGetCfgProvider, IVsBrowseObject
    {
        readonly BaseProject _project;

        public BaseProjectProperties(BaseProject project) { _project = project; }

        /// <summary>The project (its outermost flavor) and its root.</summary>
        public int GetProjectItem(out IVsHierarchy pHier, out uint pitemid)
        {
            pHier = _project.Outer as IVsHierarchy;
            pitemid = VSConstants.VSITEMID_ROOT;
            return VSConstants.S_OK;
        }

        public ProjectConfigurationProperties ActiveConfigurationSettings
        {
            get { return new BaseConfigurationProperties(_project.CfgProvider.ActiveCfg); }
        }

        public string OutputFileName { get { return Path.GetFileName(_project.CfgProvider.ActiveCfg.OutputAssembly); } }

        public int GetCfgProvider(out IVsCfgProvider ppCfgProvider)
        {
            ppCfgProvider = _project.CfgProvider;
            return VSConstants.S_OK;
        }
    }

    public class BaseConfigurationProperties : ProjectConfigurationProperties, IVsCfgBrowseObject
    {
        readonly BaseProjectCfg _cfg;

        public BaseConfigurationProperties(BaseProjectCfg cfg) { _cfg = cfg; }

        public int GetProjectItem(out IVsHierarchy pHier, out uint pitemid)
        {
            pHier = _cfg.Project.Outer as IVsHierarchy;
            pitemid = VSConstants.VSITEMID_ROOT;
            return VSConstants.S_OK;
        }

        public string OutputPath { get { return _cfg.GetProperty("OutputPath") ?? ""; } }
        public string IntermediatePath { get { return _cfg.GetProperty("IntermediateOutputPath") ?? Path.Combine("obj", _cfg.ConfigurationName) + Path.DirectorySeparatorChar; } }
    }

    /// <summary>The VSLangProj project: its references (the Reference items of the project file) and their events.</summary>
    public class BaseVSProject : VSProject, VSProjectEvents, ReferencesEvents, References
    {
        readonly BaseProject _project;

        public BaseVSProject(BaseProject project) { _project = project; }

        public VSProjectEvents Events { get { return this; } }
        public ReferencesEvents ReferencesEvents { get { return this; } }
        public References References { get { return this; } }

        public event _dispReferencesEvents_ReferenceAddedEventHandler ReferenceAdded;

        IEnumerable<System.Xml.Linq.XElement> Elements { get { return _project.File.Items.Where(i => i.Name.LocalName == "Reference"); } }

        /// <summary>
        /// Only Reference items are enumerated. Visual Studio's References also lists project
        /// references, COM references and the implicit framework references.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Elements.Select(e => (Reference)new BaseReference(_project, e)).ToList().GetEnumerator();
        }

        /// <summary>Adds a Reference item for an assembly file (with its HintPath) and raises ReferenceAdded.</summary>
        public Reference Add(string bstrPath)
        {
            string name = Path.GetFileNameWithoutExtension(bstrPath);
            var element = Elements.FirstOrDefault(e => string.Equals(((string)e.Attribute("Include") ?? "").Split(',')[0].Trim(), name, StringComparison.OrdinalIgnoreCase));
            if (element == null)
            {
                element = _project.File.AddItem("Reference", name);
                if (Path.IsPathRooted(bstrPath) || bstrPath.Contains("\\") || bstrPath.Contains("/"))
                    _project.File.SetMetadata(element, "HintPath", _project.ToInclude(Path.GetFullPath(bstrPath.Replace('\\', Path.DirectorySeparatorChar))));
                _project.MarkDirty();
            }
            var reference = new BaseReference(_project, element);
            var handler = ReferenceAdded;
            if (handler != null)
                handler(reference);
            return reference;
        }
    }

    public class BaseReference : VSLangProj2.Reference3
    {
        readonly BaseProject _project;
        readonly System.Xml.Linq.XElement _element;

        public BaseReference(BaseProject project, System.Xml.Linq.XElement element) { _project = project; _element = element; }

        public string Name { get { return ((string)_element.Attribute("Include") ?? "").Split(',')[0].Trim(); } }

        /// <summary>The assembly file that the HintPath names; null when the reference has none.</summary>
        public string Path
        {
            get
            {
                string hint = _project.File.GetMetadata(_element, "HintPath");
                return hint == null ? null : _project.ToFullPath(hint);
            }
        }

        public bool Resolved { get { return Path != null && File.Exists(Path); } }

        /// <summary>
        /// Removing drops the Reference element and marks the project dirty but raises no
        /// ReferenceRemoved event. Visual Studio's project raises one on removal.
        /// </summary>
        public void Remove()
        {
            _element.Remove();
            _project.MarkDirty();
        }
    }
}
