// Stand-in for the IDE's SDK: the Microsoft.VisualStudio.Shell types that src/ uses (ThreadHelper,
// ServiceProvider, AsyncServiceProvider, Package, AsyncPackage, RegistrationAttribute, OleMenuCommandService,
// OleDataObject).
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IOleCommandTarget = Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget;
using OLECMD = Microsoft.VisualStudio.OLE.Interop.OLECMD;
using OLECMDF = Microsoft.VisualStudio.OLE.Interop.OLECMDF;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// The IDE's main (UI) thread. It is the thread that first uses ThreadHelper, or the one that
    /// the IDE stand-in names when it boots (SetUIThread).
    /// </summary>
    public static class ThreadHelper
    {
        private static JoinableTaskFactory _joinableTaskFactory;

        public static JoinableTaskFactory JoinableTaskFactory
        {
            get
            {
                if (_joinableTaskFactory == null)
                    _joinableTaskFactory = new JoinableTaskFactory(Thread.CurrentThread);
                return _joinableTaskFactory;
            }
        }

        /// <summary>Makes the calling thread the main thread.</summary>
        internal static void SetUIThread()
        {
            _joinableTaskFactory = new JoinableTaskFactory(Thread.CurrentThread);
        }

        public static void ThrowIfNotOnUIThread(string callerMemberName = "")
        {
            if (Thread.CurrentThread != JoinableTaskFactory.MainThread)
                throw new COMException(callerMemberName + " must be called on the UI thread.", unchecked((int)0x8001010E));
        }
    }

    /// <summary>A managed service provider over the IDE's OLE service provider.</summary>
    public class ServiceProvider : System.IServiceProvider
    {
        private readonly IOleServiceProvider _serviceProvider;

        public ServiceProvider(IOleServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>The IDE's service provider: the site of the first package the IDE sites.</summary>
        public static ServiceProvider GlobalProvider { get; internal set; }

        internal IOleServiceProvider OleServiceProvider
        {
            get { return _serviceProvider; }
        }

        /// <summary>
        /// Asks the provider for the service; null when it has none. A provider that is also a managed
        /// service provider is asked by type (the runtime gives types without a Guid attribute an
        /// empty GUID); any other is asked through QueryService with the type's GUID.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null || _serviceProvider == null)
                return null;
            if (serviceType == typeof(IOleServiceProvider))
                return _serviceProvider;
            var managed = _serviceProvider as System.IServiceProvider;
            if (managed != null)
                return managed.GetService(serviceType);

            Guid guidService = serviceType.GUID;
            Guid iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            if (!ErrorHandler.Succeeded(_serviceProvider.QueryService(ref guidService, ref iid, out unknown)) || unknown == IntPtr.Zero)
                return null;
            try
            {
                return Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }

    public interface IAsyncServiceProvider
    {
        Task<object> GetServiceAsync(Type serviceType);
    }

    public class AsyncServiceProvider : IAsyncServiceProvider
    {
        private readonly System.IServiceProvider _serviceProvider;

        public AsyncServiceProvider(System.IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>The IDE's services, through ServiceProvider.GlobalProvider.</summary>
        public static AsyncServiceProvider GlobalProvider
        {
            get { return new AsyncServiceProvider(ServiceProvider.GlobalProvider); }
        }

        public Task<object> GetServiceAsync(Type serviceType)
        {
            return Task.FromResult(_serviceProvider?.GetService(serviceType));
        }
    }

    public class ServiceProgressData
    {
    }

    /// <summary>
    /// A package: the IDE sites it (SetSite) with its OLE service provider, then it initializes.
    /// Services come from its own command service or from the site. Commands that the IDE routes
    /// to it go to its OleMenuCommandService.
    /// </summary>
    public abstract class Package : System.IServiceProvider, IOleCommandTarget, IDisposable
    {
        private ServiceProvider _site;
        private OleMenuCommandService _menuCommandService;
        private readonly List<uint> _projectFactoryCookies = new List<uint>();

        /// <summary>Sites the package and initializes it; the first site becomes the global provider.</summary>
        public void SetSite(IOleServiceProvider site)
        {
            _site = new ServiceProvider(site);
            if (ServiceProvider.GlobalProvider == null)
                ServiceProvider.GlobalProvider = _site;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService) || serviceType == typeof(OleMenuCommandService))
            {
                if (_menuCommandService == null)
                    _menuCommandService = new OleMenuCommandService(this);
                return _menuCommandService;
            }
            return _site?.GetService(serviceType);
        }

        object System.IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        /// <summary>Registers the factory with the IDE under the factory's type GUID.</summary>
        protected void RegisterProjectFactory(IVsProjectFactory factory)
        {
            var registry = (IVsRegisterProjectTypes)GetService(typeof(SVsRegisterProjectTypes));
            Guid projectType = factory.GetType().GUID;
            uint cookie;
            ErrorHandler.ThrowOnFailure(registry.RegisterProjectType(ref projectType, factory, out cookie));
            _projectFactoryCookies.Add(cookie);
        }

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return ((IOleCommandTarget)GetService(typeof(IMenuCommandService))).QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return ((IOleCommandTarget)GetService(typeof(IMenuCommandService))).Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Unregisters the project factories that the package registered.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _projectFactoryCookies.Count > 0)
            {
                var registry = GetService(typeof(SVsRegisterProjectTypes)) as IVsRegisterProjectTypes;
                foreach (uint cookie in _projectFactoryCookies)
                    registry?.UnregisterProjectType(cookie);
                _projectFactoryCookies.Clear();
            }
        }
    }

    /// <summary>A package whose initialization is asynchronous; the IDE runs it on the main thread when it sites the package.</summary>
    public abstract class AsyncPackage : Package, IAsyncServiceProvider
    {
        protected override void Initialize()
        {
            base.Initialize();
            ThreadHelper.JoinableTaskFactory.Run(() => InitializeAsync(CancellationToken.None, null));
        }

        protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            return Task.FromResult(0);
        }

        /// <summary>Answers SAsyncServiceProvider with the package itself when the IDE does not.</summary>
        protected override object GetService(Type serviceType)
        {
            object service = base.GetService(serviceType);
            if (service == null && serviceType == typeof(SAsyncServiceProvider))
                return this;
            return service;
        }

        public Task<object> GetServiceAsync(Type serviceType)
        {
            return Task.FromResult(GetService(serviceType));
        }
    }

    /// <summary>A registration attribute on a package: it writes its keys through the context it is given.</summary>
    public abstract class RegistrationAttribute : Attribute
    {
        public abstract void Register(RegistrationContext context);

        public abstract void Unregister(RegistrationContext context);

        public abstract class RegistrationContext
        {
            /// <summary>Creates (or opens) a key below the registration root.</summary>
            public abstract Key CreateKey(string name);
        }

        public abstract class Key : IDisposable
        {
            public abstract void SetValue(string valueName, object value);

            public abstract Key CreateSubkey(string name);

            public abstract void Close();

            public void Dispose()
            {
                Close();
            }
        }
    }

    /// <summary>The package's command service, also the command target that the IDE routes commands to.</summary>
    public class OleMenuCommandService : MenuCommandService, IOleCommandTarget
    {
        public OleMenuCommandService(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            int hr = VSConstants.S_OK;
            for (uint i = 0; i < cCmds; i++)
            {
                MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)prgCmds[i].cmdID));
                if (command == null || !command.Supported)
                {
                    hr = VSConstants.OLECMDERR_E_NOTSUPPORTED;
                    continue;
                }
                uint cmdf = (uint)OLECMDF.OLECMDF_SUPPORTED;
                if (command.Enabled)
                    cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                if (!command.Visible)
                    cmdf |= (uint)OLECMDF.OLECMDF_INVISIBLE;
                prgCmds[i].cmdf = cmdf;
            }
            return hr;
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)nCmdID));
            if (command == null || !command.Supported)
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            command.Invoke();
            return VSConstants.S_OK;
        }
    }

    public class OleMenuCommand : MenuCommand
    {
        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id)
        {
        }
    }

    /// <summary>A data object that hands every call to the OLE data object it wraps.</summary>
    public class OleDataObject : OLE.Interop.IDataObject
    {
        private readonly OLE.Interop.IDataObject _oleData;

        public OleDataObject(OLE.Interop.IDataObject oleData)
        {
            _oleData = oleData;
        }

        int OLE.Interop.IDataObject.DAdvise(OLE.Interop.FORMATETC[] pFormatetc, uint ADVF, OLE.Interop.IAdviseSink pAdvSink, out uint pdwConnection)
        {
            return _oleData.DAdvise(pFormatetc, ADVF, pAdvSink, out pdwConnection);
        }

        void OLE.Interop.IDataObject.DUnadvise(uint dwConnection)
        {
            _oleData.DUnadvise(dwConnection);
        }

        int OLE.Interop.IDataObject.EnumDAdvise(out OLE.Interop.IEnumSTATDATA ppenumAdvise)
        {
            return _oleData.EnumDAdvise(out ppenumAdvise);
        }

        int OLE.Interop.IDataObject.EnumFormatEtc(uint dwDirection, out OLE.Interop.IEnumFORMATETC ppenumFormatEtc)
        {
            return _oleData.EnumFormatEtc(dwDirection, out ppenumFormatEtc);
        }

        int OLE.Interop.IDataObject.GetCanonicalFormatEtc(OLE.Interop.FORMATETC[] pformatectIn, OLE.Interop.FORMATETC[] pformatetcOut)
        {
            return _oleData.GetCanonicalFormatEtc(pformatectIn, pformatetcOut);
        }

        void OLE.Interop.IDataObject.GetData(OLE.Interop.FORMATETC[] pformatetcIn, OLE.Interop.STGMEDIUM[] pRemoteMedium)
        {
            _oleData.GetData(pformatetcIn, pRemoteMedium);
        }

        void OLE.Interop.IDataObject.GetDataHere(OLE.Interop.FORMATETC[] pFormatetc, OLE.Interop.STGMEDIUM[] pRemoteMedium)
        {
            _oleData.GetDataHere(pFormatetc, pRemoteMedium);
        }

        int OLE.Interop.IDataObject.QueryGetData(OLE.Interop.FORMATETC[] pFormatetc)
        {
            return _oleData.QueryGetData(pFormatetc);
        }

        void OLE.Interop.IDataObject.SetData(OLE.Interop.FORMATETC[] pFormatetc, OLE.Interop.STGMEDIUM[] pmedium, int fRelease)
        {
            _oleData.SetData(pFormatetc, pmedium, fRelease);
        }
    }
}
