// The IDE stand-in's own part: the services that src/ asks the IDE for, small and working. Each records or
// performs what it is asked (the solution keeps the open projects, the selection keeps what the user selected,
// the running document table keeps the open documents) and answers from that.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace IdeStandIn
{
    public static class Services
    {
        public static void AddAll(Ide ide)
        {
            ide.AddService(new Shell(ide), typeof(IVsShell));
            ide.AddService(new UIShell(), typeof(IVsUIShell), typeof(SVsUIShell), typeof(IVsUIShell2));
            var selection = new MonitorSelection();
            ide.AddService(selection, typeof(IVsMonitorSelection));
            ide.AddService(new RunningDocumentTable(), typeof(IVsRunningDocumentTable));
            ide.AddService(new SolutionBuildManager(ide), typeof(IVsSolutionBuildManager));
            ide.AddService(new Extensibility(), typeof(EnvDTE.IVsExtensibility));
            ide.AddService(new TrackProjectDocuments(), typeof(SVsTrackProjectDocuments), typeof(IVsTrackProjectDocuments3));
            ide.AddService(new QueryEditQuerySave(), typeof(SVsQueryEditQuerySave), typeof(IVsQueryEditQuerySave2));
            ide.AddService(new UIHostLocale(), typeof(IUIHostLocale), typeof(IUIHostLocale2));
            ide.AddService(new LocalRegistry(), typeof(ILocalRegistry), typeof(ILocalRegistry2));
            ide.AddService(new StrongNameKeys(), typeof(SVsStrongNameKeys), typeof(IVsStrongNameKeys));
            ide.AddService(new ResourceManager(), typeof(SVsResourceManager), typeof(IVsResourceManager));
            ide.AddService(new Debugger(ide), typeof(IVsDebugger), typeof(IVsDebugger2));
            ide.AddService(new OpenDocument(ide), typeof(IVsUIShellOpenDocument));
            ide.AddComService(WebBrowserService.IID, new WebBrowserService(ide));
        }
    }

    public class Shell : IVsShell
    {
        readonly Ide _ide;

        public Shell(Ide ide)
        {
            _ide = ide;
        }

        /// <summary>Command-line mode is on when the IDESTANDIN_CMDLINE setting says so.</summary>
        public int GetProperty(int propid, out object pvar)
        {
            pvar = null;
            switch (propid)
            {
                case (int)__VSSPROPID.VSSPROPID_InstallDirectory:
                    pvar = AppDomain.CurrentDomain.BaseDirectory;
                    return VSConstants.S_OK;
                case (int)__VSSPROPID.VSSPROPID_IsInCommandLineMode:
                    pvar = Environment.GetEnvironmentVariable("IDESTANDIN_CMDLINE") == "1";
                    return VSConstants.S_OK;
                case -9008:
                    // The option "before building": 0 saves all changes without asking (2 would not save).
                    pvar = 0;
                    return VSConstants.S_OK;
            }
            return VSConstants.E_INVALIDARG;
        }

        public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            ppPackage = _ide.FindPackage(guidPackage) as IVsPackage;
            return _ide.FindPackage(guidPackage) == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr IdeStandInLoadUILibrary(string folder);

        /// <summary>
        /// A loaded package's UI library (its native resources): the folder of its assembly, where its bitmaps lie
        /// (the user32 stand-in loads them from there); a package without bitmaps there has none.
        /// </summary>
        public int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut)
        {
            var package = _ide.FindPackage(guidPackage);
            string folder = package == null ? null : Path.GetDirectoryName(package.GetType().Assembly.Location);
            phinstOut = folder != null && Directory.EnumerateFiles(folder, "*.bmp").Any() ? IdeStandInLoadUILibrary(folder) : IntPtr.Zero;
            return phinstOut == IntPtr.Zero ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }

    public class UIShell : IVsUIShell, IVsUIShell2
    {
        /// <summary>
        /// Nothing is enabled or disabled here. The call always succeeds, whereas the IDE really
        /// turns its modeless windows on and off.
        /// </summary>
        public int EnableModeless(int fEnable)
        {
            return VSConstants.S_OK;
        }

        public int GetAppName(out string pbstrAppName)
        {
            pbstrAppName = "IDE stand-in";
            return VSConstants.S_OK;
        }

        System.Windows.Forms.Form _mainWindow;

        /// <summary>The IDE's main window, which owns its dialogs; the stand-in keeps it hidden.</summary>
        public int GetDialogOwnerHwnd(out IntPtr phwnd)
        {
            if (_mainWindow == null)
                _mainWindow = new System.Windows.Forms.Form { Text = "IDE stand-in", ShowInTaskbar = false };
            phwnd = _mainWindow.Handle;
            return VSConstants.S_OK;
        }

        public int GetErrorInfo(out string pbstrErrText)
        {
            // Always gives no text, unlike the IDE, which returns the text of the last error that
            // was set.
            pbstrErrText = null;
            return VSConstants.S_OK;
        }

        public int GetVSSysColorEx(int dwSysColIndex, out uint pdwRGBval)
        {
            // The index is ignored, so every color asked for is the system Window color, packed
            // with red in the low byte. The IDE answers with a distinct color for each index.
            var color = System.Drawing.SystemColors.Window;
            pdwRGBval = (uint)(color.R | color.G << 8 | color.B << 16);
            return VSConstants.S_OK;
        }
    }

    public class MonitorSelection : IVsMonitorSelection
    {
        readonly Sinks<IVsSelectionEvents> _sinks = new Sinks<IVsSelectionEvents>();
        readonly List<Guid> _contexts = new List<Guid>();

        public IVsHierarchy SelectedHierarchy { get; private set; }
        public uint SelectedItem { get; private set; }
        public object DocumentFrame { get; set; }

        /// <summary>The user selects one item of a project in Solution Explorer.</summary>
        public void Select(IVsHierarchy hierarchy, uint itemid)
        {
            var oldHierarchy = SelectedHierarchy;
            uint oldItem = SelectedItem;
            SelectedHierarchy = hierarchy;
            SelectedItem = itemid;
            foreach (var sink in _sinks.Listeners)
                sink.OnSelectionChanged(oldHierarchy, oldItem, null, null, hierarchy, itemid, null, null);
        }

        public int AdviseSelectionEvents(IVsSelectionEvents pSink, out uint pdwCookie)
        {
            return _sinks.Advise(pSink, out pdwCookie);
        }

        public int UnadviseSelectionEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }

        public int GetCmdUIContextCookie(ref Guid rguidCmdUI, out uint pdwCmdUICookie)
        {
            if (!_contexts.Contains(rguidCmdUI))
                _contexts.Add(rguidCmdUI);
            pdwCmdUICookie = (uint)_contexts.IndexOf(rguidCmdUI) + 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The context is never activated or deactivated. The IDE uses this call to switch UI
        /// contexts, which can make their commands and auto-loading packages appear.
        /// </summary>
        public int SetCmdUIContext(uint dwCmdUICookie, int fActive)
        {
            return VSConstants.S_OK;
        }

        /// <summary>The selected hierarchy comes as an IUnknown pointer, which the caller releases.</summary>
        public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
        {
            ppHier = SelectedHierarchy == null ? IntPtr.Zero : System.Runtime.InteropServices.Marshal.GetIUnknownForObject(SelectedHierarchy);
            pitemid = SelectedHierarchy == null ? VSConstants.VSITEMID_NIL : SelectedItem;
            // Multiple selection and selection containers are not supported. Only the single item
            // passed to Select is reported.
            ppMIS = null;
            ppSC = IntPtr.Zero;
            return VSConstants.S_OK;
        }

        public int GetCurrentElementValue(uint elementid, out object pvarValue)
        {
            // Only the document frame element is answered, and every other element ID fails,
            // whereas the IDE also reports elements such as the window frame or startup project.
            pvarValue = elementid == (uint)VSConstants.VSSELELEMID.SEID_DocumentFrame ? DocumentFrame : null;
            return pvarValue == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }

    /// <summary>The open documents: each has a cookie, its moniker (full path) and the hierarchy item it belongs to.</summary>
    public class RunningDocumentTable : IVsRunningDocumentTable
    {
        public class Document
        {
            public uint Cookie;
            public string Moniker;
            public IVsHierarchy Hierarchy;
            public uint ItemId;
        }

        readonly Sinks<IVsRunningDocTableEvents> _sinks = new Sinks<IVsRunningDocTableEvents>();
        readonly List<Document> _documents = new List<Document>();
        uint _nextCookie = 1;

        /// <summary>Registers an opened document (once) and returns its cookie.</summary>
        public uint Register(string moniker, IVsHierarchy hierarchy, uint itemid)
        {
            var document = _documents.FirstOrDefault(d => string.Equals(d.Moniker, moniker, StringComparison.OrdinalIgnoreCase));
            if (document == null)
            {
                document = new Document { Cookie = _nextCookie++, Moniker = moniker, Hierarchy = hierarchy, ItemId = itemid };
                _documents.Add(document);
                foreach (var sink in _sinks.Listeners)
                    sink.OnAfterFirstDocumentLock(document.Cookie, 0, 1, 0);
            }
            return document.Cookie;
        }

        public int AdviseRunningDocTableEvents(IVsRunningDocTableEvents pSink, out uint pdwCookie)
        {
            return _sinks.Advise(pSink, out pdwCookie);
        }

        public int UnadviseRunningDocTableEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }

        public int GetRunningDocumentsEnum(out IEnumRunningDocuments ppenum)
        {
            ppenum = new CookieEnum(_documents.Select(d => d.Cookie).ToList());
            return VSConstants.S_OK;
        }

        public int GetDocumentInfo(uint docCookie, out uint pgrfRDTFlags, out uint pdwReadLocks, out uint pdwEditLocks, out string pbstrMkDocument,
            out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData)
        {
            var document = _documents.FirstOrDefault(d => d.Cookie == docCookie);
            // These are fixed values rather than the document's real flags and lock counts, and no
            // document data is returned.
            pgrfRDTFlags = 0;
            pdwReadLocks = 1;
            pdwEditLocks = 0;
            pbstrMkDocument = document?.Moniker;
            ppHier = document?.Hierarchy;
            pitemid = document == null ? VSConstants.VSITEMID_NIL : document.ItemId;
            ppunkDocData = IntPtr.Zero;
            return document == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int FindAndLockDocument(uint dwRDTLockType, string pszMkDocument, out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData,
            out uint pdwCookie)
        {
            // The lock type is ignored and no lock is taken, unlike the IDE, where a found
            // document's lock count rises until it is unlocked.
            var document = _documents.FirstOrDefault(d => string.Equals(d.Moniker, pszMkDocument, StringComparison.OrdinalIgnoreCase));
            ppHier = document?.Hierarchy;
            pitemid = document == null ? VSConstants.VSITEMID_NIL : document.ItemId;
            ppunkDocData = IntPtr.Zero;
            pdwCookie = document == null ? 0 : document.Cookie;
            return document == null ? VSConstants.S_FALSE : VSConstants.S_OK;
        }

        class CookieEnum : ListEnum<uint>, IEnumRunningDocuments
        {
            public CookieEnum(List<uint> cookies) : base(cookies) { }
        }
    }

    /// <summary>The solution build manager: the projects that listen to solution builds, and the active configuration.</summary>
    public partial class SolutionBuildManager : IVsSolutionBuildManager
    {
        readonly Ide _ide;
        readonly Sinks<IVsUpdateSolutionEvents> _sinks = new Sinks<IVsUpdateSolutionEvents>();

        public SolutionBuildManager(Ide ide)
        {
            _ide = ide;
        }

        public IEnumerable<IVsUpdateSolutionEvents> Listeners { get { return _sinks.Listeners; } }

        public int AdviseUpdateSolutionEvents(IVsUpdateSolutionEvents pIVsUpdateSolutionEvents, out uint pdwCookie)
        {
            return _sinks.Advise(pIVsUpdateSolutionEvents, out pdwCookie);
        }

        public int UnadviseUpdateSolutionEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }

        /// <summary>The project's active configuration.</summary>
        public int FindActiveProjectCfg(IntPtr pvReserved1, IntPtr pvReserved2, IVsHierarchy pIVsHierarchy_RequestedProject, IVsProjectCfg[] ppIVsProjectCfg_Active)
        {
            var project = _ide.Solution.BaseOf(pIVsHierarchy_RequestedProject);
            if (project == null)
                return VSConstants.E_INVALIDARG;
            ppIVsProjectCfg_Active[0] = project.CfgProvider.ActiveCfg;
            return VSConstants.S_OK;
        }
    }

    public class Extensibility : EnvDTE.IVsExtensibility
    {
        public int IsInAutomationFunction()
        {
            // Always reports that no automation function is running.
            return 0;
        }
    }

    /// <summary>The project documents tracker: projects tell it what they add, and it tells the listeners.</summary>
    public class TrackProjectDocuments : IVsTrackProjectDocuments2, IVsTrackProjectDocuments3
    {
        readonly Sinks<IVsTrackProjectDocumentsEvents2> _sinks = new Sinks<IVsTrackProjectDocumentsEvents2>();

        public int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 pEventSink, out uint pdwCookie)
        {
            return _sinks.Advise(pEventSink, out pdwCookie);
        }

        public int UnadviseTrackProjectDocumentsEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }

        public int OnAfterAddFilesEx(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSADDFILEFLAGS[] rgFlags)
        {
            foreach (var sink in _sinks.Listeners)
                sink.OnAfterAddFilesEx(1, cFiles, new[] { pProject }, new[] { 0 }, rgpszMkDocuments, rgFlags);
            return VSConstants.S_OK;
        }

        /// <summary>The stand-in holds no file handles.</summary>
        public int HandsOffFiles(uint grfRequiredAccess, int cFiles, string[] rgpszMkDocuments)
        {
            // Nothing is released here, and the listeners are not told that the files are being
            // given up.
            return VSConstants.S_OK;
        }
    }

    /// <summary>No source control here: a file may be edited when it is not read-only.</summary>
    public class QueryEditQuerySave : IVsQueryEditQuerySave2
    {
        public int QueryEditFiles(uint rgfQueryEdit, int cFiles, string[] rgpszMkDocuments, uint[] rgrgf, object[] rgFileInfo, out uint pfEditVerdict, out uint prgfMoreInfo)
        {
            // The query flags and file info are ignored and no dialog is shown. The verdict
            // depends only on whether any of the first cFiles paths is read-only on disk.
            bool readOnly = rgpszMkDocuments.Take(cFiles).Any(f => File.Exists(f) && new FileInfo(f).IsReadOnly);
            pfEditVerdict = readOnly ? 1u : 0u;
            prgfMoreInfo = 0;
            return VSConstants.S_OK;
        }
    }

    public class UIHostLocale : IUIHostLocale, IUIHostLocale2
    {
        public int GetUILocale(out uint plcid)
        {
            // Uses the process's current UI culture, not a language setting of the IDE.
            plcid = (uint)CultureInfo.CurrentUICulture.LCID;
            return VSConstants.S_OK;
        }

        /// <summary>The system's dialog font.</summary>
        public int GetDialogFont(UIDLGLOGFONT[] pLOGFONT)
        {
            var font = System.Drawing.SystemFonts.MessageBoxFont;
            // The point size is converted at a fixed 96 DPI. The negative value asks for that
            // character height rather than cell height, as LOGFONT does.
            pLOGFONT[0].lfHeight = -(int)Math.Round(font.SizeInPoints * 96 / 72);
            pLOGFONT[0].lfWeight = font.Bold ? 700 : 400;
            pLOGFONT[0].lfItalic = (byte)(font.Italic ? 1 : 0);
            pLOGFONT[0].lfFaceName = font.Name.Select(c => (ushort)c).Concat(new ushort[] { 0 }).ToArray();
            return VSConstants.S_OK;
        }
    }

    public class LocalRegistry : ILocalRegistry, ILocalRegistry2
    {
        public int CreateInstance(Guid clsid, object punkOuter, ref Guid riid, uint dwFlags, out IntPtr ppvObj)
        {
            ppvObj = IntPtr.Zero;
            // The IDE's classes that src/ creates by class ID: the item picker.
            if (clsid == typeof(ProjectItemSelector_Class).GUID)
            {
                ppvObj = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(new ProjectItemSelector_Class());
                return VSConstants.S_OK;
            }
            // Any other class ID fails with E_NOTIMPL, whereas the IDE's local registry creates
            // any registered class.
            return VSConstants.E_NOTIMPL;
        }

        public int GetLocalRegistryRoot(out string pbstrRoot)
        {
            pbstrRoot = Ide.RegistryRoot;
            return VSConstants.S_OK;
        }
    }

    /// <summary>
    /// The resources of the language packages (C#, VB): a project type registered under Projects\{...} names its
    /// package (Package) and the resource of its root icon (RootIcon, among its SilverlightProperties). The IDE's art
    /// is not here, so the icon is a blank placeholder of the size asked; any other package or resource is not found.
    /// </summary>
    public class ResourceManager : IVsResourceManager
    {
        public int LoadResourceIcon(ref Guid guidPackage, uint culture, string pszResourceName, int cx, int cy, out IntPtr hicon)
        {
            hicon = IntPtr.Zero;
            using (var projects = Registry.LocalMachine.OpenSubKey(Ide.RegistryRoot + @"\Projects"))
            {
                foreach (string type in projects == null ? new string[0] : projects.GetSubKeyNames())
                {
                    using (var key = projects.OpenSubKey(type))
                    using (var properties = key.OpenSubKey("SilverlightProperties"))
                    {
                        Guid package;
                        if (properties != null && Guid.TryParse(key.GetValue("Package") as string, out package) && package == guidPackage &&
                            pszResourceName == properties.GetValue("RootIcon") as string)
                        {
                            using (var blank = new System.Drawing.Bitmap(cx, cy))
                                hicon = blank.GetHicon();
                            return VSConstants.S_OK;
                        }
                    }
                }
            }
            return VSConstants.E_FAIL;
        }
    }
}
