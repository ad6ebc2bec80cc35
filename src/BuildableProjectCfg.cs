/*
 * Wraps an inner IVsBuildableProjectCfg and forwards each build, clean, status and callback
 * request to it on the UI thread. When the inner configuration is null, a call returns E_NOTIMPL,
 * or E_FAIL for get_ProjectCfg, and does not forward. StartUpToDateCheck adds one step: after the
 * inner check succeeds, it asks the owning SLProject whether its build output is current and turns
 * the success into E_FAIL if it is not. Dispose and the finalizer clear both references, so every
 * later call takes the null path.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class BuildableProjectCfg : IVsBuildableProjectCfg, IDisposable
    {
        /// <summary>
        /// Neither argument is checked for null. A null innerCfg makes every forwarded call return
        /// its default error code, and a null project only turns off the extra freshness check.
        /// </summary>
        public BuildableProjectCfg(SLProject project, IVsBuildableProjectCfg innerCfg) {
            _project = project;
            _innerBuildableProjectCfg = innerCfg;
        }

        #region IDisposable Members
        /// <summary>
        /// This drops the references without releasing the inner object. SuppressFinalize keeps the
        /// finalizer from running the same clearing a second time.
        /// </summary>
        public void Dispose() {
            _project = null;
            _innerBuildableProjectCfg = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This runs only when Dispose was never called, and it only clears fields.
        /// </summary>
        ~BuildableProjectCfg() {
            Dispose();
        }
        #endregion

        #region IVsBuildableProjectCfg Members

        /// <summary>
        /// The cookie is preset to 0 so the out parameter is assigned even when nothing is
        /// forwarded. A cookie the inner configuration returns is the value to pass back to
        /// UnadviseBuildStatusCallback.
        /// </summary>
        public int AdviseBuildStatusCallback(IVsBuildStatusCallback pIVsBuildStatusCallback, out uint pdwCookie) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("AdviseBuildStatusCallback");
            pdwCookie = 0;
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.AdviseBuildStatusCallback(pIVsBuildStatusCallback, out pdwCookie);
            }
            return hr;
        }

        /// <summary>
        /// pfSupported and pfReady are filled only by the inner configuration. On the null path
        /// they are left untouched.
        /// </summary>
        public int QueryStartBuild(uint dwOptions, int[] pfSupported, int[] pfReady) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("QueryStartBuild");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.QueryStartBuild(dwOptions, pfSupported, pfReady);
            }
            return hr;
        }

        public int QueryStartClean(uint dwOptions, int[] pfSupported, int[] pfReady) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("QueryStartClean");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.QueryStartClean(dwOptions, pfSupported, pfReady);
            }
            return hr;
        }

        public int QueryStartUpToDateCheck(uint dwOptions, int[] pfSupported, int[] pfReady) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("QueryStartUpToDateCheck");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.QueryStartUpToDateCheck(dwOptions, pfSupported, pfReady);
            }
            return hr;
        }

        public int QueryStatus(out int pfBuildDone) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("QueryStatus");
            int hr = VSConstants.E_NOTIMPL;
            // This is preset so the out value is defined (not done) when there is no inner
            // configuration to ask.
            pfBuildDone = 0;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.QueryStatus(out pfBuildDone);
            }
            return hr;
        }

        public int StartBuild(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("StartBuild");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.StartBuild(pIVsOutputWindowPane, dwOptions);
            }
            return hr;
        }

        public int StartClean(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("StartClean");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.StartClean(pIVsOutputWindowPane, dwOptions);
            }
            return hr;
        }

        public int StartUpToDateCheck(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions) {
            ThreadHelper.ThrowIfNotOnUIThread("StartUpToDateCheck");
            // Run blocks the calling UI thread until the async lambda finishes, then hands back
            // its hr as the method's result.
            return ThreadHelper.JoinableTaskFactory.Run<int>(async () => {
                // While this method is called on the main thread, it involves async calls of ProcessCacheFile operation.
                // All moves between main and background threads caused by these calls cause the loss of main thread context.
                // These two lines put the execution of the method back to the main thread.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                int hr = VSConstants.E_NOTIMPL;

                if (_innerBuildableProjectCfg != null) {
                    hr = _innerBuildableProjectCfg.StartUpToDateCheck(pIVsOutputWindowPane, dwOptions);

                    //
                    // Silverlight projects have additional dependency items that need special handling when considering the
                    // freshness of the build output. We need to take those selves into account manually. Therefore, if flavored
                    // project system returns that it is uptodate the flavor project system adds one more check to see whether 
                    // we are really uptodate. 
                    //
                    if (NativeMethods.Succeeded(hr) && _project != null && !await _project.IsUpToDateAsync()) {
                        hr = NativeMethods.E_FAIL;
                    }
                }

                return hr;
            });
        }

        /// <summary>
        /// fSync is passed through unchanged, so any choice between synchronous and asynchronous
        /// stopping is made by the inner configuration.
        /// </summary>
        public int Stop(int fSync) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("Stop");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.Stop(fSync);
            }
            return hr;
        }

        public int UnadviseBuildStatusCallback(uint dwCookie) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("UnadviseBuildStatusCallback");
            int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.UnadviseBuildStatusCallback(dwCookie);
            }
            return hr;
        }

        /// <summary>
        /// Both the timeout and the message-queue flag go straight to the inner configuration.
        /// Without it, the call returns at once with E_NOTIMPL.
        /// </summary>
        public int Wait(uint dwMilliseconds, int fTickWhenMessageQNotEmpty) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("Wait");
			int hr = VSConstants.E_NOTIMPL;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.Wait(dwMilliseconds, fTickWhenMessageQNotEmpty);
            }
            return hr;
        }

        #endregion

        #region IVsProjectCfg Members

        public int get_ProjectCfg(out IVsProjectCfg ppIVsProjectCfg) {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread("get_ProjectCfg");
			// This member defaults to E_FAIL rather than E_NOTIMPL. ppIVsProjectCfg stays null on
			// that path, so callers must check hr before using it.
			int hr = NativeMethods.E_FAIL;
            ppIVsProjectCfg = null;
            if (_innerBuildableProjectCfg != null) {
                hr = _innerBuildableProjectCfg.get_ProjectCfg(out ppIVsProjectCfg);
            }
            return hr;
        }

        #endregion

        /// <summary>
        /// This is read only by StartUpToDateCheck and becomes null after Dispose, which silently
        /// drops the extra freshness check.
        /// </summary>
        private SLProject _project;
        /// <summary>
        /// This is the configuration that does the real build work. Each interface member tests it
        /// for null before forwarding.
        /// </summary>
        private IVsBuildableProjectCfg _innerBuildableProjectCfg;
    }
}
