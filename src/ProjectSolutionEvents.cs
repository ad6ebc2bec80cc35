/*
 * Forwards solution events from IVsSolution to one SLProject. The constructor subscribes at once
 * and stores the cookie. Dispose unsubscribes, drops the project and suppresses finalization, and
 * the finalizer queues Dispose on the UI thread if Dispose was never called. Once the project
 * reference is cleared, the forwarding handlers return S_OK without doing anything, and the query
 * handlers never veto an unload or a close.
 */
using System;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class ProjectSolutionEvents : IVsSolutionEvents, IDisposable
    {
        /// <summary>
        /// Dispose sets this to null, and each forwarding handler checks it first, so events that
        /// arrive after disposal are ignored.
        /// </summary>
        private SLProject _project;
        /// <summary>
        /// Cookie from AdviseSolutionEvents; zero means there is no subscription, either because
        /// IVsSolution was unavailable or because Dispose already ran.
        /// </summary>
        private uint _solutionEventsCookie;

        public ProjectSolutionEvents(SLProject project)
        {

            ThreadHelper.ThrowIfNotOnUIThread(".ctor");
            _project = project;
            // Blocks until the subscription is made, so the object already receives events when
            // the constructor returns.
            ThreadHelper.JoinableTaskFactory.Run(async () => {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                var solution = await _project.GetServiceAsync<IVsSolution>();
                solution?.AdviseSolutionEvents(this, out _solutionEventsCookie);
            });
        }

        /// <summary>
        /// The finalizer thread is not the UI thread, so Dispose is handed to the UI thread.
        /// </summary>
        ~ProjectSolutionEvents()
        {
            // RunAsync is not awaited; the finalizer only queues the work and returns.
            ThreadHelper.JoinableTaskFactory.RunAsync(async () => {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                Dispose();
            });
        }

        #region IDisposable Members

        public void Dispose()
        {
            ThreadHelper.ThrowIfNotOnUIThread("Dispose");
            // The cookie is zeroed even when the project is gone and no unadvise took place, so a
            // later Dispose does nothing more.
            if (_solutionEventsCookie != 0)
            {
                if (_project != null)
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () => {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        var solution = await _project.GetServiceAsync<IVsSolution>();
                        solution?.UnadviseSolutionEvents(_solutionEventsCookie);
                    });
                }
                _solutionEventsCookie = 0;
            }
            _project = null;
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IVsSolutionEvents
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            var hr = NativeMethods.S_OK;
            if (_project != null)
            {
                // The project's async handler runs synchronously here because the interface method
                // must return its HRESULT directly.
                hr = ThreadHelper.JoinableTaskFactory.Run(async () => {
                    return await _project.OnAfterOpenProjectAsync(pHierarchy, fAdded);
                });
            }
            return hr;
        }

        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            var hr = NativeMethods.S_OK;
            if (_project != null)
            {
                hr = ThreadHelper.JoinableTaskFactory.Run(async () => {
                    return await _project.OnAfterLoadProjectAsync(pStubHierarchy, pRealHierarchy);
                });
            }
            return hr;
        }

        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            // Setting pfCancel to 0 never blocks the unload, and the close queries below work the
            // same way.
            pfCancel = 0;
            return NativeMethods.S_OK;
        }

        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return NativeMethods.S_OK;
        }

        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            pfCancel = 0;
            return NativeMethods.S_OK;
        }

        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            if (_project != null)
            {
                _project.OnBeforeCloseProject(pHierarchy, fRemoved);
            }
            return NativeMethods.S_OK;
        }

        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            ThreadHelper.ThrowIfNotOnUIThread("OnAfterOpenSolution");
            int hr = NativeMethods.S_OK;
            if (_project != null)
            {
                hr = _project.OnAfterOpenSolution(pUnkReserved, fNewSolution);
            }
            return hr;
        }

        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            pfCancel = 0;
            return NativeMethods.S_OK;
        }

        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            return NativeMethods.S_OK;
        }

        public int OnAfterCloseSolution(object pUnkReserved)
        {
            return NativeMethods.S_OK;
        }

        #endregion
    }
}
