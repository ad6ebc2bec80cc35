// The IDE stand-in's own part: Solution Explorer. It prints a project's tree as it shows it, adds existing files
// (Add Existing Item), renames items (the label edit), saves an item's document under a new name (Save As), runs
// the commands of its context menu along the IDE's command routing (the selected hierarchy, then the IDE's command
// table that it serves as IMenuCommandService, then the packages), and asks the project to filter the templates of
// the Add Item dialog. The base project's side: the commands it handles for its items, the saving of an item's
// document (IVsPersistHierarchyItem) and the drag data of the selected items (IVsHierarchyDropDataSource).
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

namespace IdeStandIn
{
    public partial class Ide
    {
        CommandTable _commands;

        /// <summary>The IDE's command table (IMenuCommandService): commands that packages and projects add for its menus.</summary>
        public OleMenuCommandService Commands
        {
            get { return _commands ?? (_commands = new CommandTable(this)); }
        }

        /// <summary>
        /// The IDE's command table: a command added again under the same ID replaces the earlier one (each project
        /// of a type adds the same commands when it opens: the one opened last handles them).
        /// </summary>
        class CommandTable : OleMenuCommandService
        {
            public CommandTable(IServiceProvider serviceProvider) : base(serviceProvider)
            {
            }

            public override void AddCommand(MenuCommand command)
            {
                var existing = FindCommand(command.CommandID);
                if (existing != null)
                    RemoveCommand(existing);
                base.AddCommand(command);
            }
        }

        /// <summary>The commands of Solution Explorer's context menu by the names it shows (the package's own from its command table).</summary>
        public static readonly Dictionary<string, CommandID> MenuCommands = new Dictionary<string, CommandID>(StringComparer.OrdinalIgnoreCase)
        {
            { "Open", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.Open) },
            { "View Code", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewCode) },
            { "View Designer", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewForm) },
            { "View Markup", new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWMARKUP) },
            { "View Component Designer", new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.VIEWCOMPONENTDESIGNER) },
            { "Toggle Designer", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ToggleDesigner) },
            { "Open in Blend", new CommandID(new Guid("9685C4E9-4D67-4a43-BC3E-CF405F9DAC05"), 100) },
            { "View in Browser", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.ViewInBrowser) },
            { "Browse With", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.BrowseWith) },
            { "Set As Start Page", new CommandID(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.SETASSTARTPAGE) },
            { "Add New Item", new CommandID(VSConstants.GUID_VSStandardCommandSet97, (int)VSConstants.VSStd97CmdID.AddNewItem) },
        };

        static uint ItemId(object value)
        {
            return value == null ? VSConstants.VSITEMID_NIL : unchecked((uint)Convert.ToInt32(value));
        }

        /// <summary>The item of a path relative to the project's folder (or a full path); VSITEMID_NIL when the project has none.</summary>
        public uint FindItem(IVsHierarchy project, string path)
        {
            object dir;
            project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectDir, out dir);
            uint itemid;
            string full = Path.GetFullPath(Path.Combine((string)dir, path.Replace('\\', Path.DirectorySeparatorChar)));
            return ErrorHandler.Succeeded(project.ParseCanonicalName(full, out itemid)) ? itemid : VSConstants.VSITEMID_NIL;
        }

        /// <summary>
        /// Prints the project's tree as Solution Explorer shows it, with each file's build action and custom tool, and
        /// each node's icon: its index (VSHPROPID_IconIndex) in the project's icon list, which it asks for first.
        /// </summary>
        public void PrintTree(IVsHierarchy project)
        {
            object icons;
            project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out icons);
            PrintTree(project, VSConstants.VSITEMID_ROOT, 0);
        }

        void PrintTree(IVsHierarchy project, uint itemid, int depth)
        {
            object name, ext, child;
            Guid type;
            project.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Name, out name);
            project.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_ExtObject, out ext);
            project.GetGuidProperty(itemid, (int)__VSHPROPID.VSHPROPID_TypeGuid, out type);
            var item = ext as EnvDTE.ProjectItem;
            string details = "";
            if (item != null && type == VSConstants.GUID_ItemType_PhysicalFile)
            {
                string tool = (string)item.Properties.Item("CustomTool").Value;
                details = " [" + item.Properties.Item("ItemType").Value + (string.IsNullOrEmpty(tool) ? "" : ", " + tool) + "]";
            }
            object icon;
            if (ErrorHandler.Succeeded(project.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_IconIndex, out icon)))
                details += " icon " + icon;
            Print("{0}{1}{2}", new string(' ', 2 * depth), name, details);
            project.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_FirstChild, out child);
            for (uint id = ItemId(child); id != VSConstants.VSITEMID_NIL; id = ItemId(child))
            {
                PrintTree(project, id, depth + 1);
                project.GetProperty(id, (int)__VSHPROPID.VSHPROPID_NextSibling, out child);
            }
        }

        /// <summary>Add Existing Item on the project node: the project adds the file (copied into its folder when it lies elsewhere).</summary>
        public int AddExistingItem(IVsHierarchy project, string file)
        {
            file = Path.GetFullPath(file);
            var result = new VSADDRESULT[1];
            return ((IVsProject3)project).AddItem(VSConstants.VSITEMID_ROOT, VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, Path.GetFileName(file), 1,
                new[] { file }, IntPtr.Zero, result);
        }

        /// <summary>The user edits an item's label in Solution Explorer: the hierarchy's VSHPROPID_EditLabel is set.</summary>
        public int Rename(IVsHierarchy project, uint itemid, string newName)
        {
            return project.SetProperty(itemid, (int)__VSHPROPID.VSHPROPID_EditLabel, newName);
        }

        /// <summary>
        /// Save As of an item's document: the document opens (unless it is open), the user names the new file in the
        /// Save As dialog, and the project saves the item (IVsPersistHierarchyItem.SaveItem with VSSAVE_SaveAs).
        /// </summary>
        public int SaveAs(IVsHierarchy project, uint itemid, string newFile)
        {
            string document;
            ErrorHandler.ThrowOnFailure(project.GetCanonicalName(itemid, out document));
            Guid view = OpenDocument.LOGVIEWID_Primary;
            IVsWindowFrame frame;
            ErrorHandler.ThrowOnFailure(((IVsProject3)project).OpenItem(itemid, ref view, IntPtr.Zero, out frame));
            var docData = ((WindowFrame)frame).DocData;
            docData.SaveAsName = Path.GetFullPath(newFile);
            IntPtr unknown = Marshal.GetIUnknownForObject(docData);
            try
            {
                int canceled;
                return ((IVsPersistHierarchyItem)project).SaveItem(VSSAVEFLAGS.VSSAVE_SaveAs, document, itemid, unknown, out canceled);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        /// <summary>
        /// Runs a command of Solution Explorer's context menu on an item: the user selects the item, the IDE asks for
        /// the command's state along its routing and runs it on the first target that supports it, when it is enabled.
        /// True when the command ran.
        /// </summary>
        public bool RunCommand(IVsHierarchy project, uint itemid, string name)
        {
            CommandID command;
            if (!MenuCommands.TryGetValue(name, out command))
            {
                Print("no command {0} on the menu", name);
                return false;
            }
            ((MonitorSelection)GetService(typeof(IVsMonitorSelection))).Select(project, itemid);
            Guid group = command.Guid;
            var cmds = new[] { new OleInterop.OLECMD { cmdID = (uint)command.ID } };
            foreach (var target in CommandRoute(project, itemid))
            {
                cmds[0].cmdf = 0;
                int hr = target.QueryStatus(ref group, 1, cmds, IntPtr.Zero);
                if (hr == VSConstants.OLECMDERR_E_NOTSUPPORTED || hr == VSConstants.OLECMDERR_E_UNKNOWNGROUP ||
                    (ErrorHandler.Succeeded(hr) && (cmds[0].cmdf & (uint)OleInterop.OLECMDF.OLECMDF_SUPPORTED) == 0))
                    continue;
                ErrorHandler.ThrowOnFailure(hr);
                if ((cmds[0].cmdf & (uint)OleInterop.OLECMDF.OLECMDF_ENABLED) == 0)
                {
                    Print("{0} is disabled here", name);
                    return false;
                }
                ErrorHandler.ThrowOnFailure(target.Exec(ref group, (uint)command.ID, 0, IntPtr.Zero, IntPtr.Zero));
                return true;
            }
            Print("{0} is not supported here", name);
            return false;
        }

        IEnumerable<OleInterop.IOleCommandTarget> CommandRoute(IVsHierarchy project, uint itemid)
        {
            if (project is IVsUIHierarchy)
                yield return new HierarchyCommandTarget((IVsUIHierarchy)project, itemid);
            yield return Commands;
            foreach (var package in _packages.Values.OfType<OleInterop.IOleCommandTarget>())
                yield return package;
        }

        /// <summary>A hierarchy's commands for one of its items.</summary>
        class HierarchyCommandTarget : OleInterop.IOleCommandTarget
        {
            readonly IVsUIHierarchy _hierarchy;
            readonly uint _itemid;

            public HierarchyCommandTarget(IVsUIHierarchy hierarchy, uint itemid)
            {
                _hierarchy = hierarchy;
                _itemid = itemid;
            }

            public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OleInterop.OLECMD[] prgCmds, IntPtr pCmdText)
            {
                return _hierarchy.QueryStatusCommand(_itemid, ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
            }

            public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
            {
                return _hierarchy.ExecCommand(_itemid, ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
            }
        }

        /// <summary>
        /// The Add Item dialog on the selected node shows a template unless the project filters its folder
        /// (FilterTreeItemByTemplateDir) or the template file (FilterListItemByTemplateFile). True when shown.
        /// </summary>
        public bool ShowsTemplate(IVsHierarchy project, uint itemid, string templateFile)
        {
            ((MonitorSelection)GetService(typeof(IVsMonitorSelection))).Select(project, itemid);
            var filter = (IVsFilterAddProjectItemDlg)project;
            Guid templates;
            project.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID2.VSHPROPID_AddItemTemplatesGuid, out templates);
            int filtered;
            ErrorHandler.ThrowOnFailure(filter.FilterTreeItemByTemplateDir(ref templates, Path.GetDirectoryName(Path.GetFullPath(templateFile)), out filtered));
            if (filtered != 0)
            {
                Print("Add Item dialog: the folder of {0} is filtered", templateFile);
                return false;
            }
            ErrorHandler.ThrowOnFailure(filter.FilterListItemByTemplateFile(ref templates, templateFile, out filtered));
            Print(filtered != 0 ? "Add Item dialog: {0} is filtered" : "Add Item dialog: {0} is shown", templateFile);
            return filtered == 0;
        }
    }

    public partial class BaseProject : IVsPersistHierarchyItem, IVsHierarchyDropDataSource
    {
        const uint Supported = (uint)(OleInterop.OLECMDF.OLECMDF_SUPPORTED | OleInterop.OLECMDF.OLECMDF_ENABLED);

        /// <summary>
        /// The commands that the base project offers for an item (standard commands): Open on a file, View Code on a
        /// code file (a Compile item), Add New Item on any node; 0 for the others.
        /// </summary>
        uint CommandStatus(BaseProjectNode node, Guid group, uint id)
        {
            if (node == null || group != VSConstants.GUID_VSStandardCommandSet97)
                return 0;
            bool file = node != Root && !node.IsFolder;
            switch (id)
            {
                case (uint)VSConstants.VSStd97CmdID.Open: return file ? Supported : 0;
                case (uint)VSConstants.VSStd97CmdID.ViewCode: return file && node.ItemType == "Compile" ? Supported : 0;
                case (uint)VSConstants.VSStd97CmdID.AddNewItem: return Supported;
            }
            return 0;
        }

        int QueryCommands(BaseProjectNode node, Guid group, uint cCmds, OleInterop.OLECMD[] prgCmds)
        {
            int hr = VSConstants.OLECMDERR_E_NOTSUPPORTED;
            for (int i = 0; i < cCmds; i++)
            {
                prgCmds[i].cmdf = CommandStatus(node, group, prgCmds[i].cmdID);
                if (prgCmds[i].cmdf != 0)
                    hr = VSConstants.S_OK;
            }
            return hr;
        }

        /// <summary>
        /// Runs a standard command on an item: Open, View Code, View Designer and Toggle Designer open a file in the
        /// default, code or designer view and show it; Add New Item opens the IDE's Add Item dialog at the node.
        /// </summary>
        int RunCommand(BaseProjectNode node, Guid group, uint id)
        {
            if (node == null || group != VSConstants.GUID_VSStandardCommandSet97)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            Guid view;
            switch (id)
            {
                case (uint)VSConstants.VSStd97CmdID.Open: view = OpenDocument.LOGVIEWID_Primary; break;
                case (uint)VSConstants.VSStd97CmdID.ViewCode: view = OpenDocument.LOGVIEWID_Code; break;
                case (uint)VSConstants.VSStd97CmdID.ViewForm:
                case (uint)VSConstants.VSStd97CmdID.ToggleDesigner: view = VSConstants.LOGVIEWID_Designer; break;
                case (uint)VSConstants.VSStd97CmdID.AddNewItem:
                    string folder;
                    GetCanonicalName(node.ItemId, out folder);
                    Ide.Current.Print("Add Item dialog at {0}", node == Root ? ProjectDirectory : node.IsFolder ? folder : Path.GetDirectoryName(folder));
                    return VSConstants.S_OK;
                default:
                    return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            if (node == Root || node.IsFolder)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            IVsWindowFrame frame;
            int hr = OpenItem(node.ItemId, ref view, IntPtr.Zero, out frame);
            return ErrorHandler.Succeeded(hr) ? frame.Show() : hr;
        }

        /// <summary>The node selected in Solution Explorer when it belongs to this project (or its flavor).</summary>
        BaseProjectNode SelectedNode()
        {
            var selection = _site == null ? null : _site.GetService(typeof(IVsMonitorSelection)) as MonitorSelection;
            if (selection == null || !(ReferenceEquals(selection.SelectedHierarchy, this) || ReferenceEquals(selection.SelectedHierarchy, Outer)))
                return null;
            return Node(selection.SelectedItem);
        }

        #region IVsPersistHierarchyItem

        /// <summary>The stand-in's documents keep no unsaved changes.</summary>
        public int IsItemDirty(uint itemid, IntPtr docData, out int isDirty)
        {
            isDirty = 0;
            return Node(itemid) == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        /// <summary>
        /// Saves an item's document: its data writes the file. On Save As it writes the file that the user named,
        /// which becomes the document's file; the project then holds that file as a new item, beside the old one.
        /// </summary>
        public int SaveItem(VSSAVEFLAGS saveFlags, string document, uint itemid, IntPtr docData, out int isCanceled)
        {
            isCanceled = 0;
            var data = docData == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(docData) as DocData;
            if (Node(itemid) == null || data == null)
                return VSConstants.E_INVALIDARG;
            data.Save();
            if (saveFlags == VSSAVEFLAGS.VSSAVE_SaveAs)
                AddFile(data.FileName);
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsHierarchyDropDataSource

        /// <summary>Dragging the selected item: copy or move, with its full path as the drag data.</summary>
        public int GetDropInfo(out uint OKEffects, out OleInterop.IDataObject dataObject, out IDropSource dropSource)
        {
            dropSource = null;
            var node = SelectedNode();
            OKEffects = node == null || node == Root ? 0u : 3u;
            dataObject = node == null || node == Root ? null : new ItemsDataObject(node.FullPath);
            return node == null || node == Root ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int OnDropNotify(int dropped, uint effects)
        {
            return VSConstants.S_OK;
        }

        #endregion
    }

    /// <summary>The drag data of project items: their paths, one per line, in the format "IdeStandIn.ProjectItems" (UTF-16, in global memory).</summary>
    public class ItemsDataObject : OleInterop.IDataObject, OleInterop.IEnumFORMATETC
    {
        public static readonly ushort Format = (ushort)System.Windows.Forms.DataFormats.GetFormat("IdeStandIn.ProjectItems").Id;
        readonly string _paths;
        bool _enumerated;

        public ItemsDataObject(params string[] paths)
        {
            _paths = string.Join("\r\n", paths);
        }

        public int EnumFormatEtc(uint dwDirection, out OleInterop.IEnumFORMATETC ppenumFormatEtc)
        {
            _enumerated = false;
            ppenumFormatEtc = this;
            return VSConstants.S_OK;
        }

        public void GetData(OleInterop.FORMATETC[] pformatetcIn, OleInterop.STGMEDIUM[] pRemoteMedium)
        {
            if (QueryGetData(pformatetcIn) != VSConstants.S_OK)
                throw new COMException(null, unchecked((int)0x80040064)); // DV_E_FORMATETC
            pRemoteMedium[0].tymed = (uint)OleInterop.TYMED.TYMED_HGLOBAL;
            pRemoteMedium[0].unionmember = Marshal.StringToHGlobalUni(_paths + "\0");
        }

        public int QueryGetData(OleInterop.FORMATETC[] pFormatetc)
        {
            return pFormatetc[0].cfFormat == Format ? VSConstants.S_OK : unchecked((int)0x80040064);
        }

        public int Next(uint celt, OleInterop.FORMATETC[] rgelt, uint[] pceltFetched)
        {
            pceltFetched[0] = _enumerated ? 0u : 1u;
            if (!_enumerated)
                rgelt[0] = new OleInterop.FORMATETC { cfFormat = Format, dwAspect = (uint)OleInterop.DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = (uint)OleInterop.TYMED.TYMED_HGLOBAL };
            _enumerated = true;
            return pceltFetched[0] == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public int Reset()
        {
            _enumerated = false;
            return VSConstants.S_OK;
        }

        public int Skip(uint celt) { return VSConstants.E_NOTIMPL; }
        public void Clone(out OleInterop.IEnumFORMATETC ppenum) { throw new NotImplementedException(); }
        public int DAdvise(OleInterop.FORMATETC[] pFormatetc, uint ADVF, OleInterop.IAdviseSink pAdvSink, out uint pdwConnection) { pdwConnection = 0; return VSConstants.E_NOTIMPL; }
        public void DUnadvise(uint dwConnection) { throw new NotImplementedException(); }
        public int EnumDAdvise(out OleInterop.IEnumSTATDATA ppenumAdvise) { ppenumAdvise = null; return VSConstants.E_NOTIMPL; }
        public int GetCanonicalFormatEtc(OleInterop.FORMATETC[] pformatectIn, OleInterop.FORMATETC[] pformatetcOut) { return VSConstants.E_NOTIMPL; }
        public void GetDataHere(OleInterop.FORMATETC[] pFormatetc, OleInterop.STGMEDIUM[] pRemoteMedium) { throw new NotImplementedException(); }
        public void SetData(OleInterop.FORMATETC[] pFormatetc, OleInterop.STGMEDIUM[] pmedium, int fRelease) { throw new NotImplementedException(); }
    }
}
