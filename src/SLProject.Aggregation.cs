#pragma warning disable 618, CS0618 // Serialization warnings.
namespace Microsoft.VisualStudio.Silverlight
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;  // For accessing CommandID
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Runtime.Remoting;
    using System.Runtime.Serialization.Formatters;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Runtime.InteropServices;
    using System.Collections;       // For standard Hashtable
    using System.Windows.Forms;
    using System.Windows.Markup;
    using Microsoft.Win32;
    using Microsoft.VisualStudio;   // For Guids
    using Microsoft.VisualStudio.OLE.Interop;   // For the IVsPersistSolutionItems, etc.
    using Microsoft.VisualStudio.Shell;         // For DTE
    using Microsoft.VisualStudio.Shell.Flavor;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Web.Application;
    using Microsoft.VisualStudio.Web.Silverlight;
    using Microsoft.VisualStudio.Web.Silverlight.ComponentModel;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.Threading;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.VisualStudio.Shell.Interop.Internal;
    using Task = System.Threading.Tasks.Task;
    using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

    internal partial class SLProject 
        : FlavoredProjectBase,
          IVsProjectFlavorCfgProvider,  // This is called to get a flavored Configuration
          IPersistXMLFragment,          // Called to load and save flavor-specific parts of the project file
          IVsSelectionEvents,           // Called by the project system when the selection changes
          IVsPersistHierarchyItem,      // Called by the project system to save individual hierarchy items.
          IVsPrivateSLInterface,        // Private interface
          IVsHierarchyDropDataSource,   // Called by the project system when the user drags into us
          IVsRunningDocTableEvents,     // Called by the RDT when something changes that we want to know about
          IVsRunningDocTableEvents2,    // More RDT events, for Save As
          IVsRunningDocTableEvents3,    // More RDT events, for Rename events
          IVsProjectUpgrade,            // Called by projmgr to notify us that our project has been upgraded, so we can set a flag
          IVsProject,                   // Base project services
          IVsProject2,                  // more services
          IVsProject3,
          IPropertyNotifySink,          // Called by proj mgr to notify us of property changes
          IVsUpdateSolutionEvents2,
          IVsUpdateSolutionEvents,      // Called when the solution starts building
          IVsFilterAddProjectItemDlg,   // Called when the user is about to open an existing file
          IVsTrackProjectDocumentsEvents3,  // Called when we should be taking action on a Add/Remove/Rename file.
          IVsCfgProviderEvents,         // Called when a configuration is added/removed/changed from the solution
          IVsDebuggerEvents,            // Called when the debugger is activated/terminated
          IPersistFileFormat,           // Called to open/save a file
          IPersist,
          IVsAsynchOpenFromSccProjectEvents, //Called when a SCC project is opened.
          IVsProjectSpecialFiles,       // Called when VS wants to create the special files for a project
          IInternalExtenderProvider,    // Provides the extenders for the project
          IVsProjectFlavorReferences,   // Filter out any internal references conditioned on a project config
          IVsComponentUser,             // Called by VS notifying us when our site status changes
          IVbCompilerHost,              // VB compiler to find Silverlight embedded compiler.
          IVsSilverlightProject,        // Public Silverlight project interface
        IOleServiceProvider,            // This is called when an object searches for a service from the Package object.
        IVsProjectFlavorReferenceManager,
        IVsReferenceManagerUser         // This is currently needed by the toolbox, which wants to call specific UI on the reference page
    {
        public string InBrowserSettingsFilepath
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                string inBrowserFilename = InBrowserFilename;

                // An unset filename falls back to the default name. A relative name is resolved
                // against the project directory, while an absolute path is returned unchanged.
                if (string.IsNullOrEmpty(inBrowserFilename))
                {
                    inBrowserFilename = DefaultInBrowserFilename;
                }

                if (!Path.IsPathRooted(inBrowserFilename))
                {
                    return Path.Combine(ProjectDirectory, inBrowserFilename);
                }

                return inBrowserFilename;
            }
        }

        /// <summary>
        /// Return the root hierarchy item
        /// </summary>
        internal VsHierarchyItem RootHierarchyItem
        {
            get { return new VsHierarchyItem(VSConstants.VSITEMID_ROOT, _innerVsHierarchy); }
        }

        /// <summary>
        /// Gets where the local Silverlight runtime is installed
        /// </summary>
        public string SilverlightReferencedAssembliesPath
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // The runtime location is resolved once from the target framework version, then
                // cached. It is only recomputed while the cached value is null or empty.
                if (string.IsNullOrEmpty(_silverlightPath))
                {
                    bool isRedist;
                    _silverlightPath = SLPackage.GetSilverlightRuntimeSDKInstallLocation(
                        SLUtil.TargetFrameworkVersionToString(TargetFrameworkVersion, true),
                        out isRedist);
                }

                return _silverlightPath;
            }
        }

        /// <summary>
        /// Get the site for the project
        /// </summary>
        internal IOleServiceProvider Site
        {
            get { return GetSite(); }
        }

        internal string BaseProjectFactoryGuid
        {
            get
            {
                // Any failure leaves the cache null, so the next access tries again. Callers must
                // accept null.
                if (_baseProjectFactoryGuid == null)
                {
                    try
                    {
                        string innerGuid;
                        (this as IVsAggregatableProject).GetAggregateProjectTypeGuids(out innerGuid);
                        // The aggregate GUID list is semicolon separated, and the last entry names
                        // the innermost base project factory. For example, "{a};{b};{c}" gives
                        // "{c}", which is then normalised to braced "B" format.
                        string[] guids = innerGuid.Split(new char[] { ';' });
                        string last = guids[guids.Length - 1];
                        _baseProjectFactoryGuid = new Guid(last).ToString("B");
                    }
                    catch
                    {
                    }
                }

                return _baseProjectFactoryGuid;
            }
        }

        /// <summary>
        /// Gets the Icon for the root item of the Hierarchy
        /// </summary>
        /// <returns>Icon matching the project type</returns>
        internal async Task<Icon> GetRootIconAsync()
        {
            // The icon is cached only once it is found. If it is missing or the lookup fails, null
            // is returned, and the lookup is repeated on every call.
            if (_rootIcon == null)
            {
                try
                {
                    string iconResourceId = await _factory.GetLanguagePropertyStringAsync(BaseProjectFactoryGuid, "RootIcon");
                    if (!string.IsNullOrEmpty(iconResourceId))
                    {
                        var langPkg = await _factory.GetLanguagePackageGuidAsync(BaseProjectFactoryGuid);
                        if (langPkg != System.Guid.Empty)
                        {
                            _rootIcon = await IconManager.GetIconFromResourceDllAsync(langPkg, iconResourceId);
                        }
                    }
                }
                catch
                {
                }
            }

            return _rootIcon;
        }

        /// <summary>
        /// Gets the icon manager, created once over the base project's image list and the root icon.
        /// </summary>
        internal async Task<IconManager> GetImageManagerAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (_imageManager == null)
            {
                object baseImageList;
                base.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out baseImageList);
                _imageManager = new IconManager(this, baseImageList, await GetRootIconAsync());
            }
            return _imageManager;
        }

        /// <summary>
        /// Gets the current code behind file extension.
        /// </summary>
        internal async Task<string> CodeFileExtensionAsync()
        {
            // An empty result is not cached, so the language service is queried again until it
            // returns a value. Null is possible when the lookup throws.
            if (string.IsNullOrEmpty(_defCodeFileExt))
            {
                try
                {
                    _defCodeFileExt = await _factory.GetLanguagePropertyStringAsync(BaseProjectFactoryGuid, "CodeFileExtension");
                }
                catch
                {
                }
            }
            return _defCodeFileExt;
        }

        /// <summary>
        /// The OutOfBrowserLaunchMgr object created for the project.
        /// </summary>
        public OutOfBrowserLaunchMgr OutOfBrowserLaunchMgr
        {
            get;
            set;
        }

        /// <summary>
        /// Gets whether or not this project is the startup project for the solution
        /// </summary>
        internal async Task<bool> IsStartupProjectAsync()
        {
            VsHierarchyItem item = new VsHierarchyItem(this);
            return item == null ? false : await item.IsInStartupProjectAsync();
        }

        public static ArrayList GetActiveProjects()
        {
            return _ActiveProjects;
        }

        internal static SLProject GetProjectFromIVsHierarchy(IVsHierarchy hier)
        {
            return GetProjectFromIUnknown(hier);
        }

        // This returns null for objects that do not implement the private interface. It assumes
        // GetSLProject always returns an SLProjectHolder, and any other type would throw an
        // invalid cast.
        internal static SLProject GetProjectFromIUnknown(object punk)
        {
            IVsPrivateSLInterface priv = punk as IVsPrivateSLInterface;
            if (priv != null)
            {
                SLProjectHolder holder = (SLProjectHolder)priv.GetSLProject();
                return holder.Project;
            }
            return null;
        }

        internal bool IsProjectType(string guidKind)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            // query the ConfigurationGeneral object for the ProjectType
            if (String.IsNullOrEmpty(_prjKind))
                _prjKind = RootHierarchyItem.Kind;
            return String.Compare(_prjKind, guidKind, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public void CreateOutOfBrowserSettingsFileIfNeeded()
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            string oobSettingsFilepath = OutofBrowserSettingsFilepath;

            if (!File.Exists(oobSettingsFilepath))
            {
                // The directory is created first because the settings path may point into a
                // subfolder that does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(oobSettingsFilepath));
                OutOfBrowserSettingsFile settingsFile = new OutOfBrowserSettingsFile();
                settingsFile.Title = SR.GetString("Project_DefaultOOBTitle", ProjectName);
                settingsFile.ShortName = SR.GetString("Project_DefaultOOBShortName", ProjectName);
                settingsFile.Description = SR.GetString("Project_DefaultOOBDescription", ProjectName);
                settingsFile.Write(oobSettingsFilepath);

                // The new settings file is added as a project item with ItemType "None" so it is
                // not compiled or embedded. The "?." only guards the value read: if the property
                // is missing, the assignment below still dereferences it.
                var itemType = RootHierarchyItem.ProjectItems().AddFromFile(oobSettingsFilepath).Properties.Item("ItemType");
                if ((string)itemType?.Value != "None")
                {
                    itemType.Value = "None";
                }

                // The project property is recorded only when it was unset. An explicit filename is
                // left as it was, even when the file had to be created.
                if (string.IsNullOrEmpty(OutOfBrowserFilename))
                {
                    OutOfBrowserFilename = DefaultOutOfBrowserFilename;
                    return;
                }
            }
        }

        public void CreateInBrowserSettingsFileIfNeeded()
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            string ibSettingsFilepath = InBrowserSettingsFilepath;

            if (!File.Exists(ibSettingsFilepath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ibSettingsFilepath));
                InBrowserSettingsFile settingsFile = new InBrowserSettingsFile();
                settingsFile.Write(ibSettingsFilepath);

                var itemType = RootHierarchyItem.ProjectItems().AddFromFile(ibSettingsFilepath).Properties.Item("ItemType");
                if ((string)itemType?.Value != "None")
                {
                    itemType.Value = "None";
                }

                // As with the out-of-browser file, the filename property is filled in only when it
                // was empty.
                if (string.IsNullOrEmpty(InBrowserFilename))
                {
                    InBrowserFilename = DefaultInBrowserFilename;
                    return;
                }
            }
        }

        /// <summary>
        /// Return the object containing information about the object that owns this object.
        /// </summary>
        protected override IOleServiceProvider GetSite()
        {
            return this as IOleServiceProvider;
        }

        ~SLProject()
        {
            // The finalizer runs on the GC thread, not the VS main thread, so Dispose is handed to
            // the main thread.
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                Dispose();
            });
        }

        public void Dispose()
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            OnDisposed();
        }

        /// <summary>
        /// Clean up our mess once the base project has been disposed
        /// </summary>
        protected virtual void OnDisposed()
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            try
            {
                if (_wcfSilverlightClientGenerationExtension != null)
                {
                    try
                    {
                        _wcfSilverlightClientGenerationExtension.Dispose();
                    }
                    catch
                    {
                    }
                    _wcfSilverlightClientGenerationExtension = null;
                }
                if (_ActiveProjects != null)
                {
                    try
                    {
                        _ActiveProjects.Remove(this);
                    }
                    catch
                    {
                    }
                }
                if (_rdtEventsCookie != 0)
                {
                    if (_rdt != null)
                    {
                        _rdt.UnadviseRunningDocTableEvents(_rdtEventsCookie);
                    }
                    _rdtEventsCookie = 0;
                }
                _rdt = null;

                IVsMonitorSelection monitorSel = ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    await this.UnadviseDebuggerEventsAsync();
                    return await this.GetServiceAsync<IVsMonitorSelection>();
                });

                if (monitorSel != null)
                {
                    if (_dwMonSelCookie != 0)
                    {
                        monitorSel.UnadviseSelectionEvents(_dwMonSelCookie);
                    }
                    _dwMonSelCookie = 0;
                    Guid guidSLContext = typeof(SLProject).GUID;
                    uint cookie;
                    // The UI context is cleared only when this was the last active project. It is
                    // shared by every project of this type: SetInnerProject turns it on for each
                    // project, and removing this project from _ActiveProjects before this check
                    // lets the count reach zero.
                    if (_ActiveProjects.Count == 0 && NativeMethods.Succeeded(monitorSel.GetCmdUIContextCookie(ref guidSLContext, out cookie)))
                    {
                        // there are no SL Projects active, so we need to make sure the cookie is not active. 
                        monitorSel.SetCmdUIContext(cookie, 0);
                    }
                }

                _imageManager = null;
                if (_rootIcon != null)
                {
                    _rootIcon.Dispose();
                    _rootIcon = null;
                }
                if (_ProjectExtender != null)
                {
                    _ProjectExtender.Dispose();
                    _ProjectExtender = null;
                }
                if (_ProjectCfgExtenders != null)
                {
                    foreach (var cfgExtender in _ProjectCfgExtenders)
                    {
                        cfgExtender.Value.Dispose();
                    }
                    _ProjectCfgExtenders = null;
                }
                ThreadHelper.JoinableTaskFactory.Run(async () => await DisconnectPropertyEventSinkAsync());
                UnadviseCfgEvents();
                _extensionsLooksLikeCodeBehindFile = null;
                if (_solutionUpdateEventsCookie != 0)
                {
                    IVsSolutionBuildManager sbm = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsSolutionBuildManager>());
                    if (sbm != null)
                    {
                        sbm.UnadviseUpdateSolutionEvents(_solutionUpdateEventsCookie);
                    }
                    _solutionUpdateEventsCookie = 0;
                }
                if (_referenceEvents != null)
                {
                    _referenceEvents.ReferenceAdded -= OnReferenceAdded;
                }

                ClearQueryStatusCache();
                _parentHierarchy = null;
                if (_ProjectSolutionEvents != null)
                {
                    _ProjectSolutionEvents.Dispose();
                    _ProjectSolutionEvents = null;
                }
                _package = null;
                _factory = null;
            }
            catch
            {
            }
            finally
            {
                // This runs in finally, so the finalizer is suppressed even if cleanup throws.
                // Each project therefore gets at most one trip through the finalizer thread.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Nullify all interfaces on the class
        /// </summary>
        public override void FreeInterfaces()
        {
            _innerVsHierarchySite = null;
            _innerVsProjectFlavorCfgProvider = null;
            _innerVsPersistHierarchyItem = null;
            _innerVsHierarchyDropDataSource = null;
            _innerVsProject = null;
            _innerVsProject2 = null;
            _innerVsProject3 = null;
            _innerVsUpdateSolutionEvents = null;
            _innerVsFilterAddProjectItemDlg = null;
            _innerIPersistFileFormat = null;
            _innerIVsAsynchOpenFromSccProjectEvents = null;
            base.FreeInterfaces();
        }

        /// <summary>
        /// Finish up our initialization. From IVsPackage.SetSite.
        /// </summary>
        public void Init(SLPackage package, SLProjectFactory factory)
        {
            _package = package;
            _factory = factory;
        }

        /// <summary>
        /// Last chance cleanup; from ProjectNode.Close
        /// </summary>
        protected override void Close()
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            Dispose();
            base.Close();
        }

        /// <summary>
        /// Called when the project has been fully aggregated at the end of construction.
        /// </summary>
        protected override void OnAggregationComplete()
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            base.OnAggregationComplete();

            // if we're in cmdline build mode, don't do the version checking
            if (ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.IDEInCmdLineModeAsync()))
            {
                return;
            }

            string silverlightVersion = SilverlightVersion;
            bool vsSupportsSlVersion = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.VSSupportsSLVersionAsync(silverlightVersion));

            // check VS version if needed
            if (DoVSVersionCheck() && !vsSupportsSlVersion)
            {
                string productName = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.Package.GetProductNameAsync());

                FwlinkMessageDlg.ShowFwlinkDlg(
                    SR.GetString("Project_VSPatchForSLNotInstalled_Open",
                        productName, ProjectName),
                    "http://go.example/fwlink/?LinkId=168436",
                    SR.GetString("Project_DownloadVSPatchLabel"),
                    null);

                // throw an exception to prevent the project from loading
                throw new COMException(
                    SR.GetString("Project_UserCancel"),
                    VSConstants.E_ABORT);
            }

            // Both the runtime at the project's version (or newer) and the developer runtime are
            // required. If either is missing, the load is aborted.
            if (!(SLPackage.IsSLRuntimeOrNewerInstalled(silverlightVersion) && SLPackage.IsSilverlightDeveloperRuntimeInstalled()))
            {
                // The download link and label are picked by OS bitness: "x86" on a 32-bit OS and
                // "x64" on a 64-bit OS.
                if (!Environment.Is64BitOperatingSystem)
                {
                    FwlinkMessageDlg.ShowFwlinkDlg(
                        SR.GetString("Project_SilverlightRuntimeNotInstalled_Open", ProjectName),
                        "http://go.example/fwlink/?LinkId=229323",
                        SR.GetString("Project_DownloadRuntimeLabel", "x86"),
                        null);
                }
                else
                {
                    FwlinkMessageDlg.ShowFwlinkDlg(
                        SR.GetString("Project_SilverlightRuntimeNotInstalled_Open", ProjectName),
                        "http://go.example/fwlink/?LinkId=229324",
                        SR.GetString("Project_DownloadRuntimeLabel", "x64"),
                        null);
                }

                throw new COMException(
                    SR.GetString("Project_UserCancel"),
                    VSConstants.E_ABORT);
             }
        }

        /// <summary>
        /// see if the user wants us to try to do VS version checking if needed
        /// </summary>
        protected bool DoVSVersionCheck()
        {
            string innerGuid;
            (this as IVsAggregatableProject).GetAggregateProjectTypeGuids(out innerGuid);
            // A null GUID list counts as "do the check". The search ignores case, because GUID
            // strings may come in either letter case.
            return (innerGuid == null ||
                    innerGuid.IndexOf("{01074E5A-9000-460e-AB81-3A9263818D40}", StringComparison.OrdinalIgnoreCase) == -1);
        }

        /// <summary>
        /// Handle the interfaces for the flavor support
        /// </summary>
        /// <param name="fileName">The project file</param>
        /// <param name="location">The folder location of the project</param>
        /// <param name="name">The node name</param>
        /// <param name="flags">VSCREATEPROJFLAGS or-ed together</param>
        /// <param name="guidProject">The identifier of the project</param>
        /// <param name="cancel">TRUE = ProjectCreate on the outer type should cancel out after this function returns</param>
        protected override void InitializeForOuter(string fileName, string location, string name, uint flags, ref Guid guidProject,
            out bool cancel)
        {
            base.InitializeForOuter(fileName, location, name, flags, ref guidProject, out cancel);
        }

        /// <summary>
        /// Cache all interfaces that we need both on the object that gets passed in
        /// and on the aggregated inner object, if it exists.
        /// </summary>
        /// <param name="innerIUnknown">The IUnknown for the object at the end of the aggregation chain beyond this object</param>
        protected override void SetInnerProject(IntPtr innerIUnknown)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            // Cache it on our object first
            try
            {
                object inner = Marshal.GetObjectForIUnknown(innerIUnknown);

                _innerVsProjectFlavorCfgProvider = inner as IVsProjectFlavorCfgProvider;
                _innerVsPersistHierarchyItem = inner as IVsPersistHierarchyItem;
                _innerVsHierarchyDropDataSource = inner as IVsHierarchyDropDataSource;
                _innerVsProject = inner as IVsProject;
                _innerVsProject2 = inner as IVsProject2;
                _innerVsProject3 = inner as IVsProject3;
                _innerVsUpdateSolutionEvents = inner as IVsUpdateSolutionEvents;
                _innerVsFilterAddProjectItemDlg = inner as IVsFilterAddProjectItemDlg;
                _innerIPersistFileFormat = inner as IPersistFileFormat;
                _innerIVsAsynchOpenFromSccProjectEvents = inner as IVsAsynchOpenFromSccProjectEvents;

                if (_serviceProvider == null)
                    _serviceProvider = _package;
                // The inner interfaces and the service provider must be cached before the base
                // call. Base aggregation may call back into members that forward to these inner
                // objects.
                base.SetInnerProject(innerIUnknown);

                // The project is registered before events are advised. OnDisposed removes it
                // again, and the UI-context logic treats an empty list as "no project of this type
                // is loaded".
                _ActiveProjects.Add(this);

                // advise the events
                IVsMonitorSelection monitorSel = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsMonitorSelection>());
                
                if (monitorSel != null)
                {
                    monitorSel.AdviseSelectionEvents(this, out _dwMonSelCookie);

                    Guid guidSLContext = typeof(SLProject).GUID;
                    uint cookie;
                    if (NativeMethods.Succeeded(monitorSel.GetCmdUIContextCookie(ref guidSLContext, out cookie)))
                    {
                        // A value of 1 turns the project-type UI context on. OnDisposed sets it
                        // back to 0 only after the last project is gone.
                        monitorSel.SetCmdUIContext(cookie, 1);
                    }
                }

                ThreadHelper.JoinableTaskFactory.Run(AddMenuCommandHandlersAsync);
                this.FileAdded += new EventHandler<Microsoft.VisualStudio.Shell.Flavor.ProjectDocumentsChangeEventArgs>(OnFileAdded);

                _rdt = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsRunningDocumentTable>());
                if (_rdt != null)
                {
                    _rdt.AdviseRunningDocTableEvents(this, out _rdtEventsCookie);
                }

                IVsSolutionBuildManager sbm = ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    await this.AdviseDebuggerEventsAsync();
                    return await this.GetServiceAsync<IVsSolutionBuildManager>();
                });
                if (sbm != null)
                {
                    sbm.AdviseUpdateSolutionEvents(this, out _solutionUpdateEventsCookie);
                }

                _ProjectSolutionEvents = new ProjectSolutionEvents(this);

                // Newly created object for "OutOfBrowserSettings.xml" file
                this.OutOfBrowserLaunchMgr = new OutOfBrowserLaunchMgr(this);

            }
            catch
            {
                // This rethrows unchanged, so a failure part way through advising leaves the
                // events that were already advised still registered.
                throw;
            }
        }

        /// <summary>
        /// Sets the current project as the startup project for this solution, so that F5 brings up this proj
        /// </summary>
        internal async Task SetAsStartupProjectAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var item = RootHierarchyItem;

            SolutionBuild bm = await item.GetSolutionBuildAsync();
            bm.StartupProjects = item.Project.UniqueName;
        }

        protected override int OnQueryAddFiles(int cFiles, string[] rgpszMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags, VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            try
            {
                IVsTrackProjectDocuments3 trackDocuments = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsTrackProjectDocuments3, SVsTrackProjectDocuments>());
                // The shell is asked to release all handles on the affected files before the
                // operation goes ahead. Failures are ignored, and S_OK is always returned, so a
                // query never vetoes the add.
                trackDocuments?.HandsOffFiles(
                    (uint)__HANDSOFFMODE.HANDSOFFMODE_AllAccess,
                    cFiles,
                    rgpszMkDocuments
                    );
            }
            catch
            {
            }
            return VSConstants.S_OK;
        }

        protected override int OnQueryRemoveFiles(int cFiles, string[] rgpszMkDocuments, VSQUERYREMOVEFILEFLAGS[] rgFlags, VSQUERYREMOVEFILERESULTS[] pSummaryResult, VSQUERYREMOVEFILERESULTS[] rgResults)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            try
            {
                IVsTrackProjectDocuments3 trackDocuments = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsTrackProjectDocuments3, SVsTrackProjectDocuments>());
                trackDocuments?.HandsOffFiles(
                    (uint)__HANDSOFFMODE.HANDSOFFMODE_AllAccess,
                    cFiles,
                    rgpszMkDocuments
                    );
            }
            catch
            {
            }
            return VSConstants.S_OK;
        }

        protected override int OnQueryRenameFiles(int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEFILEFLAGS[] rgFlags, VSQUERYRENAMEFILERESULTS[] pSummaryResult, VSQUERYRENAMEFILERESULTS[] rgResults)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            try
            {
                IVsTrackProjectDocuments3 trackDocuments = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsTrackProjectDocuments3, SVsTrackProjectDocuments>());
                // For a rename, only the old names are released, because those are the files
                // currently open under their previous paths.
                trackDocuments?.HandsOffFiles(
                    (uint)__HANDSOFFMODE.HANDSOFFMODE_AllAccess,
                    cFiles,
                    rgszMkOldNames
                    );
            }
            catch
            {
            }
            return VSConstants.S_OK;
        }

        protected void OnFileAdded(object sender, Microsoft.VisualStudio.Shell.Flavor.ProjectDocumentsChangeEventArgs ea)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            // Only a document the inner project confirms it contains is handled. Its item id is
            // needed to build the hierarchy item.
            if (_innerVsProject == null)
                return;

            VSDOCUMENTPRIORITY[] priority = new VSDOCUMENTPRIORITY[1] { VSDOCUMENTPRIORITY.DP_CanAddAsExternal };
            int inProj;
            uint itemId;
            if (_innerVsProject.IsDocumentInProject(ea.MkDocument, out inProj, priority, out itemId) == VSConstants.S_OK && inProj != 0)
            {
                // Page file added; lets see if there's a flavored subitem codebehind for it
                VsHierarchyItem item = new VsHierarchyItem(itemId, _innerVsHierarchy);
                // A file either owns code-behind (a page) or looks like code-behind. Each case is
                // matched the other way round so the pair is nested whichever file arrives first.
                if (CanHaveCodeBehind(ea.MkDocument))
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () => await OnCodeBehindOwnerAddedAsync(item, ea.MkDocument));
                }
                else
                {
                    if(ThreadHelper.JoinableTaskFactory.Run(async () =>  await LooksLikeCodeBehindFileAsync(ea.MkDocument)))
                    {
                        OnCodeBehindFileAdded(item, ea.MkDocument);
                    }
                }

                // Build properties are fixed for every file the project contains, not only for
                // files that were reparented.
                FixupItemProperties(item);
            }
        }

        protected async Task OnCodeBehindOwnerAddedAsync(VsHierarchyItem item, string mkDocument)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            
            var parentFolder = item.ParentFolder;
            // Nesting is skipped when reparenting is disabled, when the item has no parent folder,
            // or when it already has a code-behind item.
            if (!_disableReparenting && parentFolder != null && (await GetCodeBehindItemAsync(item)) == null)
            {
                VsHierarchyItem cur = parentFolder.FirstChild(false);
                // The code-behind name is the full page name plus the language code extension. For
                // example, "MainPage.xaml" plus ".cs" gives "MainPage.xaml.cs". The first
                // case-insensitive match wins.
                string expectedName = item.Name + await CodeFileExtensionAsync();
                while (cur != null)
                {
                    if (String.Compare(cur.Name, expectedName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ReparentItem(item, cur);
                        break;
                    }
                    cur = cur.NextSibling(false);
                }
            }
        }

        protected void OnCodeBehindFileAdded(VsHierarchyItem item, string mkDocument)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            
            if (_disableReparenting)
            {
                return;
            }
            var parentItem = item.Parent;
            // The parent must be a folder or the root. A parent that is a file means this item is
            // already nested.
            if (parentItem == null || parentItem.IsFile)
                return;

            // Removing only the last extension gives the owner's name. For example,
            // "MainPage.xaml.cs" becomes "MainPage.xaml".
            string expectedName = Path.GetFileNameWithoutExtension(item.Name);

            VsHierarchyItem cur = parentItem.FirstChild(false);
            while (cur != null)
            {
                if (String.Compare(cur.Name, expectedName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ReparentItem(cur, item);
                    break;
                }
                cur = cur.NextSibling(false);
            }
        }

        /// <summary>
        /// Fixes up the buildaction for xaml or other files we recognize, intended for new ProjectItems.
        /// </summary>
        internal void FixupItemProperties(VsHierarchyItem item)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            string mkDocument = item.Name;
            string buildAction = GetDefaultItemType(mkDocument);
            if (buildAction != null)
            {
                // Each property fix is wrapped separately, so a missing property or a failure in
                // one step does not stop the others.
                try
                {
                    ProjectItem projItem = item.ProjectItem;
                    if (projItem != null)
                    {
                        var p = projItem.Properties.Item("ItemType");
                        if (p != null && (string)p.Value != buildAction)
                        {
                            p.Value = buildAction;
                        }
                    }
                }
                catch
                {
                }
            }
            if (NeedsXamlGenerator(mkDocument))
            {
                try
                {
                    ProjectItem projItem = item.ProjectItem;
                    if (projItem != null)
                    {
                        var p = projItem.Properties.Item("ItemType");
                        string itemType = (string)p?.Value;
                        // A XAML item already marked Page, EmbeddedResource or
                        // ApplicationDefinition keeps its item type. Any other type is forced to
                        // Page.
                        if (itemType != null &&
                            itemType != "Page" &&
                            itemType != "EmbeddedResource" &&
                            itemType != "ApplicationDefinition")
                        {
                            p.Value = "Page";
                            itemType = "Page";
                        }
                        if (itemType != null)
                        {
                            // Only Page and ApplicationDefinition items get the MSBuild:Compile
                            // custom tool. EmbeddedResource items keep their tool setting.
                            if (itemType == "Page" || itemType == "ApplicationDefinition")
                            {
                                p = projItem.Properties.Item("CustomTool");
                                if (p != null)
                                {
                                    p.Value = "MSBuild:Compile";
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            if (NeedsToBeMarkedDoNotCopy(mkDocument))
            {
                try
                {
                    ProjectItem projItem = item.ProjectItem;
                    if (projItem != null)
                    {
                        var p = projItem.Properties.Item("CopyToOutputDirectory");
                        // Zero means "do not copy". The value is written only when it differs,
                        // which avoids needlessly dirtying the project.
                        if (p != null && (uint)p.Value != 0)
                        {
                            p.Value = 0u;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        #region IVbCompilerHost Implementation

        /// <summary>
        /// Text from the compiler goes to the general output pane.
        /// </summary>
        public int OutputString(string strTxt)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            IVsOutputWindowPane pane = ThreadHelper.JoinableTaskFactory.Run(async () => await this.GetServiceAsync<IVsOutputWindowPane, SVsGeneralOutputWindowPane>());
            return pane == null ? VSConstants.S_OK : pane.OutputString(strTxt);
        }

        /// <summary>
        /// The compiler takes its framework assemblies from the SL reference assemblies folder.
        /// </summary>
        public int GetSdkPath(out string sdkPath)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            sdkPath = SilverlightReferencedAssembliesPath;
            return string.IsNullOrEmpty(sdkPath) ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int GetTargetLibraryType(out VBTargetLibraryType targetLibraryType)
        {
            targetLibraryType = VBTargetLibraryType.TLB_Starlite;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
#pragma warning restore 618, CS0618 // Serialization warnings.
