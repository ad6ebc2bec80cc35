// The IDE stand-in's own part: the configurations of the base C#/VB project ("Debug|AnyCPU", ... as the
// project file's property groups name them), their provider, and the build side of a configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

namespace IdeStandIn
{
    public class BaseCfgProvider : IVsCfgProvider2, IVsProjectCfgProvider
    {
        readonly BaseProject _project;
        readonly Dictionary<string, BaseProjectCfg> _cfgs = new Dictionary<string, BaseProjectCfg>(StringComparer.OrdinalIgnoreCase);
        readonly Sinks<IVsCfgProviderEvents> _sinks = new Sinks<IVsCfgProviderEvents>();

        public BaseCfgProvider(BaseProject project) { _project = project; }

        public BaseProject Project { get { return _project; } }

        /// <summary>The configurations of the project file, one object per "Configuration|Platform".</summary>
        public IList<BaseProjectCfg> Configurations
        {
            get { return _project.ConfigurationNames.Select(Cfg).ToList(); }
        }

        public BaseProjectCfg ActiveCfg { get { return Cfg(_project.ActiveConfigurationName); } }

        public BaseProjectCfg Cfg(string canonicalName)
        {
            BaseProjectCfg cfg;
            if (!_cfgs.TryGetValue(canonicalName, out cfg))
                _cfgs[canonicalName] = cfg = new BaseProjectCfg(_project, this, canonicalName);
            return cfg;
        }

        public int GetCfgOfName(string pszCfgName, string pszPlatformName, out IVsCfg ppCfg)
        {
            string name = pszCfgName + "|" + (string.IsNullOrEmpty(pszPlatformName) ? "AnyCPU" : pszPlatformName);
            ppCfg = _project.ConfigurationNames.Contains(name, StringComparer.OrdinalIgnoreCase) ? Cfg(name) : null;
            return ppCfg == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int AdviseCfgProviderEvents(IVsCfgProviderEvents pCPE, out uint pdwCookie)
        {
            return _sinks.Advise(pCPE, out pdwCookie);
        }

        public int UnadviseCfgProviderEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }
    }

    public partial class BaseProjectCfg : IVsProjectCfg2
    {
        readonly BaseProject _project;
        readonly BaseCfgProvider _provider;
        IVsProjectFlavorCfg _flavorCfg;
        BaseBuildableCfg _buildable;

        public BaseProjectCfg(BaseProject project, BaseCfgProvider provider, string canonicalName)
        {
            _project = project;
            _provider = provider;
            CanonicalName = canonicalName;
        }

        public BaseProject Project { get { return _project; } }
        public string CanonicalName { get; private set; }
        public string ConfigurationName { get { return CanonicalName.Split('|')[0]; } }
        public string PlatformName { get { return CanonicalName.Split('|')[1]; } }

        /// <summary>The configuration property of the project file in this configuration, evaluated.</summary>
        public string GetProperty(string name) { return _project.GetEvaluatedProperty(name, CanonicalName, false); }

        /// <summary>The full path of the output folder (OutputPath of this configuration).</summary>
        public string OutputDirectory
        {
            get { return Path.GetFullPath(Path.Combine(_project.ProjectDirectory, (GetProperty("OutputPath") ?? "").Replace('\\', Path.DirectorySeparatorChar))); }
        }

        /// <summary>The assembly that a build of this configuration writes.</summary>
        public string OutputAssembly
        {
            get
            {
                string ext = string.Equals(GetProperty("OutputType"), "Exe", StringComparison.OrdinalIgnoreCase) || string.Equals(GetProperty("OutputType"), "WinExe", StringComparison.OrdinalIgnoreCase) ? ".exe" : ".dll";
                return Path.Combine(OutputDirectory, (GetProperty("AssemblyName") ?? _project.Name) + ext);
            }
        }

        /// <summary>
        /// The flavor's configuration object for this configuration (IVsProjectFlavorCfgProvider.CreateProjectFlavorCfg
        /// on the outer project), created once; null when the outer project has no flavor configurations.
        /// </summary>
        public IVsProjectFlavorCfg FlavorCfg
        {
            get
            {
                var provider = _project.Outer as IVsProjectFlavorCfgProvider;
                if (_flavorCfg == null && provider != null)
                    provider.CreateProjectFlavorCfg(this, out _flavorCfg);
                return _flavorCfg;
            }
        }

        /// <summary>
        /// The configuration object that answers an interface, as the IDE asks a configuration for one: the flavor's
        /// configuration first (get_CfgType), else this object when it has the interface; null when none has it.
        /// </summary>
        public T CfgType<T>() where T : class
        {
            var flavor = FlavorCfg;
            var iid = typeof(T).GUID;
            IntPtr pointer;
            if (flavor != null && ErrorHandler.Succeeded(flavor.get_CfgType(ref iid, out pointer)) && pointer != IntPtr.Zero)
            {
                try { return Marshal.GetObjectForIUnknown(pointer) as T; }
                finally { Marshal.Release(pointer); }
            }
            return this as T;
        }

        // IVsCfg
        public int get_DisplayName(out string name) { name = CanonicalName; return VSConstants.S_OK; }
        public int get_IsDebugOnly(out int fDebug) { fDebug = ConfigurationName.Equals("Debug", StringComparison.OrdinalIgnoreCase) ? 1 : 0; return VSConstants.S_OK; }
        public int get_IsReleaseOnly(out int fRelease) { fRelease = ConfigurationName.Equals("Release", StringComparison.OrdinalIgnoreCase) ? 1 : 0; return VSConstants.S_OK; }

        // IVsProjectCfg
        public int get_CanonicalName(out string name) { name = CanonicalName; return VSConstants.S_OK; }

        public int get_BuildableProjectCfg(out IVsBuildableProjectCfg pb)
        {
            pb = _buildable ?? (_buildable = new BaseBuildableCfg(this));
            return VSConstants.S_OK;
        }

        public int get_ProjectCfgProvider(out IVsProjectCfgProvider p) { p = _provider; return VSConstants.S_OK; }
        public int get_IsPackaged(out int pkgd) { pkgd = 0; return VSConstants.S_OK; }
        public int get_IsSpecifyingOutputSupported(out int f) { f = 0; return VSConstants.S_OK; }
        public int get_Platform(out Guid platform) { platform = Guid.Empty; return VSConstants.E_NOTIMPL; }
        public int get_RootURL(out string root) { root = new Uri(OutputDirectory + Path.DirectorySeparatorChar).AbsoluteUri; return VSConstants.S_OK; }
        public int get_TargetCodePage(out uint target) { target = 0; return VSConstants.E_NOTIMPL; }
        public int get_UpdateSequenceNumber(OleInterop.ULARGE_INTEGER[] li) { return VSConstants.E_NOTIMPL; }
        public int EnumOutputs(out IVsEnumOutputs eo) { eo = null; return VSConstants.E_NOTIMPL; }
        public int OpenOutput(string name, out IVsOutput output) { output = null; return VSConstants.E_NOTIMPL; }
    }

    /// <summary>
    /// The build side of a configuration. It runs no compiler; its up-to-date check is real: the output assembly
    /// exists and is newer than the project file and every file of the project.
    /// </summary>
    public class BaseBuildableCfg : IVsBuildableProjectCfg
    {
        readonly BaseProjectCfg _cfg;
        readonly Sinks<IVsBuildStatusCallback> _callbacks = new Sinks<IVsBuildStatusCallback>();

        public BaseBuildableCfg(BaseProjectCfg cfg) { _cfg = cfg; }

        public bool IsUpToDate
        {
            get
            {
                string output = _cfg.OutputAssembly;
                if (!File.Exists(output))
                    return false;
                DateTime built = File.GetLastWriteTimeUtc(output);
                var inputs = _cfg.Project.Nodes.Where(n => n.Element != null && !n.IsFolder).Select(n => n.FullPath)
                    .Concat(new[] { _cfg.Project.FullPath });
                return inputs.All(f => !File.Exists(f) || File.GetLastWriteTimeUtc(f) <= built);
            }
        }

        public int AdviseBuildStatusCallback(IVsBuildStatusCallback pIVsBuildStatusCallback, out uint pdwCookie)
        {
            return _callbacks.Advise(pIVsBuildStatusCallback, out pdwCookie);
        }

        public int UnadviseBuildStatusCallback(uint dwCookie)
        {
            return _callbacks.Unadvise(dwCookie);
        }

        public int QueryStartBuild(uint dwOptions, int[] pfSupported, int[] pfReady) { return Answer(pfSupported, 0, pfReady); }
        public int QueryStartClean(uint dwOptions, int[] pfSupported, int[] pfReady) { return Answer(pfSupported, 0, pfReady); }
        public int QueryStartUpToDateCheck(uint dwOptions, int[] pfSupported, int[] pfReady) { return Answer(pfSupported, 1, pfReady); }

        static int Answer(int[] supported, int value, int[] ready)
        {
            if (supported != null && supported.Length > 0) supported[0] = value;
            if (ready != null && ready.Length > 0) ready[0] = 1;
            return VSConstants.S_OK;
        }

        public int QueryStatus(out int pfBuildDone) { pfBuildDone = 1; return VSConstants.S_OK; }
        /// <summary>
        /// StartBuild and StartClean return E_NOTIMPL, and QueryStartBuild and QueryStartClean
        /// report them as not supported, so this stub never compiles or cleans anything. Visual
        /// Studio's C# and VB projects, by contrast, run the MSBuild build and clean targets here.
        /// Only the up-to-date check is answered, and only from file timestamps.
        /// </summary>
        public int StartBuild(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions) { return VSConstants.E_NOTIMPL; }
        public int StartClean(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions) { return VSConstants.E_NOTIMPL; }

        /// <summary>S_OK when the output is up to date, E_FAIL when a build is needed.</summary>
        public int StartUpToDateCheck(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            return IsUpToDate ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        public int Stop(int fSync) { return VSConstants.S_OK; }
        public int Wait(uint dwMilliseconds, int fTickWhenMessageQNotEmpty) { return VSConstants.S_OK; }
        public int get_ProjectCfg(out IVsProjectCfg ppIVsProjectCfg) { ppIVsProjectCfg = _cfg; return VSConstants.S_OK; }
    }
}
