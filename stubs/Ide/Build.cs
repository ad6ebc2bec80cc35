// The IDE stand-in's own part: the build. The solution build manager builds a project as the IDE does, but runs
// no compiler: it raises the solution-build events to its listeners, runs the up-to-date check through the
// configuration's buildable object (the flavor's, when it gives one) and prints its answer and the files of the
// "Built" output group. The base project's configurations give that group (the output assembly, as the flavor
// customizes it) and the base project prints the targets that it is asked to build.
using System;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeStandIn
{
    public partial class SolutionBuildManager
    {
        /// <summary>
        /// Builds the project in its active configuration: up to date means built; a project that needs a build
        /// fails, since no compiler runs. True when the build succeeded.
        /// </summary>
        public bool Build(IVsHierarchy project)
        {
            var cfg = _ide.Solution.BaseOf(project).CfgProvider.ActiveCfg;
            string name = _ide.Solution.UniqueNameOf(cfg.Project);
            uint action = (uint)VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_BUILD;
            int cancel = 0;
            foreach (var listener in Listeners)
                listener.UpdateSolution_Begin(ref cancel);
            if (cancel != 0)
            {
                _ide.Print("build of {0} canceled", name);
                foreach (var listener in Listeners)
                    listener.UpdateSolution_Cancel();
                return false;
            }
            foreach (var listener in Listeners.OfType<IVsUpdateSolutionEvents2>())
                listener.UpdateProjectCfg_Begin(project, cfg, null, action, ref cancel);

            var buildable = cfg.CfgType<IVsBuildableProjectCfg>();
            int[] supported = { 0 }, ready = { 0 };
            bool upToDate = ErrorHandler.Succeeded(buildable.QueryStartUpToDateCheck(0, supported, ready)) && supported[0] != 0
                && ErrorHandler.Succeeded(buildable.StartUpToDateCheck(null, 0));
            _ide.Print(upToDate ? "up-to-date check: {0} ({1}) is up to date" : "up-to-date check: {0} ({1}) needs a build (the stand-in runs no compiler)",
                name, cfg.CanonicalName);

            foreach (var listener in Listeners.OfType<IVsUpdateSolutionEvents2>())
                listener.UpdateProjectCfg_Done(project, cfg, null, action, upToDate ? 1 : 0, 0);
            foreach (var listener in Listeners)
                listener.UpdateSolution_Done(upToDate ? 1 : 0, 0, 0);

            IVsOutputGroup built;
            if (ErrorHandler.Succeeded(cfg.OpenOutputGroup("Built", out built)))
            {
                uint[] count = new uint[1];
                built.get_Outputs(0, null, count);
                var outputs = new IVsOutput2[count[0]];
                built.get_Outputs(count[0], outputs, count);
                _ide.Print("output group Built: {0}", string.Join(", ", outputs.Take((int)count[0]).Select(o => { string path; o.get_CanonicalName(out path); return path; })));
            }
            return upToDate;
        }
    }

    public partial class BaseProjectCfg
    {
        /// <summary>
        /// The "Built" output group (the output assembly), as the flavor's configuration customizes it
        /// (IVsProjectFlavorCfgOutputGroups); the configuration has no other group.
        /// </summary>
        public int OpenOutputGroup(string szCanonicalName, out IVsOutputGroup ppIVsOutputGroup)
        {
            ppIVsOutputGroup = null;
            if (!string.Equals(szCanonicalName, "Built", StringComparison.OrdinalIgnoreCase))
                return VSConstants.E_INVALIDARG;
            ppIVsOutputGroup = new BuiltOutputGroup(this);
            var flavor = CfgType<IVsProjectFlavorCfgOutputGroups>();
            IVsOutputGroup customized;
            if (flavor != null && flavor.CustomizeOutputGroup(ppIVsOutputGroup, out customized) == VSConstants.S_OK && customized != null)
                ppIVsOutputGroup = customized;
            return VSConstants.S_OK;
        }
    }

    /// <summary>The files that a build of a configuration writes: its output assembly.</summary>
    public class BuiltOutputGroup : IVsOutputGroup
    {
        readonly BaseProjectCfg _cfg;

        public BuiltOutputGroup(BaseProjectCfg cfg)
        {
            _cfg = cfg;
        }

        public int get_CanonicalName(out string pbstrCanonicalName) { pbstrCanonicalName = "Built"; return VSConstants.S_OK; }
        public int get_DisplayName(out string pbstrDisplayName) { pbstrDisplayName = "Primary output"; return VSConstants.S_OK; }
        public int get_Description(out string pbstrDescription) { pbstrDescription = "The assembly that the build writes"; return VSConstants.S_OK; }
        public int get_KeyOutput(out string pbstrCanonicalName) { pbstrCanonicalName = _cfg.OutputAssembly; return VSConstants.S_OK; }

        public int get_Outputs(uint celt, IVsOutput2[] rgpcfg, uint[] pcActual)
        {
            if (celt > 0 && rgpcfg != null && rgpcfg.Length > 0)
                rgpcfg[0] = new FileOutput(_cfg.OutputAssembly);
            if (pcActual != null && pcActual.Length > 0)
                pcActual[0] = 1;
            return VSConstants.S_OK;
        }

        class FileOutput : IVsOutput2
        {
            readonly string _path;

            public FileOutput(string path)
            {
                _path = path;
            }

            public int get_CanonicalName(out string pbstrCanonicalName) { pbstrCanonicalName = _path; return VSConstants.S_OK; }
            public int get_DisplayName(out string pbstrDisplayName) { pbstrDisplayName = System.IO.Path.GetFileName(_path); return VSConstants.S_OK; }
            public int get_DeploySourceURL(out string pbstrDeploySourceURL) { pbstrDeploySourceURL = new Uri(_path).AbsoluteUri; return VSConstants.S_OK; }
            public int get_RootRelativeURL(out string pbstrRelativePath) { pbstrRelativePath = System.IO.Path.GetFileName(_path); return VSConstants.S_OK; }
        }
    }

    public partial class BaseProject : IVsProjectBuildSystem
    {
        /// <summary>The stand-in writes the project file when it is saved, so a batch of edits needs nothing more.</summary>
        public int StartBatchEdit() { return VSConstants.S_OK; }
        public int EndBatchEdit() { return VSConstants.S_OK; }

        /// <summary>Prints the target that it is asked to build; no compiler runs, so it does not succeed.</summary>
        public int BuildTarget(string pszTargetName, out bool pbSuccess)
        {
            Ide.Current.Print("build target {0} of {1} (the stand-in runs no compiler)", pszTargetName, Name);
            pbSuccess = false;
            return VSConstants.S_OK;
        }
    }
}
