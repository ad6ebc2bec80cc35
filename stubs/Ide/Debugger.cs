// The IDE stand-in's own part: the debugger (IVsDebugger, IVsDebugger2) and the IDE's Start Debugging (F5) and
// Start Without Debugging (Ctrl+F5) commands. The debugger reads back each target that it is asked to launch and
// prints it (operation, program or URL, arguments, folder, options, launch flags, engines); it starts nothing.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace IdeStandIn
{
    public class Debugger : IVsDebugger, IVsDebugger2
    {
        readonly Ide _ide;
        readonly Sinks<IVsDebuggerEvents> _sinks = new Sinks<IVsDebuggerEvents>();

        public Debugger(Ide ide)
        {
            _ide = ide;
        }

        /// <summary>The debugger starts nothing, so it never leaves design mode.</summary>
        public int GetMode(DBGMODE[] pdbgmode)
        {
            pdbgmode[0] = DBGMODE.DBGMODE_Design;
            return VSConstants.S_OK;
        }

        public int AdviseDebuggerEvents(IVsDebuggerEvents pSink, out uint pdwCookie)
        {
            return _sinks.Advise(pSink, out pdwCookie);
        }

        public int UnadviseDebuggerEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }

        /// <summary>Reads the targets back from the caller's memory and prints each; it launches none.</summary>
        public int LaunchDebugTargets2(uint DebugTargetCount, IntPtr pDebugTargets)
        {
            int size = Marshal.SizeOf(typeof(VsDebugTargetInfo2));
            for (int i = 0; i < DebugTargetCount; i++)
            {
                var target = (VsDebugTargetInfo2)Marshal.PtrToStructure(pDebugTargets + i * size, typeof(VsDebugTargetInfo2));
                bool noDebug = (target.LaunchFlags & (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_NoDebug) != 0;
                _ide.Print("debugger: {0} {1} {2}", noDebug ? "run without debugging" : "debug",
                    Enum.GetName(typeof(DEBUG_LAUNCH_OPERATION), target.dlo) ?? target.dlo.ToString(), target.bstrExe);
                _ide.Print("  arguments: {0}", target.bstrArg);
                _ide.Print("  folder: {0}", target.bstrCurDir);
                _ide.Print("  options: {0}", target.bstrOptions);
                if (target.dlo == (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning)
                    _ide.Print("  process: {0}", target.dwProcessId);
                _ide.Print("  launch flags: {0}", LaunchFlagNames(target.LaunchFlags));
                var engines = Enumerable.Range(0, (int)target.dwDebugEngineCount)
                    .Select(n => (Guid)Marshal.PtrToStructure(target.pDebugEngines + n * Marshal.SizeOf(typeof(Guid)), typeof(Guid)));
                _ide.Print("  engines: {0}", string.Join(", ", engines.Select(EngineName)));
                if (target.guidLaunchDebugEngine != Guid.Empty)
                    _ide.Print("  launch engine: {0}", EngineName(target.guidLaunchDebugEngine));
            }
            return VSConstants.S_OK;
        }

        static string LaunchFlagNames(uint flags)
        {
            var names = new[] { typeof(__VSDBGLAUNCHFLAGS), typeof(__VSDBGLAUNCHFLAGS2), typeof(__VSDBGLAUNCHFLAGS3), typeof(__VSDBGLAUNCHFLAGS4) }
                .SelectMany(type => Enum.GetValues(type).Cast<object>().Where(v => (flags & Convert.ToUInt32(v)) != 0).Select(v => Enum.GetName(type, v)));
            return string.Join("|", names);
        }

        /// <summary>An engine by the name that its package registered (AD7Metrics\Engine\{guid}), or its GUID alone.</summary>
        static string EngineName(Guid engine)
        {
            string id = engine.ToString("B").ToUpperInvariant();
            using (var key = Registry.LocalMachine.OpenSubKey(Ide.RegistryRoot + @"\AD7Metrics\Engine\" + id))
                return key == null ? id : key.GetValue("") + " " + id;
        }
    }

    public partial class Ide
    {
        /// <summary>
        /// The IDE's Start Debugging (F5) and, with noDebug, Start Without Debugging (Ctrl+F5): the startup project (the
        /// solution's StartupProjects, else its first project) is asked in its active configuration whether it can
        /// launch, then to launch. A failed launch shows its error in a message box. True when the launch succeeded.
        /// </summary>
        public bool StartDebugging(bool noDebug)
        {
            var startup = Solution.FindByUniqueName(Solution.StartupProjects as string ?? "") ?? Solution.Projects.FirstOrDefault();
            if (startup == null)
                return false;
            var active = new IVsProjectCfg[1];
            var buildManager = (IVsSolutionBuildManager)GetService(typeof(IVsSolutionBuildManager));
            ErrorHandler.ThrowOnFailure(buildManager.FindActiveProjectCfg(IntPtr.Zero, IntPtr.Zero, startup, active));
            var cfg = ((BaseProjectCfg)active[0]).CfgType<IVsDebuggableProjectCfg>();
            uint flags = noDebug ? (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_NoDebug : 0;
            int canLaunch = 0;
            if (cfg == null || ErrorHandler.Failed(cfg.QueryDebugLaunch(flags, out canLaunch)) || canLaunch == 0)
            {
                Print("{0} cannot be started.", Solution.UniqueNameOf(Solution.BaseOf(startup)));
                return false;
            }

            // The error info that COM interop records when an exception becomes the HRESULT that a call returns: Mono
            // records none, so the IDE shows the last line that the package traced during the call (it traces each
            // exception that it turns into an HRESULT), else the HRESULT's own message.
            var trace = new System.IO.StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(trace);
            System.Diagnostics.Trace.Listeners.Add(listener);
            int hr;
            try
            {
                hr = cfg.DebugLaunch(flags);
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            if (ErrorHandler.Succeeded(hr))
                return true;
            string error = trace.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault()?.Trim()
                ?? Marshal.GetExceptionForHR(hr).Message;
            MessageBox.Show(error, "IDE stand-in", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }
}
