/*
 * Supplies the Silverlight flavor's project configuration: it wraps a base configuration and an
 * optional inner flavor configuration, answers debug-related interface requests itself, and builds
 * and launches debug targets. get_CfgType returns this object for the debug interfaces. It also
 * returns lazily created output-group and buildable wrappers, and hands any other request to the
 * inner flavor. The IVsProjectCfg-style getters pass through to the base configuration, mostly
 * only when there is no inner flavor. QueryDebugTargets and DebugLaunch both go through
 * GetDebugLaunchTgts, which picks one of three builders (out-of-browser launcher, override
 * executable, or browser URL); each fills a one-element VsDebugTargetInfo2 array whose
 * pDebugEngines points at CoTaskMem that the caller must free. The three instance flags and the
 * browser URL are shared between target building and DebugLaunch, Initialize must run before any
 * other call, and Close ends the object's use.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VSPackageHelper;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// get_CfgType creates native pointers to this object with Marshal.GetComInterfaceForObject,
    /// and the attribute keeps the type out of COM registration.
    /// </summary>
    [ComVisible(false)]   //Okay for an object to be create-able, but don't register.
    internal class DebugCfg : IVsProjectFlavorCfg
                     , IVsDebuggableProjectCfg
                     , IVsQueryDebuggableProjectCfg
                     , IVsDebuggableProjectCfg2
                     , IDisposable
                {
        /// <summary>
        /// Base project configuration, the source of every pass-through answer; Close releases it
        /// if it is a COM object.
        /// </summary>
        private IVsCfg _baseCfg;
        private SLProject _project;
        /// <summary>
        /// Inner flavor configuration. While it is non-null, most getters return E_NOTIMPL instead
        /// of asking _baseCfg, and get_CfgType forwards unknown IIDs to it.
        /// </summary>
        private IVsProjectFlavorCfg _innerProjectFlavorCfg;
        /// <summary>
        /// Created on the first IVsBuildableProjectCfg request in get_CfgType and owned here, so
        /// Dispose disposes it.
        /// </summary>
        private BuildableProjectCfg _buildableProjectCfg;
        /// <summary>
        /// Created on the first IVsProjectFlavorCfgOutputGroups request and reused after that;
        /// Dispose does not clear it.
        /// </summary>
        private ProjectFlavorCfgOutputGroups _projectFlavorCfgOutputGroups;
        /// <summary>
        /// True only while QueryDebugTargets is running. Target building checks it to skip side
        /// effects, so a query neither pre-launches the browser nor copies the XAP.
        /// </summary>
        private bool _bInQueryDebugCall = false;
        /// <summary>
        /// Set by GetBrowserLaunchTarget when it started the browser itself. DebugLaunch resets it
        /// before building targets and reads it afterwards to avoid launching the browser a second
        /// time.
        /// </summary>
        private bool _bBrowserLaunchedOnUrl = false;
        /// <summary>
        /// Last URL given to GetBrowserLaunchTarget; DebugLaunch passes it to
        /// IWebBrowserService.Launch.
        /// </summary>
        private string _browserURL = "";

        /// <summary>
        /// The single debug engine written into every target, both as guidLaunchDebugEngine and as
        /// the one entry behind pDebugEngines.
        /// </summary>
        private static Guid guidSilverlightEng = new Guid("{032F4B8C-7045-4B24-ACCF-D08C9DA108FE}");
        /// <summary>
        /// Port supplier set only on targets built by GetExeLaunchTgts.
        /// </summary>
        private static Guid guidPortSupplier = new Guid("708C1ECA-FF48-11D2-904F-00C04FA302A1");

        #region construction and destruction

        //=========================================================================
        // constructor and destructors

        //=========================================================================
        internal DebugCfg()
        {   //Do nothing
        }

        //=========================================================================
        ~DebugCfg()
        {            Dispose();        }
        #endregion construction and destruction

        #region IDisposable Members
        //=========================================================================
        public void Dispose()
        {
            //We are disposed. Release our object references
            _project = null;
            // References are only dropped here, not released with ReleaseComObject; Close does the
            // releasing before it calls Dispose.
            _baseCfg = null;
            _innerProjectFlavorCfg = null;

            // The buildable wrapper is the only member this object disposes, because get_CfgType
            // created it here.
            if (_buildableProjectCfg != null)
            {
                _buildableProjectCfg.Dispose();
                _buildableProjectCfg = null;
            }
            // Stops the finalizer from running Dispose again after an explicit Dispose or Close.
            GC.SuppressFinalize(this);
        }

        //=========================================================================
        // IVsProjectFlavorCfg methods
        //=========================================================================

        //=========================================================================
        internal void Initialize(SLProject project,
                                   IVsCfg baseConfiguration,
                                      IVsProjectFlavorCfg innerConfiguration)
        {
            // No argument is checked. A null project only fails later, for example in DebugLaunch,
            // QueryDebugLaunch or any debug-target builder, where _project is dereferenced.
            _project = project;
            _baseCfg = baseConfiguration;
            _innerProjectFlavorCfg = innerConfiguration;
        }

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int get_CfgType(ref Guid iidCfg, out IntPtr ppCfg)
        {
            // Each branch below sets ppCfg only when it recognises iidCfg. The IntPtr.Zero test at
            // the end then decides between success, the inner flavor and E_NOINTERFACE.
            ThreadHelper.ThrowIfNotOnUIThread();

            ppCfg = IntPtr.Zero;

            if (iidCfg == typeof(IVsDebuggableProjectCfg).GUID)
            {
                // GetComInterfaceForObject returns a pointer with a reference already added, which
                // the native caller is responsible for releasing.
                ppCfg = Marshal.GetComInterfaceForObject(this, typeof(IVsDebuggableProjectCfg));
            }
            else if (iidCfg == typeof(IVsQueryDebuggableProjectCfg).GUID)
            {
                ppCfg = Marshal.GetComInterfaceForObject(this, typeof(IVsQueryDebuggableProjectCfg));
            }
            else if (iidCfg == typeof(IVsDebuggableProjectCfg2).GUID)
            {
                ppCfg = Marshal.GetComInterfaceForObject(this, typeof(IVsDebuggableProjectCfg2));
            }
            else if (iidCfg == typeof(IVsProjectFlavorCfgOutputGroups).GUID)
            {
                // Lazy creation, so repeated requests return pointers to the same wrapper
                // instance.
                if (_projectFlavorCfgOutputGroups == null)
                {
                    _projectFlavorCfgOutputGroups = new ProjectFlavorCfgOutputGroups(_project);
                }
                ppCfg = Marshal.GetComInterfaceForObject(_projectFlavorCfgOutputGroups,
                                                         typeof(IVsProjectFlavorCfgOutputGroups));
            }
            else if (iidCfg == typeof(IVsBuildableProjectCfg).GUID)
            {
                // The wrapper needs the base configuration's buildable cfg.
                // get_BuildableProjectCfg only supplies it when there is no inner flavor and
                // _baseCfg is an IVsProjectCfg.
                if (_buildableProjectCfg == null)
                {
                    IVsBuildableProjectCfg prjCfg;
                    int hr = get_BuildableProjectCfg(out prjCfg);
                    // On failure that HRESULT (for example E_NOTIMPL) is returned at once with
                    // ppCfg still zero, and the request is not forwarded to the inner flavor.
                    if (NativeMethods.Failed(hr))
                    {
                        return hr;
                    }
                    _buildableProjectCfg = new BuildableProjectCfg(_project, prjCfg);
                }

                ppCfg = Marshal.GetComInterfaceForObject(_buildableProjectCfg,
                                                         typeof(IVsBuildableProjectCfg));
            }

            // Any IID not handled above reaches here with ppCfg at zero. Example: a request for
            // IVsProjectCfg is answered by the inner flavor if present, otherwise with
            // E_NOINTERFACE.
            if (ppCfg == IntPtr.Zero)
            {
                if (_innerProjectFlavorCfg != null)
                {
                    return _innerProjectFlavorCfg.get_CfgType(ref iidCfg, out ppCfg);
                }

                return VSConstants.E_NOINTERFACE;
            }
            return VSConstants.S_OK;
        }

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int Close()
        {
            // The inner flavor is closed before its reference is released, because it cannot be
            // called after ReleaseComObject. Its HRESULT becomes this method's result, while the
            // cleanup below runs either way.
            ThreadHelper.ThrowIfNotOnUIThread();
            int hr = VSConstants.S_OK;
            if (_innerProjectFlavorCfg != null)
            {
                hr = _innerProjectFlavorCfg.Close();
            }

            _project = null;
            if (_baseCfg != null)
            {
                // ReleaseComObject applies only to runtime-callable wrappers; a managed
                // implementation is just dropped.
                if (Marshal.IsComObject(_baseCfg))
                {
                    Marshal.ReleaseComObject(_baseCfg);
                }
                _baseCfg = null;
            }
            if (_innerProjectFlavorCfg != null)
            {
                if (Marshal.IsComObject(_innerProjectFlavorCfg))
                {
                    Marshal.ReleaseComObject(_innerProjectFlavorCfg);
                }
                _innerProjectFlavorCfg = null;
            }

            // Dispose disposes the buildable wrapper and suppresses finalization, completing the
            // shutdown.
            Dispose();

            return hr;
        }

        //=========================================================================
        // IVsProjectCfg methods
        //=========================================================================

        //=========================================================================
        public virtual int get_DisplayName(out string name)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            // Pass-through pattern shared by most getters below. The base answers only when no
            // inner flavor exists; otherwise the out value gets a default and E_NOTIMPL tells the
            // caller this flavor has no answer of its own.
            if (_innerProjectFlavorCfg == null && _baseCfg != null)
            {
                return _baseCfg.get_DisplayName(out name);
            }
            name = "";
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_IsDebugOnly(out int fDebug)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Same pass-through rule as get_DisplayName, with fDebug set to 0 when not answered.
            if (_innerProjectFlavorCfg == null && _baseCfg != null)
            {
                return _baseCfg.get_IsDebugOnly(out fDebug);
            }
            fDebug = 0;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_IsReleaseOnly(out int fRelease)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Same pass-through rule, with fRelease set to 0 when not answered.
            if (_innerProjectFlavorCfg == null && _baseCfg != null)
            {
                return _baseCfg.get_IsReleaseOnly(out fRelease);
            }
            fRelease = 0;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        // IVsProjectCfg2 methods
        //=========================================================================

        //=========================================================================
        public virtual int EnumOutputs(out IVsEnumOutputs eo)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Unlike most getters, this one does not check _innerProjectFlavorCfg, so the base
            // answers even when an inner flavor exists.
            if (_baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).EnumOutputs(out eo);
            }
            eo = null;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_BuildableProjectCfg(out IVsBuildableProjectCfg pb)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // get_CfgType relies on this method when it builds the buildable wrapper, so this
            // condition also decides whether IVsBuildableProjectCfg can be supplied.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_BuildableProjectCfg(out pb);
            }
            pb = null;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_CanonicalName(out string name)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_CanonicalName(out name);
            }
            name = "";
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_IsPackaged(out int pkgd)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // When not passed through, pkgd is 0 and S_FALSE is returned instead of E_NOTIMPL.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_IsPackaged(out pkgd);
            }
            pkgd = 0;
            return VSConstants.S_FALSE; // S_FALSE indicates that the project does NOT support packaging
        }

        //=========================================================================
        public virtual int get_IsSpecifyingOutputSupported(out int f)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_IsSpecifyingOutputSupported(out f);
            }
            f = 0;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_Platform(out Guid platform)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // If the flavor is doing pass-through, call the base implementation.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_Platform(out platform);
            }
            // Guid.Empty is returned when the base is not asked.
            platform = Guid.Empty;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_ProjectCfgProvider(out IVsProjectCfgProvider p)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // If the flavor is doing pass-through, call the base implementation.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_ProjectCfgProvider(out p);
            }
            p = null;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_RootURL(out string root)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // If the flavor is doing pass-through, call the base implementation.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                // When not passed through, root is set to an empty string rather than null.
                return ((IVsProjectCfg)_baseCfg).get_RootURL(out root);
            }
            root = "";
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_TargetCodePage(out uint target)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // If the flavor is doing pass-through, call the base implementation.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_TargetCodePage(out target);
            }
            target = 0;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int get_UpdateSequenceNumber(Microsoft.VisualStudio.OLE.Interop.ULARGE_INTEGER[] li)
        {
            // On the E_NOTIMPL path the caller's li array is left untouched.
            ThreadHelper.ThrowIfNotOnUIThread();
            // If the flavor is doing pass-through, call the base implementation.
            if (_innerProjectFlavorCfg == null && _baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).get_UpdateSequenceNumber(li);
            }
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        public virtual int OpenOutput(string name, out IVsOutput output)
        {
            // Like EnumOutputs, this ignores the inner flavor and only needs an IVsProjectCfg
            // base.
            ThreadHelper.ThrowIfNotOnUIThread();

            // If the flavor is doing pass-through, call the base implementation.
            if (_baseCfg != null &&
                _baseCfg is IVsProjectCfg)
            {
                return ((IVsProjectCfg)_baseCfg).OpenOutput(name, out output);
            }
            output = null;
            return VSConstants.E_NOTIMPL;
        }

        //=========================================================================
        // IVsDebuggableProjectCfg methods
        //=========================================================================

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int QueryDebugTargets
        (
            uint grfLaunch,                         //      Launch flags. See _DBGLAUNCHFLAGS
            uint cTargets,                          //      Array size of pDebugTargetInfo
            VsDebugTargetInfo2[] rgDebugTargetInfo, // out [cTargets] debugger info structures
            uint[] cActual                          // out actual # of array elements used
        )
        {
            // Two-phase protocol. A call with cTargets 0 asks only for the count in cActual[0]; a
            // second call passes an array of at least that size. Target building always yields one
            // target or throws, so with cTargets 0 this returns S_OK and cActual[0] = 1.
            ThreadHelper.ThrowIfNotOnUIThread();
            int hr = VSConstants.S_OK;
            VsDebugTargetInfo2[] targets = null;

            try
            {
                // Set before building targets so the builders skip side effects: no browser
                // pre-launch and no XAP copy during a query.
                _bInQueryDebugCall = true;
                bool bBrowserIsIE = false;

                GetDebugLaunchTgts(ref targets, grfLaunch, out bBrowserIsIE);
                if (cActual != null)
                {
                    // The count is written even on a count-only call, which is how the caller
                    // learns how big an array to pass next.
                    cActual[0] = (uint)targets.GetLength(0);
                }

                if (cTargets == 0)
                {
                    return hr;  // The caller just wants a count of how many there are
                }

                // Each struct is copied along with its pDebugEngines pointer. On this success path
                // the engine memory belongs to the caller and the finally block does not free it.
                if (cTargets >= targets.GetLength(0))
                {
                    int ipTgt = 0;
                    foreach (VsDebugTargetInfo2 tgt in targets)
                    {
                        rgDebugTargetInfo[ipTgt] = tgt;
                        ipTgt++;
                    }
                    return hr;
                }
                // An array smaller than the target count is rejected. The failing hr makes the
                // finally block free the engine memory that was never handed out.
                hr = VSConstants.E_INVALIDARG;
                return hr;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Exception : " + exc.Message);
                // The exception is turned into an HRESULT for the COM caller; hr is set before the
                // finally block runs, so the cleanup sees the failure.
                hr = Marshal.GetHRForException(exc);
                return hr;
            }
            finally
            {
                if (targets != null)
                {
                    // Engine memory is freed only when ownership was not passed on: a count-only
                    // call or any failure. Example: cTargets 0 leaves hr at S_OK, yet the block is
                    // freed here.
                    if (cTargets == 0 || NativeMethods.Failed(hr))
                    {
                        // The call has already failed. The called to the LaunchDebugTargets method has already been aborted.  Marshal.StructureToPtr() is not called, the allocated memory for pDebugEngines must be freed here
                        foreach (VsDebugTargetInfo2 tgt in targets)
                        {
                            // A builder that threw before allocating leaves pDebugEngines at zero,
                            // and this check skips it.
                            if (tgt.pDebugEngines != IntPtr.Zero)
                                Marshal.FreeCoTaskMem(tgt.pDebugEngines);
                        }
                    }
                }
                // Cleared in finally so an exception cannot leave later DebugLaunch calls seeing
                // the flag set.
                _bInQueryDebugCall = false;
            }
        }

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int DebugLaunch(uint grfLaunch)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Run blocks the calling UI thread until the async delegate finishes, so the method
            // keeps a synchronous HRESULT signature while awaiting GetServiceAsync.
            return ThreadHelper.JoinableTaskFactory.Run<int>(async delegate
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                int hr = VSConstants.S_OK;
                bool bDebugLaunchIsValid;

                // Notify our project we are startting a debug Launch
                _project.OnBeforeDebugLaunch(out bDebugLaunchIsValid);

                // Check if it's ok to continue with Debug Launch
                if (bDebugLaunchIsValid == false)
                {
                    return hr;
                }

                // Both flags are reset so that GetBrowserLaunchTarget may pre-launch the browser
                // and can record that it did.
                _bInQueryDebugCall = false;
                _bBrowserLaunchedOnUrl = false;
                VsDebugTargetInfo2[] info = null; // Info structure to give to the debugger.
                try
                {
                    bool bBrowserIsIE;

                    // Built with _bInQueryDebugCall false, so side effects such as launching the
                    // browser or copying the XAP can happen here.
                    GetDebugLaunchTgts(ref info, grfLaunch, out bBrowserIsIE);

                    IVsUIShell shell = (IVsUIShell)((IServiceProvider)_project).GetService(typeof(SVsUIShell));
                    IVsDebugger2 dbg2 = (IVsDebugger2)((IServiceProvider)_project).GetService(typeof(IVsDebugger));

                    // The debugger takes a contiguous unmanaged array, so the buffer size is the
                    // target count times the struct size. With the usual single target that is one
                    // struct.
                    IntPtr pVsDebugTargetInfo2Array = Marshal.AllocCoTaskMem(info.Length * Marshal.SizeOf(info[0]));

                    int byteOffset = 0;
                    foreach (VsDebugTargetInfo2 infoRef in info)
                    {
                        // Each struct is marshalled at its byte offset; false means no old
                        // contents at the destination are freed.
                        Marshal.StructureToPtr(infoRef, pVsDebugTargetInfo2Array + byteOffset, false);
                        byteOffset += Marshal.SizeOf(info[0]);
                    }

                    try
                    {
                        uint cInfoCount = (uint)info.GetLength(0);
                        bool bAllTargetsAlreadyRunning = false;
                        // The all-already-running check runs only without debugging. Example:
                        // Ctrl+F5 (DBGLAUNCH_NoDebug set) with IE already running gives one
                        // DLO_AlreadyRunning target, so LaunchDebugTargets2 is skipped. A
                        // debugging launch always calls it.
                        if (!IsDebugging(grfLaunch))
                        {
                            bAllTargetsAlreadyRunning = true;
                            foreach (VsDebugTargetInfo2 target in info)
                            {
                                if (target.dlo != (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning)
                                {
                                    bAllTargetsAlreadyRunning = false;
                                    break;
                                }
                            }
                        }
                        if (bAllTargetsAlreadyRunning)
                        {
                            // We want to "refresh" to a running application. Don't launch a process, just let Silverlight know that it should have a process.
                        }
                        else
                        {
                            // Launch all debug targets
                            ErrorHandler.ThrowOnFailure(dbg2.LaunchDebugTargets2(cInfoCount, pVsDebugTargetInfo2Array));
                        }

                        bool bRunning = false;
                        // The service may be null, in which case bRunning stays false and the
                        // browser launch below is skipped.
                        IWebBrowserService svcWeb = await _project.GetServiceAsync<IWebBrowserService>();
                        if (svcWeb != null)
                        {
                            svcWeb.IsRunning(out bRunning);
                        }
                        // Launch the browser if the LaunchDebugTargets didn't launch it but needs to be launched.  This in IE is when we are debugging 
                        // in js or do not want to debug (ctrl/F5) and there is no other existing browser instance
                        if (!_bBrowserLaunchedOnUrl & bBrowserIsIE & bRunning)
                        {
                            hr = svcWeb.Launch(_browserURL);
                            if (NativeMethods.Failed(hr))
                            {
                                // A failed launch is raised as a COMException carrying hr, so the
                                // catch below returns that same HRESULT.
                                throw new COMException(SR.GetString(SR.Project_BrowserNotLaunched), hr);
                            }
                        }
                    }
                    finally
                    {
                        // Frees only the marshalled array itself; the pDebugEngines blocks are
                        // freed by the outer finally.
                        if (pVsDebugTargetInfo2Array != IntPtr.Zero)
                        {
                            Marshal.FreeCoTaskMem(pVsDebugTargetInfo2Array);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Exception : " + exc.Message);
                    hr = Marshal.GetHRForException(exc);
                    return hr;
                }
                finally
                {
                    if (info != null)
                    {
                        // In all cases, free the memory pointed to by the pDebugEngine because the IDE either does not call the LaunchDebugTargets
                        // method OR it was already
                        foreach (VsDebugTargetInfo2 tgt in info)
                        {
                            if (tgt.pDebugEngines != IntPtr.Zero)
                                Marshal.FreeCoTaskMem(tgt.pDebugEngines);
                        }
                    }
                }
                // Success always reports S_OK, even though hr may have been set by a successful
                // browser Launch.
                return VSConstants.S_OK;
            });
        }

        /// <summary>
        /// True unless the NoDebug bit is set. Example: a Ctrl+F5 launch carries DBGLAUNCH_NoDebug,
        /// so this returns false.
        /// </summary>
        public bool IsDebugging(uint grfLaunch)
        {            return (grfLaunch & (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_NoDebug) != (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_NoDebug;
        }

        //=========================================================================
        public int QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch)
        {
            // Always returns S_OK; the answer is carried only in pfCanLaunch.
            ThreadHelper.ThrowIfNotOnUIThread();
            // if the project is not a SL project or the debug launch is being called locally (via the  right-click node menu command) we should not allow debugging
            if ((_project.IsSilverlightApplication == false) || ((grfLaunch & (uint)__VSDBGLAUNCHFLAGS4.DBGLAUNCH_DebugOnWeb) == (uint)__VSDBGLAUNCHFLAGS4.DBGLAUNCH_DebugOnWeb))
            {
                pfCanLaunch = (int)QueryDebugLaunchCanResult.CanNot;
            }
            else
            {
                pfCanLaunch = (int)QueryDebugLaunchCanResult.Can;
            }
            return VSConstants.S_OK;
        }

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        // This method fills the VsDebugTargetInfo structures in the array
        private void GetDebugLaunchTgts(ref VsDebugTargetInfo2[] info, uint grfLaunch, out bool browserIsIE)
        {
            // Fixed priority: out-of-browser start action first, then a DebugExecutable override,
            // then the browser URL. browserIsIE can only become true on the URL path.
            ThreadHelper.ThrowIfNotOnUIThread();
            browserIsIE = false; //default value

            // First, see if we need to override the launching EXE here - for OOB debugging support, for example.
            if (_project.DebugStartAction == StartAction.OfflineApplication)
            {
                // The out-of-browser path ignores any DebugExecutable override.
                GetOutOfBrowserLaunchTgts(ref info, grfLaunch);
                return;
            }

            string cmdLine;
            string workingDir;
            string overrideExe;

            // A non-empty DebugExecutable project property takes precedence over browser
            // launching.
            if (GetOverrideExe(out overrideExe, out cmdLine, out workingDir) == true)
            {
                GetExeLaunchTgts(ref info, grfLaunch, overrideExe, cmdLine, workingDir);
                return;
            }

            GetUrlLaunchTgts(ref info, grfLaunch, out browserIsIE);
            return;
        }

        //=========================================================================
        //  This method is for trying to debug an Out-Of-Browser (OOB) SL project, i.e.,
        //      a project marked as installed out of browser which has no server.
        //
        void GetOutOfBrowserLaunchTgts(ref VsDebugTargetInfo2[] info, uint grfLaunch)
        {
            // Failures here throw plain exceptions with localized messages; QueryDebugTargets and
            // DebugLaunch catch them and return HRESULTs.
            ThreadHelper.ThrowIfNotOnUIThread();
            string msg;

            // 1) Sanity check on project : 
            if (_project.EnableOutOfBrowser == false)
            {
                msg = SR.GetString(SR.Project_AppNotConfiguredForOOB, _project.ProjectName);

                throw new Exception(msg);
            }
            // 2) does a laucher exe exist at the OOB version of this app dir?
            string strSLLauncherExeFullPath = _project.OutOfBrowserLaunchMgr.GetSLLauncherExe();

            // File.Exists also returns false for a null or malformed path, so those cases get the
            // same launcher-not-found message.
            if (System.IO.File.Exists(strSLLauncherExeFullPath) == false)
            {
                msg = SR.GetString(SR.Project_OfflineLauncherNotFound, strSLLauncherExeFullPath);
                throw new Exception(msg);
            }
            // 3) Find the XAP url and the launcher command line
            string proxyUrl;
            string cmdLineOOBLaunch;

            // Check if the SL version is 3 or up by checking if supports the new "-emulate-oob" command line switch
            if (SLPackage.SLVersionSupportsOOBEmulation())
            {
                // The project installed in offline but since the "-emulate-oob" supported we will use the original XAP
                if (_project.OutOfBrowserLaunchMgr.GetOfflineXapUrlFromConsumingProject(_project.OutOfBrowserProjectToDebug, out proxyUrl))
                {
                    // With emulation support the launcher runs the XAP straight from the build
                    // output folder, so no copy into an install folder is needed.
                    cmdLineOOBLaunch = _project.OutOfBrowserLaunchMgr.GetLauncherCmdLine(Path.Combine(_project.OutputDirectory, _project.XapFilename), proxyUrl, IsDebugging(grfLaunch));
                }
                else
                {
                    // Throw exception here
                    string szMessage = SR.GetString(SR.Project_CannotGetUrlForXap, this._project.OutOfBrowserProjectToDebug);

                    throw new Exception(szMessage);
                }
            }
            else
            {
                // The project is installed offline, so attempt to find the xap for this app in that 
                //    local folder that consumes the SL that is about to do the launching.
                string strAppidForProxy;
                string appidHome;
                // Without emulation support the installed offline copy is used. GetOfflineXapInfo
                // supplies the proxy URL, the app id for the command line and the install folder
                // used for the copy below.
                if (!_project.OutOfBrowserLaunchMgr.GetOfflineXapInfo(_project.OutOfBrowserProjectToDebug, out proxyUrl, out strAppidForProxy, out appidHome))
                {
                    msg = SR.GetString(SR.Project_OfflineApplicationNotFound, _project.XapFilename);

                    throw new Exception(msg);
                }
                cmdLineOOBLaunch = _project.OutOfBrowserLaunchMgr.GetLauncherCmdLineForAppid(strAppidForProxy, IsDebugging(grfLaunch));

                // While not debugging (refreshing app while running), copy XAP because it might have been changed since application has run.
                if (!_bInQueryDebugCall)
                {
                    // Copy failures are swallowed so the launch goes ahead with whatever XAP is
                    // already installed.
                    try
                    {
                        string szXAPSourceLocation = Path.Combine(_project.OutputDirectory, _project.XapFilename);
                        string szDestination = Path.Combine(appidHome, _project.OutOfBrowserLaunchMgr.OfflineApplicationName);
                        SLUtil.CopyFileIfNeeded(szXAPSourceLocation, szDestination);
                    }
                    catch {
                        //Exception copying file
                    }
                }
            }

            // 4) Start up the executable.
            string strWorkingDir;
            // The launcher runs from its own directory.
            strWorkingDir = Path.GetDirectoryName(strSLLauncherExeFullPath);

            // The launcher is then started like any override executable, getting the same engine
            // and port supplier.
            GetExeLaunchTgts(ref info, grfLaunch, strSLLauncherExeFullPath, cmdLineOOBLaunch, strWorkingDir);
        }

        //=========================================================================
        private void GetUrlLaunchTgts(ref VsDebugTargetInfo2[] info, uint grfLaunch, out bool browserIsIE)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // The real value comes from GetBrowserLaunchTarget, which overwrites this default.
            browserIsIE = false;    //for now, we'll let CreateProcessW figure out if the browser is IE.

            string strUrl = _project.DebugUrl;

            // An empty or null URL is fatal only for a SpecificPage start; otherwise a target is
            // still built with that URL.
            if (string.IsNullOrEmpty(strUrl)) // empty String (S_OK) or NullString (S_FALSE)
            {
                // If the project is marked to start from a specific page, and we couldn't figure out what that page might be, throw.
                if (_project.DebugStartAction == StartAction.SpecificPage)
                {
                    throw new COMException(SR.GetString(SR.Project_MissingStartPage), VSConstants.E_FAIL);
                }
            }

            // A fresh one-element array whose element is filled in place through the ref
            // parameter.
            info = new VsDebugTargetInfo2[1];
            GetBrowserLaunchTarget(grfLaunch, strUrl, ref info[0], out browserIsIE);
        }

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void GetBrowserLaunchTarget(uint grfLaunch, string strUrl, ref VsDebugTargetInfo2 info, out bool browserIsIE)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Get the default browser.
            string bstrWebBrowserExe = GetDefBrowserPath(false  /*Don't need support for internal browser.*/, out browserIsIE);

            IWebBrowserService svcWeb = null;
            // Run blocks until the product name and service are fetched. A COMException thrown
            // inside the delegate propagates out of Run to the caller.
            ThreadHelper.JoinableTaskFactory.Run(async delegate
            {
                if ((bstrWebBrowserExe == null) || (bstrWebBrowserExe.Length == 0))
                {
                    string strProductName = await SLPackage.Package.GetProductNameAsync();
                    throw new COMException(SR.GetString(SR.Project_CantFindIexplore, _project.ProjectName, strProductName), VSConstants.E_FAIL);
                }
                svcWeb = await _project.GetServiceAsync<IWebBrowserService>();
            });

            bool bRunning = false;
            if (svcWeb != null)
            {
                svcWeb.IsRunning(out bRunning);
            }
            // Stored even when the browser is not launched here, so DebugLaunch can launch it on
            // this URL later.
            _browserURL = strUrl;
            // For the default internet browser, put it in running state for not-JS, not deattached debugging runs, not queried debug, 
            // not debug (ctrl/F5), not already running.  Need internet browser running in some case because the debugger needs a COM instance
            // to listen for events from the browser and communicate with the debugger on the breakpoint sets.
            if (!_bInQueryDebugCall && !IsDebugging(grfLaunch) && svcWeb != null && !bRunning)
            {
                bool bBrowserNavigated;
                svcWeb.LaunchIEBrowserIfDefault(strUrl, out bBrowserNavigated);
                // Set whether or not bBrowserNavigated reports a navigation.
                _bBrowserLaunchedOnUrl = true;

                // Recheck if the internet browser is running.
                svcWeb.IsRunning(out bRunning);
            }

            // cbSize must hold the struct's marshalled size for the debugger to accept it.
            info.cbSize = (uint)Marshal.SizeOf(info);

            IntPtr ptrDebugEngine;

            // Three cases. A running IE is attached to by process id (DLO_AlreadyRunning, with the
            // browser path as bstrExe). IE not running gets DLO_UrlOnWeb with the URL as bstrExe.
            // Any other browser gets DLO_UrlOnWeb with the normalized URL and the DebugUWP flag
            // added.
            if (browserIsIE & bRunning)
            {
                info.bstrExe = bstrWebBrowserExe;
                info.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning;
                // This case leaves guidLaunchDebugEngine unset; the engine is supplied only
                // through pDebugEngines.
                svcWeb.GetProcessID(out info.dwProcessId);
                info.LaunchFlags = grfLaunch | (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_AttachToRunningProc | (uint)__VSDBGLAUNCHFLAGS3.DBGLAUNCH_InProcDebugger;
            }
            else if (browserIsIE)
            {
                info.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_UrlOnWeb;
                info.bstrExe = strUrl;
                info.guidLaunchDebugEngine = guidSilverlightEng;
                info.LaunchFlags = grfLaunch | (uint)__VSDBGLAUNCHFLAGS3.DBGLAUNCH_InProcDebugger;
            }
            else
            {
                // Normalize url to full absolute Uri if it is not the case.  IE navigates to absolute Uri well, but for 
                // FF the absolute Uri is crucial.
                string strAbsoluteUri;
                try
                {
                    Uri myUri = new Uri(strUrl);
                    strAbsoluteUri = myUri.AbsoluteUri;
                }
                catch
                {
                    strAbsoluteUri = strUrl;
                }

                info.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_UrlOnWeb;
                info.bstrExe = strAbsoluteUri;
                info.guidLaunchDebugEngine = guidSilverlightEng;
                info.LaunchFlags = grfLaunch | (uint)__VSDBGLAUNCHFLAGS3.DBGLAUNCH_InProcDebugger | (uint)__VSDBGLAUNCHFLAGS2.DBGLAUNCH_DebugUWP;
            }

            // Must match the single Guid stored behind pDebugEngines.
            info.dwDebugEngineCount = 1;

            //We want this debugger, and only this one
            Guid[] eng = { guidSilverlightEng };

            info.bstrOptions = "*";

            // CoTaskMem block holding one Guid. Ownership passes to the caller of the target
            // builder: QueryDebugTargets hands it on or frees it, and DebugLaunch always frees it.
            ptrDebugEngine = Marshal.AllocCoTaskMem(Marshal.SizeOf(eng[0]));

            Marshal.StructureToPtr(eng[0], ptrDebugEngine, false);

            info.pDebugEngines = ptrDebugEngine;
        }

        //=========================================================================
        private bool GetOverrideExe(out string overrideExe, out string cmdLine, out string workingDir)
        {
            // Command line and working directory stay null unless an override executable is
            // configured.
            cmdLine = null;
            workingDir = null;
            // Each Run blocks the calling thread until that project property has been read.
            overrideExe = ThreadHelper.JoinableTaskFactory.Run<string>(async delegate
            {
                return await _project.GetProjectPropertyStringAsync("DebugExecutable");
            });

            // The other two properties are read only when an override exists, so an empty
            // DebugExecutable costs a single lookup.
            if (!string.IsNullOrEmpty(overrideExe))
            {
                cmdLine = ThreadHelper.JoinableTaskFactory.Run<string>(async delegate
                {
                    return await _project.GetProjectPropertyStringAsync("DebugCmdLine");
                });
                workingDir = ThreadHelper.JoinableTaskFactory.Run<string>(async delegate
                {
                    return await _project.GetProjectPropertyStringAsync("DebugWorkingDir");
                });
            }
            return (!string.IsNullOrEmpty(overrideExe));
        }

        //=========================================================================
        private void GetExeLaunchTgts(ref VsDebugTargetInfo2[] info, uint grfLaunch, string overrideExe, string cmdLine, string workingDir)
        {
            // Replaces whatever array was passed in; the debug-target builders always produce
            // exactly one target.
            info = new VsDebugTargetInfo2[1];

            info[0].cbSize = (uint)Marshal.SizeOf(info[0]);
            // The debugger creates the process from bstrExe, bstrArg and bstrCurDir, any of which
            // may be null except the executable.
            info[0].dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_CreateProcess;
            info[0].bstrExe = overrideExe;
            info[0].bstrArg = cmdLine;
            info[0].bstrCurDir = workingDir;

            info[0].LaunchFlags = grfLaunch | (uint)__VSDBGLAUNCHFLAGS3.DBGLAUNCH_InProcDebugger;

            info[0].dwDebugEngineCount = 1;
            Guid[] eng = { guidSilverlightEng };

            info[0].bstrOptions = "*";

            // Same ownership rule as in GetBrowserLaunchTarget: the caller frees this block.
            IntPtr ptrDebugEngine = Marshal.AllocCoTaskMem(Marshal.SizeOf(eng[0]));
            Marshal.StructureToPtr(eng[0], ptrDebugEngine, false);

            info[0].pDebugEngines = ptrDebugEngine;
            info[0].guidLaunchDebugEngine = guidSilverlightEng;
            info[0].guidPortSupplier = guidPortSupplier;
        }

        //=========================================================================
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal string GetDefBrowserPath(bool bSupportsInternalBrowser, out bool bBrowserIsIE)
        {
            // Returns the browser executable to use and reports whether it is IE; an empty result
            // makes GetBrowserLaunchTarget throw.
            ThreadHelper.ThrowIfNotOnUIThread();
            bBrowserIsIE = false;
            bool fUseInternalBrowser = false;
            string szDefBrowser = "";
            bool fReplaceWithIE = false;
            try
            {
                IVsUIShellOpenDocument openDocument = (IVsUIShellOpenDocument)((IServiceProvider)_project).GetService(typeof(IVsUIShellOpenDocument));
                int pfDefaultExternalBrowser;
                int pfDefaultWebBrowserComponent;
                // The first default previewer supplies the browser path along with flags for an
                // internal web browser component.
                openDocument.GetFirstDefaultPreviewer(out szDefBrowser, out pfDefaultWebBrowserComponent, out pfDefaultExternalBrowser);
                if (!string.IsNullOrEmpty(szDefBrowser))
                {
                    // The launcher wrapper is not used directly; it is swapped for the IE path
                    // below.
                    if (szDefBrowser.EndsWith(@"\VSLaunchBrowser.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        fReplaceWithIE = true;
                    }
                }
                else if ((pfDefaultWebBrowserComponent == 0) || !bSupportsInternalBrowser)
                {
                    fUseInternalBrowser = false;
                    fReplaceWithIE = true;
                }
                else if (pfDefaultWebBrowserComponent != 0)
                {
                    // The internal browser is signalled by fUseInternalBrowser with an empty path,
                    // which skips the IE lookup below.
                    fUseInternalBrowser = true;
                }
            }
            catch
            {
                // Any failure, such as a missing service, falls back to IE.
                fUseInternalBrowser = false;
                fReplaceWithIE = true;
            }

            if (!fUseInternalBrowser)
            {
                // Get the IE as the default browser.  Use this value to directly compare if it's IE later.
                string szIEPath = SLPackage.Package.GetIEPath();
                // Set this to IE explicitly if vslaunch comes back or if it returned nothing
                if (!string.IsNullOrEmpty(szIEPath))
                {
                    if (fReplaceWithIE)
                    {
                        szDefBrowser = szIEPath;
                        bBrowserIsIE = true;
                    }
                    else if (string.Compare(szDefBrowser, szIEPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bBrowserIsIE = true;
                    }
                }
            }
            return szDefBrowser;
        }

        //=========================================================================
        public int OnBeforeDebugLaunch(uint grfLaunch)
        {
            // flavors authors may implement any pre-debug launch work here
            // This method should not launch any debug targets, that work will be
            // done in the DebugLaunch() and or QueryDebugTargets() methods

            return VSConstants.S_OK;
        }

        #endregion IVsDebuggableProjectCfg Members

    }

}
