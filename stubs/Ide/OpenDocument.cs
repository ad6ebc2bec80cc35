// The IDE stand-in's own part: opening documents and showing pages. The open-document service
// (IVsUIShellOpenDocument) opens a document through the project that holds it, in the editor and logical view
// asked for, registers it in the running document table and prints what it opened; its previewer and the
// web-browsing service (IWebBrowserService, a COM interface that only src/ declares) print the URL they were
// asked to show. The design tool is an outside program: BlendInstall registers a stand-in for it (a script that
// prints its arguments) under the registry value that the package reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace IdeStandIn
{
    public class OpenDocument : IVsUIShellOpenDocument
    {
        // The logical views of the IDE's editors besides the designer: the default one, and the code (text) view.
        public static readonly Guid LOGVIEWID_Primary = Guid.Empty;
        public static readonly Guid LOGVIEWID_Code = new Guid("5e0d8f41-2b7a-4c3e-8f16-0a9d2c4b7e11");

        readonly Ide _ide;
        readonly List<WindowFrame> _frames = new List<WindowFrame>();

        public OpenDocument(Ide ide)
        {
            _ide = ide;
        }

        /// <summary>The open document windows.</summary>
        public IEnumerable<WindowFrame> Frames { get { return _frames; } }

        public static string ViewName(Guid logicalView)
        {
            return logicalView == LOGVIEWID_Primary ? "default" : logicalView == LOGVIEWID_Code ? "code"
                : logicalView == VSConstants.LOGVIEWID_Designer ? "designer" : logicalView.ToString("B");
        }

        /// <summary>The stand-in has no browser of its own: pages go to the system's browser (Debian's x-www-browser).</summary>
        public int GetFirstDefaultPreviewer(out string pbstrDefBrowserPath, out int pfIsInternalBrowser, out int pfIsSystemBrowser)
        {
            pbstrDefBrowserPath = "/usr/bin/x-www-browser";
            pfIsInternalBrowser = 0;
            pfIsSystemBrowser = 1;
            return VSConstants.S_OK;
        }

        /// <summary>Shows a page in the browser; the flag 0x10000000 lets the user choose the browser first (Browse With).</summary>
        public int OpenStandardPreviewer(uint ospOpenDocPreviewer, string pszURL, uint reserved1, uint reserved2)
        {
            _ide.Print((ospOpenDocPreviewer & 0x10000000u) != 0 ? "previewer (browse with): {0}" : "previewer: {0}", pszURL);
            return VSConstants.S_OK;
        }

        public int IsDocumentOpen(IVsUIHierarchy pHierCaller, uint itemidCaller, string pszMkDocument, ref Guid rguidLogicalView, uint grfIDO,
            out IVsUIHierarchy ppHierOpen, uint[] pitemidOpen, out IVsWindowFrame ppWindowFrame, out int pfOpen)
        {
            var view = rguidLogicalView;
            var frame = _frames.FirstOrDefault(f => string.Equals(f.Document, pszMkDocument, StringComparison.OrdinalIgnoreCase) &&
                ((grfIDO & (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView) != 0 || f.LogicalView == view));
            ppHierOpen = frame?.Hierarchy;
            if (pitemidOpen != null && pitemidOpen.Length > 0)
                pitemidOpen[0] = frame == null ? VSConstants.VSITEMID_NIL : frame.ItemId;
            ppWindowFrame = frame;
            pfOpen = frame == null ? 0 : 1;
            return VSConstants.S_OK;
        }

        public int OpenDocumentViaProject(string pszMkDocument, ref Guid rguidLogicalView, out IOleServiceProvider ppSP,
            out IVsUIHierarchy ppHier, out uint pitemid, out IVsWindowFrame ppWindowFrame)
        {
            Guid editor = Guid.Empty;
            return OpenDocumentViaProjectWithSpecific(pszMkDocument, 0, ref editor, null, ref rguidLogicalView, out ppSP, out ppHier, out pitemid, out ppWindowFrame);
        }

        /// <summary>The project of the solution that holds the document opens it (IVsProject3.OpenItemWithSpecific).</summary>
        public int OpenDocumentViaProjectWithSpecific(string pszMkDocument, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView,
            ref Guid rguidLogicalView, out IOleServiceProvider ppSP, out IVsUIHierarchy ppHier, out uint pitemid, out IVsWindowFrame ppWindowFrame)
        {
            ppSP = _ide;
            ppHier = null;
            pitemid = VSConstants.VSITEMID_NIL;
            ppWindowFrame = null;
            foreach (var project in _ide.Solution.Projects.OfType<IVsProject3>())
            {
                int found;
                uint itemid;
                if (ErrorHandler.Failed(project.IsDocumentInProject(pszMkDocument, out found, new VSDOCUMENTPRIORITY[1], out itemid)) || found == 0)
                    continue;
                ppHier = project as IVsUIHierarchy;
                pitemid = itemid;
                return project.OpenItemWithSpecific(itemid, grfEditorFlags, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, IntPtr.Zero, out ppWindowFrame);
            }
            return VSConstants.E_FAIL;
        }

        /// <summary>
        /// Opens the document in a window of the view asked for (the window of that document and view when one is
        /// open already), registers the document in the running document table and prints what it opened.
        /// </summary>
        public int OpenSpecificEditor(uint grfOpenSpecific, string pszMkDocument, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
            string pszOwnerCaption, IVsUIHierarchy pHier, uint itemid, IntPtr punkDocDataExisting, IOleServiceProvider pSPHierContext,
            out IVsWindowFrame ppWindowFrame)
        {
            var view = rguidLogicalView;
            var frame = _frames.FirstOrDefault(f => string.Equals(f.Document, pszMkDocument, StringComparison.OrdinalIgnoreCase) && f.LogicalView == view);
            if (frame == null)
            {
                var rdt = (RunningDocumentTable)_ide.GetService(typeof(IVsRunningDocumentTable));
                frame = new WindowFrame(pszMkDocument, view, pHier, itemid);
                frame.Cookie = rdt.Register(pszMkDocument, pHier as IVsHierarchy, itemid);
                _frames.Add(frame);
                _ide.Print("open {0} in the {1} view", pszMkDocument, ViewName(view));
            }
            ppWindowFrame = frame;
            return VSConstants.S_OK;
        }
    }

    /// <summary>A document window: the document, its logical view, the project item it belongs to, and its document data.</summary>
    public class WindowFrame : IVsWindowFrame
    {
        public WindowFrame(string document, Guid logicalView, IVsUIHierarchy hierarchy, uint itemid)
        {
            Document = document;
            LogicalView = logicalView;
            Hierarchy = hierarchy;
            ItemId = itemid;
            DocData = new DocData(document);
        }

        public string Document { get; private set; }
        public Guid LogicalView { get; private set; }
        public IVsUIHierarchy Hierarchy { get; private set; }
        public uint ItemId { get; private set; }
        public uint Cookie { get; set; }
        public DocData DocData { get; private set; }

        public int Show()
        {
            return VSConstants.S_OK;
        }

        public int GetProperty(int propid, out object pvar)
        {
            pvar = null;
            return VSConstants.E_NOTIMPL;
        }
    }

    /// <summary>The data of an open document: the file it was read from and is saved to (Save As changes it).</summary>
    public class DocData : IPersistFileFormat
    {
        public DocData(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        /// <summary>The name that the user gives in the Save As dialog, for the next save.</summary>
        public string SaveAsName { get; set; }

        /// <summary>Writes the document to a file (the Save As name when one is given), which becomes its file.</summary>
        public void Save()
        {
            string target = SaveAsName ?? FileName;
            if (!string.Equals(target, FileName, StringComparison.OrdinalIgnoreCase))
                File.Copy(FileName, target, true);
            FileName = target;
            SaveAsName = null;
        }

        public int GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            ppszFilename = FileName;
            pnFormatIndex = 0;
            return VSConstants.S_OK;
        }
    }

    /// <summary>The IDE's web-browsing service (src/IWebBrowserService.cs): it prints the page it was asked to show.</summary>
    public class WebBrowserService
    {
        readonly Ide _ide;

        public WebBrowserService(Ide ide)
        {
            _ide = ide;
        }

        public static readonly Guid IID = new Guid("49747E0D-9122-41F6-8572-70511C7E8A84");

        public int Launch(string pszUrl)
        {
            _ide.Print("browser: {0}", pszUrl);
            return VSConstants.S_OK;
        }

        public int IsRunning(out bool pbIsRunning)
        {
            pbIsRunning = false;
            return VSConstants.S_OK;
        }

        public int GetProcessID(out uint pPid)
        {
            pPid = 0;
            return VSConstants.E_FAIL;
        }

        /// <summary>The default browser here is not that browser (see GetFirstDefaultPreviewer), so nothing is launched.</summary>
        public int LaunchIEBrowserIfDefault(string pszUrl, out bool pbIELaunched)
        {
            pbIELaunched = false;
            return VSConstants.S_OK;
        }

        public int LaunchIEBrowserForPreview(string pszUrl, out bool pbIELaunched)
        {
            pbIELaunched = true;
            return Launch(pszUrl);
        }
    }

    /// <summary>
    /// Stand-in for the design tool, installed outside this project: a script that prints the arguments it is
    /// started with (and appends them to blend.log beside it), registered as the tool's launch path.
    /// </summary>
    public static class BlendInstall
    {
        const string Key = @"Software\Microsoft\Expression\Blend\VS";

        public static string Register(string folder)
        {
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "blend");
            string log = Path.Combine(folder, "blend.log");
            File.WriteAllText(script, "#!/bin/sh\necho \"design tool: $*\"\necho \"$*\" >> '" + log + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
                key.SetValue("BlendLaunchPath", script);
            return log;
        }
    }
}
