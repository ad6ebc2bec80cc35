// Stand-in for the IDE's SDK: the project flavor base classes that src/ uses. FlavoredProjectBase and
// FlavoredProjectFactoryBase are in Microsoft.VisualStudio.Shell (src/ names them where it imports only
// that namespace); the event data of FlavoredProjectBase.FileAdded is in Microsoft.VisualStudio.Shell.Flavor.
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IOleCommandTarget = Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget;
using OLECMD = Microsoft.VisualStudio.OLE.Interop.OLECMD;

namespace Microsoft.VisualStudio.Shell.Flavor
{
    public class ProjectDocumentsChangeEventArgs : EventArgs
    {
        public ProjectDocumentsChangeEventArgs(string mkDocument)
        {
            MkDocument = mkDocument;
        }

        public string MkDocument { get; }
    }

}

namespace Microsoft.VisualStudio.Shell
{
    using Microsoft.VisualStudio.Shell.Flavor;

    /// <summary>
    /// A project flavor: it stands in front of an inner (base) project and forwards the hierarchy,
    /// command and aggregation calls to it through virtuals that a flavor overrides.
    /// The IDE joins it to its inner project through IVsAggregatableProject: SetInnerProject with the
    /// inner project's IUnknown, InitializeForOuter (the inner project opens its file), and
    /// OnAggregationComplete. Files added to the project raise FileAdded; that and the OnQuery*Files
    /// virtuals come from the IDE's project documents tracker, which the flavor advises.
    /// </summary>
    public abstract class FlavoredProjectBase :
        IVsHierarchy,
        IVsUIHierarchy,
        IOleCommandTarget,
        IVsAggregatableProject,
        IVsTrackProjectDocumentsEvents2,
        IOleServiceProvider,
        System.IServiceProvider
    {
        protected IVsHierarchy _innerVsHierarchy;
        protected IVsUIHierarchy _innerVsUIHierarchy;
        protected IOleCommandTarget _innerOleCommandTarget;
        protected IVsAggregatableProject _innerVsAggregatableProject;
        /// <summary>The IDE's services, as the flavor was sited.</summary>
        protected ServiceProvider serviceProvider;

        private object _inner;
        private uint _trackDocumentsCookie;
        private string _aggregateProjectTypeGuids;

        public event EventHandler<ProjectDocumentsChangeEventArgs> FileAdded;

        #region Aggregation

        /// <summary>Caches the inner project's interfaces, takes the IDE's services and advises the documents tracker.</summary>
        protected virtual void SetInnerProject(IntPtr innerIUnknown)
        {
            _inner = Marshal.GetObjectForIUnknown(innerIUnknown);
            _innerVsHierarchy = _inner as IVsHierarchy;
            _innerVsUIHierarchy = _inner as IVsUIHierarchy;
            _innerOleCommandTarget = _inner as IOleCommandTarget;
            _innerVsAggregatableProject = _inner as IVsAggregatableProject;

            if (serviceProvider == null)
                serviceProvider = ServiceProvider.GlobalProvider;

            var tracker = GetService(typeof(SVsTrackProjectDocuments)) as IVsTrackProjectDocuments2;
            if (tracker != null && _trackDocumentsCookie == 0)
                ErrorHandler.ThrowOnFailure(tracker.AdviseTrackProjectDocumentsEvents(this, out _trackDocumentsCookie));
        }

        /// <summary>The inner project opens its file.</summary>
        protected virtual void InitializeForOuter(string fileName, string location, string name, uint flags, ref Guid guidProject, out bool cancel)
        {
            cancel = false;
            if (_innerVsAggregatableProject == null)
                return;
            IntPtr project;
            int canceled;
            ErrorHandler.ThrowOnFailure(_innerVsAggregatableProject.InitializeForOuter(fileName, location, name, flags, ref guidProject, out project, out canceled));
            if (project != IntPtr.Zero)
                Marshal.Release(project);
            cancel = canceled != 0;
        }

        protected virtual void OnAggregationComplete()
        {
            if (_innerVsAggregatableProject != null)
                ErrorHandler.ThrowOnFailure(_innerVsAggregatableProject.OnAggregationComplete());
        }

        int IVsAggregatableProject.SetInnerProject(IntPtr punkInnerIUnknown)
        {
            return Call(() => SetInnerProject(punkInnerIUnknown));
        }

        int IVsAggregatableProject.InitializeForOuter(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags,
            ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled)
        {
            ppvProject = IntPtr.Zero;
            pfCanceled = 0;
            try
            {
                bool cancel;
                InitializeForOuter(pszFilename, pszLocation, pszName, grfCreateFlags, ref iidProject, out cancel);
                pfCanceled = cancel ? 1 : 0;
                // Gives back this object's IUnknown whatever interface iidProject names, while the
                // COM contract of IVsAggregatableProject.InitializeForOuter makes ppvProject the
                // interface that iidProject asks for.
                if (!cancel)
                    ppvProject = Marshal.GetIUnknownForObject(this);
                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                return HResultOf(e);
            }
        }

        int IVsAggregatableProject.OnAggregationComplete()
        {
            return Call(OnAggregationComplete);
        }

        /// <summary>The project type GUIDs of the whole aggregate, as the inner project knows them.</summary>
        int IVsAggregatableProject.GetAggregateProjectTypeGuids(out string pbstrProjTypeGuids)
        {
            if (_innerVsAggregatableProject != null)
                return _innerVsAggregatableProject.GetAggregateProjectTypeGuids(out pbstrProjTypeGuids);
            pbstrProjTypeGuids = _aggregateProjectTypeGuids;
            return VSConstants.S_OK;
        }

        int IVsAggregatableProject.SetAggregateProjectTypeGuids(string lpstrProjTypeGuids)
        {
            _aggregateProjectTypeGuids = lpstrProjTypeGuids;
            if (_innerVsAggregatableProject != null)
                return _innerVsAggregatableProject.SetAggregateProjectTypeGuids(lpstrProjTypeGuids);
            return VSConstants.S_OK;
        }

        #endregion

        #region Lifetime

        /// <summary>Unadvises the documents tracker, closes the inner project and lets go of it.</summary>
        protected virtual void Close()
        {
            if (_trackDocumentsCookie != 0)
            {
                var tracker = GetService(typeof(SVsTrackProjectDocuments)) as IVsTrackProjectDocuments2;
                tracker?.UnadviseTrackProjectDocumentsEvents(_trackDocumentsCookie);
                _trackDocumentsCookie = 0;
            }
            if (_innerVsHierarchy != null)
                ErrorHandler.ThrowOnFailure(_innerVsHierarchy.Close());
            FreeInterfaces();
        }

        public virtual void FreeInterfaces()
        {
            _inner = null;
            _innerVsHierarchy = null;
            _innerVsUIHierarchy = null;
            _innerOleCommandTarget = null;
            _innerVsAggregatableProject = null;
        }

        int IVsHierarchy.Close()
        {
            return Call(Close);
        }

        #endregion

        #region Hierarchy

        protected virtual int GetProperty(uint itemId, int propId, out object property)
        {
            return _innerVsHierarchy.GetProperty(itemId, propId, out property);
        }

        protected virtual int SetProperty(uint itemId, int propId, object property)
        {
            return _innerVsHierarchy.SetProperty(itemId, propId, property);
        }

        protected virtual Guid GetGuidProperty(uint itemId, int propId)
        {
            Guid guid;
            ErrorHandler.ThrowOnFailure(_innerVsHierarchy.GetGuidProperty(itemId, propId, out guid));
            return guid;
        }

        /// <summary>The site that the hierarchy hands out: the IDE's service provider.</summary>
        protected virtual IOleServiceProvider GetSite()
        {
            return serviceProvider?.OleServiceProvider;
        }

        int IVsHierarchy.GetProperty(uint itemid, int propid, out object pvar)
        {
            return GetProperty(itemid, propid, out pvar);
        }

        int IVsHierarchy.SetProperty(uint itemid, int propid, object var)
        {
            return SetProperty(itemid, propid, var);
        }

        int IVsHierarchy.GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            try
            {
                pguid = GetGuidProperty(itemid, propid);
                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                pguid = Guid.Empty;
                return HResultOf(e);
            }
        }

        int IVsHierarchy.GetCanonicalName(uint itemid, out string pbstrName)
        {
            return _innerVsHierarchy.GetCanonicalName(itemid, out pbstrName);
        }

        int IVsHierarchy.ParseCanonicalName(string pszName, out uint pitemid)
        {
            return _innerVsHierarchy.ParseCanonicalName(pszName, out pitemid);
        }

        int IVsHierarchy.GetSite(out IOleServiceProvider ppSP)
        {
            ppSP = GetSite();
            return VSConstants.S_OK;
        }

        #endregion

        #region Commands

        protected virtual int QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (_innerVsUIHierarchy == null)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            return _innerVsUIHierarchy.QueryStatusCommand(itemid, ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        protected virtual int ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (_innerVsUIHierarchy == null)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            return _innerVsUIHierarchy.ExecCommand(itemid, ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        int IVsUIHierarchy.QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return QueryStatusCommand(itemid, ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        int IVsUIHierarchy.ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return ExecCommand(itemid, ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>Project-wide commands go to the inner project's command target.</summary>
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (_innerOleCommandTarget == null)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            return _innerOleCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (_innerOleCommandTarget == null)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            return _innerOleCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        #endregion

        #region Project documents

        protected virtual int OnQueryAddFiles(int cFiles, string[] rgpszMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags,
            VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults)
        {
            return VSConstants.S_OK;
        }

        protected virtual int OnQueryRemoveFiles(int cFiles, string[] rgpszMkDocuments, VSQUERYREMOVEFILEFLAGS[] rgFlags,
            VSQUERYREMOVEFILERESULTS[] pSummaryResult, VSQUERYREMOVEFILERESULTS[] rgResults)
        {
            return VSConstants.S_OK;
        }

        protected virtual int OnQueryRenameFiles(int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEFILEFLAGS[] rgFlags,
            VSQUERYRENAMEFILERESULTS[] pSummaryResult, VSQUERYRENAMEFILERESULTS[] rgResults)
        {
            return VSConstants.S_OK;
        }

        /// <summary>True when the tracker names this project (the flavor or its inner project).</summary>
        private bool IsThisProject(object project)
        {
            return project != null && (ReferenceEquals(project, this) || ReferenceEquals(project, _inner));
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryAddFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags,
            VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults)
        {
            if (!IsThisProject(pProject))
                return VSConstants.S_OK;
            return OnQueryAddFiles(cFiles, rgpszMkDocuments, rgFlags, pSummaryResult, rgResults);
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryRemoveFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYREMOVEFILEFLAGS[] rgFlags,
            VSQUERYREMOVEFILERESULTS[] pSummaryResult, VSQUERYREMOVEFILERESULTS[] rgResults)
        {
            if (!IsThisProject(pProject))
                return VSConstants.S_OK;
            return OnQueryRemoveFiles(cFiles, rgpszMkDocuments, rgFlags, pSummaryResult, rgResults);
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryRenameFiles(IVsProject pProject, int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames,
            VSQUERYRENAMEFILEFLAGS[] rgFlags, VSQUERYRENAMEFILERESULTS[] pSummaryResult, VSQUERYRENAMEFILERESULTS[] rgResults)
        {
            if (!IsThisProject(pProject))
                return VSConstants.S_OK;
            return OnQueryRenameFiles(cFiles, rgszMkOldNames, rgszMkNewNames, rgFlags, pSummaryResult, rgResults);
        }

        /// <summary>
        /// Raises FileAdded for each document added to this project. rgFirstIndices[i] is the index in
        /// rgpszMkDocuments of the first document of rgpProjects[i]; its documents run to the next
        /// project's first index.
        /// </summary>
        int IVsTrackProjectDocumentsEvents2.OnAfterAddFilesEx(int cProjects, int cFiles, IVsProject[] rgpProjects, int[] rgFirstIndices,
            string[] rgpszMkDocuments, VSADDFILEFLAGS[] rgFlags)
        {
            for (int p = 0; p < cProjects; p++)
            {
                if (!IsThisProject(rgpProjects[p]))
                    continue;
                int end = p + 1 < cProjects ? rgFirstIndices[p + 1] : cFiles;
                for (int i = rgFirstIndices[p]; i < end; i++)
                    FileAdded?.Invoke(this, new ProjectDocumentsChangeEventArgs(rgpszMkDocuments[i]));
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region Services

        /// <summary>A service of the IDE, through the flavor's service provider.</summary>
        protected virtual object GetService(Type serviceType)
        {
            return serviceProvider?.GetService(serviceType);
        }

        object System.IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        int IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            IOleServiceProvider site = serviceProvider?.OleServiceProvider;
            if (site == null)
            {
                ppvObject = IntPtr.Zero;
                return VSConstants.E_NOINTERFACE;
            }
            return site.QueryService(ref guidService, ref riid, out ppvObject);
        }

        #endregion

        private static int Call(Action action)
        {
            try
            {
                action();
                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                return HResultOf(e);
            }
        }

        private static int HResultOf(Exception e)
        {
            return (e as COMException)?.ErrorCode ?? VSConstants.E_FAIL;
        }
    }

    /// <summary>
    /// The factory of a project flavor. The IDE asks it (IVsAggregatableProjectFactory.PreCreateForOuter)
    /// for the flavor object, which it then joins to the inner project through IVsAggregatableProject.
    /// </summary>
    public abstract class FlavoredProjectFactoryBase : IVsProjectFactory, IVsAggregatableProjectFactory
    {
        /// <summary>Creates the flavor object, before the inner project exists.</summary>
        protected abstract object PreCreateForOuter(IntPtr outerProjectIUnknown);

        int IVsAggregatableProjectFactory.PreCreateForOuter(IntPtr outerProjectIUnknown, out IntPtr projectIUnknown)
        {
            projectIUnknown = IntPtr.Zero;
            try
            {
                object project = PreCreateForOuter(outerProjectIUnknown);
                if (project == null)
                    return VSConstants.E_FAIL;
                projectIUnknown = Marshal.GetIUnknownForObject(project);
                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                return (e as COMException)?.ErrorCode ?? VSConstants.E_FAIL;
            }
        }
    }
}
