using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// The owner window for a dialog or message box. A zero handle stands for the IDE's main
    /// window, asked of IVsUIShell. While it lives, it can hold the IDE in its modal state.
    /// </summary>
    internal sealed class DialogParentWindow : IWin32Window, IDisposable
    {
        private readonly IntPtr _hwnd;
        private IVsUIShell _uiShell;

        public DialogParentWindow(IntPtr hwnd, bool enableModeless)
            : this(hwnd, enableModeless, null)
        {
        }

        /// <param name="hwnd">The owner window, or IntPtr.Zero for the IDE's main window.</param>
        /// <param name="enableModeless">True to hold the IDE modal until Dispose.</param>
        /// <param name="serviceProvider">Where IVsUIShell is asked for; null asks the package.</param>
        public DialogParentWindow(IntPtr hwnd, bool enableModeless, ServiceProvider serviceProvider)
        {
            IServiceProvider sp = (IServiceProvider)serviceProvider ?? SLPackage.Package as IServiceProvider;
            IVsUIShell uiShell = sp?.GetService(typeof(SVsUIShell)) as IVsUIShell;

            _hwnd = hwnd;
            if (_hwnd == IntPtr.Zero && uiShell != null)
            {
                uiShell.GetDialogOwnerHwnd(out _hwnd);
            }

            // Modeless windows of the IDE are switched off now and back on in Dispose.
            if (enableModeless && uiShell != null && NativeMethods.Succeeded(uiShell.EnableModeless(0)))
            {
                _uiShell = uiShell;
            }
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        public void Dispose()
        {
            if (_uiShell != null)
            {
                _uiShell.EnableModeless(1);
                _uiShell = null;
            }
        }
    }
}
