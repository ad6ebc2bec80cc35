// The IDE stand-in's own part: the IDE itself, small and working. It makes the calling thread the main
// thread, keeps the services that src/ asks for (by the GUID of the type it asks with), registers a package as
// the IDE's setup does (its registration attributes are written under the stand-in's registry root), loads it,
// and opens a project through the factory that its project type names, joining the flavor to the base project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace IdeStandIn
{
    public partial class Ide : IOleServiceProvider, IServiceProvider, IAsyncServiceProvider, IVsRegisterProjectTypes
    {
        /// <summary>The registry root of the stand-in, below HKEY_LOCAL_MACHINE (and HKEY_CURRENT_USER for the user's settings).</summary>
        public const string RegistryRoot = @"Software\IdeStandIn\1.0";

        readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();
        readonly Dictionary<uint, KeyValuePair<Guid, IVsProjectFactory>> _factories = new Dictionary<uint, KeyValuePair<Guid, IVsProjectFactory>>();
        readonly Dictionary<Guid, Package> _packages = new Dictionary<Guid, Package>();
        uint _nextCookie = 1;

        public static Ide Current { get; private set; }
        public Solution Solution { get; private set; }
        public TextWriter Log { get; set; }

        public Ide()
        {
            Current = this;
            Log = Console.Out;
            ThreadHelper.SetUIThread();
            ServiceProvider.GlobalProvider = new ServiceProvider(this);
            Dialogs.Start(this);
            Solution = new Solution(this);
            AddService(this, typeof(SVsRegisterProjectTypes), typeof(IVsRegisterProjectTypes), typeof(SAsyncServiceProvider));
            AddService(Solution, typeof(IVsSolution), typeof(EnvDTE.DTE));
            Services.AddAll(this);
            Templates.Install(this);
        }

        /// <summary>Writes one line of what the IDE was asked to do.</summary>
        public void Print(string format, params object[] args)
        {
            Log.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>Serves the object for each of the types (by their GUIDs).</summary>
        public void AddService(object service, params Type[] types)
        {
            foreach (var type in types)
                _services[type.GUID] = service;
        }

        /// <summary>
        /// Serves a COM interface that the IDE implements and that only the caller declares (by its GUID): the
        /// calls reach the handler's public method of the same name.
        /// </summary>
        public void AddComService(Guid iid, object handler)
        {
            _services[iid] = new ComObject(handler).GetTransparentProxy();
        }

        public object GetService(Type serviceType)
        {
            // The command table's type has no GUID of its own here.
            if (serviceType == typeof(System.ComponentModel.Design.IMenuCommandService))
                return Commands;
            object service;
            return _services.TryGetValue(serviceType.GUID, out service) ? service : null;
        }

        public System.Threading.Tasks.Task<object> GetServiceAsync(Type serviceType)
        {
            return System.Threading.Tasks.Task.FromResult(GetService(serviceType));
        }

        int IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service;
            ppvObject = IntPtr.Zero;
            if (!_services.TryGetValue(guidService, out service))
                return VSConstants.E_NOINTERFACE;
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }

        #region packages

        /// <summary>Writes the package's registration attributes under the stand-in's registry root, as the IDE's setup does.</summary>
        public void RegisterPackage(Type packageType)
        {
            var context = new RegistryContext(Registry.LocalMachine, RegistryRoot);
            foreach (RegistrationAttribute attribute in packageType.GetCustomAttributes(typeof(RegistrationAttribute), true))
                attribute.Register(context);
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryRoot + @"\Packages\" + packageType.GUID.ToString("B")))
                key.SetValue("Class", packageType.FullName);
        }

        /// <summary>Creates the package, sites it (it initializes then) and keeps it for IVsShell.LoadPackage.</summary>
        public Package LoadPackage(Type packageType)
        {
            Package package;
            if (!_packages.TryGetValue(packageType.GUID, out package))
            {
                package = (Package)Activator.CreateInstance(packageType, true);
                _packages[packageType.GUID] = package;
                package.SetSite(this);
            }
            return package;
        }

        public Package FindPackage(Guid guid)
        {
            Package package;
            return _packages.TryGetValue(guid, out package) ? package : null;
        }

        int IVsRegisterProjectTypes.RegisterProjectType(ref Guid rguidProjType, IVsProjectFactory pVsPF, out uint pdwCookie)
        {
            pdwCookie = _nextCookie++;
            _factories[pdwCookie] = new KeyValuePair<Guid, IVsProjectFactory>(rguidProjType, pVsPF);
            return VSConstants.S_OK;
        }

        int IVsRegisterProjectTypes.UnregisterProjectType(uint dwCookie)
        {
            return _factories.Remove(dwCookie) ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }

        /// <summary>The project types that packages registered, with their factories.</summary>
        public IEnumerable<KeyValuePair<Guid, IVsProjectFactory>> ProjectFactories
        {
            get { return _factories.Values; }
        }

        #endregion

        #region projects

        /// <summary>
        /// Opens a project file: the base C#/VB project reads it, and when its ProjectTypeGuids name a registered
        /// flavor, that flavor's factory creates the outer project, which is joined to the base project as the IDE
        /// does (SetInnerProject, InitializeForOuter, OnAggregationComplete). The project joins the solution.
        /// </summary>
        public IVsHierarchy OpenProject(string projectFile)
        {
            projectFile = Path.GetFullPath(projectFile);
            var baseProject = WebProject.IsWebProject(projectFile) ? new WebProject(projectFile, this) : new BaseProject(projectFile, this);
            IVsHierarchy project = baseProject;
            string typeGuids = baseProject.File.GetProperty("ProjectTypeGuids", null, false) ?? "";
            foreach (string type in typeGuids.Split(';').Reverse().Skip(1))
            {
                Guid flavorType;
                if (!Guid.TryParse(type, out flavorType) || flavorType == WebProject.WebApplicationType)
                    continue;
                var factory = _factories.Values.FirstOrDefault(f => f.Key == flavorType).Value as IVsAggregatableProjectFactory;
                if (factory == null)
                    throw new InvalidOperationException("No package registered the project type " + type + ".");
                IntPtr outerUnknown;
                ErrorHandler.ThrowOnFailure(factory.PreCreateForOuter(IntPtr.Zero, out outerUnknown));
                var outer = Marshal.GetObjectForIUnknown(outerUnknown);
                var aggregate = (IVsAggregatableProject)outer;
                baseProject.Outer = outer;
                ErrorHandler.ThrowOnFailure(aggregate.SetInnerProject(Marshal.GetIUnknownForObject(project)));
                ErrorHandler.ThrowOnFailure(aggregate.SetAggregateProjectTypeGuids(typeGuids));
                IntPtr unused;
                int canceled;
                Guid iid = VSConstants.IID_IUnknown;
                ErrorHandler.ThrowOnFailure(aggregate.InitializeForOuter(projectFile, Path.GetDirectoryName(projectFile), baseProject.Name, 0, ref iid, out unused, out canceled));
                if (canceled != 0)
                    return null;
                project = (IVsHierarchy)outer;
                int hr = aggregate.OnAggregationComplete();
                if (ErrorHandler.Failed(hr))
                {
                    // The flavor refused the load: the IDE reports it and lets the project go.
                    Print("The project {0} was not opened (0x{1:X8}).", projectFile, hr);
                    project.Close();
                    return null;
                }
            }
            Solution.Add(project, baseProject);
            return project;
        }

        /// <summary>
        /// The project's properties as the IDE shows them: the extender that a package's provider gives the
        /// project's browse object under its browse CATID.
        /// </summary>
        public object ProjectExtender(IVsHierarchy project)
        {
            object browseObject, catid;
            project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_BrowseObject, out browseObject);
            project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID2.VSHPROPID_BrowseObjectCATID, out catid);
            return Solution.GetExtenders((string)catid, browseObject).FirstOrDefault();
        }

        /// <summary>
        /// Upgrades an old project file as the IDE does before opening it: each flavor factory that its
        /// ProjectTypeGuids name checks the file, and upgrades it when it has to; what the upgrade tells the
        /// logger is printed. True when the file was upgraded and saved.
        /// </summary>
        public bool UpgradeProject(string projectFile)
        {
            projectFile = Path.GetFullPath(projectFile);
            var storage = new UpgradeBuildPropertyStorage(new MSBuildFile(projectFile));
            var logger = new UpgradeLogger(this);
            bool upgraded = false;
            string typeGuids = storage.File.GetProperty("ProjectTypeGuids", null, false) ?? "";
            foreach (string type in typeGuids.Split(';'))
            {
                Guid flavorType;
                Guid.TryParse(type, out flavorType);
                var factory = _factories.Values.FirstOrDefault(f => f.Key == flavorType).Value as IVsProjectFlavorUpgradeViaFactory;
                if (factory == null)
                    continue;
                int required;
                Guid newFactory;
                ErrorHandler.ThrowOnFailure(factory.UpgradeProjectFlavor_CheckOnly(projectFile, storage, null, null, logger, out required, out newFactory));
                if (required == 0)
                    continue;
                ErrorHandler.ThrowOnFailure(factory.UpgradeProjectFlavor(projectFile, storage, null, null, logger, out required, new string[1], new string[1], out newFactory));
                upgraded = true;
            }
            if (upgraded)
                storage.File.Save();
            Print(upgraded ? "upgraded {0}" : "{0} needs no upgrade", projectFile);
            return upgraded;
        }

        class UpgradeLogger : IVsUpgradeLogger
        {
            readonly Ide _ide;

            public UpgradeLogger(Ide ide)
            {
                _ide = ide;
            }

            public int LogMessage(uint ErrorLevel, string pszProject, string pszSource, string pszDescription)
            {
                _ide.Print("upgrade log: {0}: {1}", pszProject, pszDescription);
                return VSConstants.S_OK;
            }
        }

        /// <summary>Closes the solution's projects and disposes the packages, as the IDE does when it exits.</summary>
        public void Close()
        {
            Solution.CloseAll();
            foreach (var package in _packages.Values)
                package.Dispose();
            _packages.Clear();
        }

        #endregion

        /// <summary>Writes registration keys below a root, as the IDE's setup does for a package's attributes.</summary>
        class RegistryContext : RegistrationAttribute.RegistrationContext
        {
            readonly RegistryKey _hive;
            readonly string _root;

            public RegistryContext(RegistryKey hive, string root)
            {
                _hive = hive;
                _root = root;
            }

            public override RegistrationAttribute.Key CreateKey(string name)
            {
                return new RegistryContextKey(_hive.CreateSubKey(_root + "\\" + name));
            }
        }

        class RegistryContextKey : RegistrationAttribute.Key
        {
            readonly RegistryKey _key;

            public RegistryContextKey(RegistryKey key)
            {
                _key = key;
            }

            public override void SetValue(string valueName, object value)
            {
                _key.SetValue(valueName ?? "", value is bool ? ((bool)value ? 1 : 0) : value);
            }

            public override RegistrationAttribute.Key CreateSubkey(string name)
            {
                return new RegistryContextKey(_key.CreateSubKey(name));
            }

            public override void Close()
            {
                _key.Close();
            }
        }

        /// <summary>A COM object of the IDE: it can be cast to any interface, and a call reaches the handler's method of that name.</summary>
        class ComObject : RealProxy, IRemotingTypeInfo
        {
            readonly object _handler;

            public ComObject(object handler) : base(typeof(MarshalByRefObject))
            {
                _handler = handler;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInterface;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                MethodInfo method = _handler.GetType().GetMethod(call.MethodName);
                if (method == null)
                    return new ReturnMessage(new NotImplementedException(call.MethodName), call);
                object result = method.Invoke(_handler, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }
    }
}
