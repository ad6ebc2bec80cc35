using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using WinForms = System.Windows.Forms;
using Microsoft.VisualStudio.Silverlight;

namespace Microsoft.VisualStudio.Silverlight {
    internal partial class FwlinkMessageDlg : Form {
        private readonly string _message1;
        private readonly string _fwlinkText1;
        private readonly string _fwlinkUrl1;
        private readonly string _fwlinkText2;
        private readonly string _fwlinkUrl2;
        private readonly string _helpKeyword;

        /// <summary>
        /// Create a new FwlinkMessageDlg with a single fwlink in addition to any message text.
        /// Height of the dialog box will be automatically adjusted to match the text to be displayed.
        /// Top of the fwlink label will be shifted down automatically if the message text contains
        /// multiple lines.
        /// </summary>
        /// <param name="message">message to display above the fwlink</param>
        /// <param name="fwlinkUrl">url the fwlink will navigate to when clicked</param>
        /// <param name="fwlinkText">text the fwlink will display for the user</param>
        /// <param name="helpKeyword">help keyword associated with this dialog box</param>
        public FwlinkMessageDlg(string message, string fwlinkUrl, string fwlinkText, string helpKeyword) {
          InitializeComponent();

          // The second link fields stay null, so Load hides the second link.
          _message1 = message;
          _fwlinkText1 = fwlinkText;
          _fwlinkUrl1 = fwlinkUrl;
          _helpKeyword = helpKeyword;

          // Blocks until the host dialog font is applied, so Load measures label heights with that
          // font.
          ThreadHelper.JoinableTaskFactory.Run(async delegate {
            await this.InitializeDefaultFontAsync();
          });
        }

        /// <summary>
        /// Create a new FwlinkMessageDlg with two fwlinks in addition to any message text.
        /// Height of the dialog box will be automatically adjusted to match the text to be displayed.
        /// Top of the labels will be automatically shifted down if the message text contains
        /// multiple lines.
        /// </summary>
        /// <param name="message1">message to display above the first fwlink</param>
        /// <param name="fwlinkUrl1">url the first fwlink will navigate to when clicked</param>
        /// <param name="fwlinkText1">text the first fwlink will display for the user</param>
        /// <param name="fwlinkUrl2">url the second fwlink will navigate to when clicked</param>
        /// <param name="fwlinkText2">text the second fwlink will display for the user</param>
        /// <param name="helpKeyword">help keyword associated with this dialog box</param>
        public FwlinkMessageDlg(string message1, string fwlinkUrl1, string fwlinkText1, string fwlinkUrl2, string fwlinkText2, string helpKeyword) {
            InitializeComponent();

            _message1 = message1;
            _fwlinkText1 = fwlinkText1;
            _fwlinkUrl1 = fwlinkUrl1;
            _fwlinkText2 = fwlinkText2;
            _fwlinkUrl2 = fwlinkUrl2;
            _helpKeyword = helpKeyword;

            ThreadHelper.JoinableTaskFactory.Run(async delegate {
              await this.InitializeDefaultFontAsync();
            });
        }

        /// <summary>
        /// Create an instance of FwlinkMessageDlg and show it.
        /// </summary>
        /// <param name="message">message to display above the fwlink</param>
        /// <param name="fwlinkUrl">url the fwlink will navigate to when clicked</param>
        /// <param name="fwlinkText">text the fwlink will display for the user</param>
        /// <param name="helpKeyword">help keyword associated with this dialog box</param>
        /// <returns></returns>
        public static DialogResult ShowFwlinkDlg(string message, string fwlinkUrl, string fwlinkText, string helpKeyword) {
            // Parent window and dialog are both disposed once the modal call returns.
            using (DialogParentWindow parent = new DialogParentWindow(IntPtr.Zero, true)) {
                using (FwlinkMessageDlg dlg = new FwlinkMessageDlg(message, fwlinkUrl, fwlinkText, helpKeyword)) {
                    return dlg.ShowDialog(parent);
                }
            }
        }

        /// <summary>
        /// Create an instance of FwlinkMessageDlg and show it.
        /// </summary>
        /// <param name="message1">message to display above the first fwlink</param>
        /// <param name="fwlinkUrl1">url the first fwlink will navigate to when clicked</param>
        /// <param name="fwlinkText1">text the first fwlink will display for the user</param>
        /// <param name="fwlinkUrl2">url the second fwlink will navigate to when clicked</param>
        /// <param name="fwlinkText2">text the second fwlink will display for the user</param>
        /// <param name="helpKeyword">help keyword associated with this dialog box</param>
        /// <returns></returns>
        public static DialogResult ShowFwlinkDlg(string message1, string fwlinkUrl1, string fwlinkText1, string fwlinkUrl2, string fwlinkText2, string helpKeyword) {
            using (DialogParentWindow parent = new DialogParentWindow(IntPtr.Zero, true)) {
                using (FwlinkMessageDlg dlg = new FwlinkMessageDlg(message1, fwlinkUrl1, fwlinkText1, fwlinkUrl2, fwlinkText2, helpKeyword)) {
                    return dlg.ShowDialog(parent);
                }
            }
        }

        /// <summary>
        /// Runtime layout. The message label is fixed at 441 pixels wide and grows in height with
        /// its text, and every control below moves down by that growth.
        /// </summary>
        private void FwlinkMessageDlg_Load(object sender, EventArgs e) {
            // Measured before the text is set. The difference is how far the lower controls must
            // move: a label growing from 13 to 39 pixels gives deltaY 26.
            int originalMessageHeight = _messageLabel.Height;

            _messageLabel.Text = _message1;
            // _fwlink shows the URL itself, and a click opens its Text. _fwlinkLabel1 holds the
            // describing text.
            _fwlink.Text = _fwlinkUrl1;
            _fwlinkLabel1.Text = _fwlinkText1;

            int deltaY = _messageLabel.Height - originalMessageHeight;
            // Only the first link pair moves here. The second pair and the OK button are handled
            // below.
            if (deltaY != 0) {
                ShiftControlY(_fwlink, deltaY);
                ShiftControlY(_fwlinkLabel1, deltaY);
            }

            // hide label for 2nd fwlink as it is not needed
            if ((string.IsNullOrEmpty(_fwlinkText2) || string.IsNullOrEmpty(_fwlinkUrl2))) {
                // Adds the gap from the second label to OK, which is negative when the label sits
                // above the button, so OK moves up into the freed space. With the label at 120, OK
                // at 150 and deltaY 26: 26 + (120 - 150) = -4.
                deltaY += _fwlinkLabel2.Location.Y - IDOK.Location.Y;
                _fwlinkLabel2.Visible = false;
                _fwlink2.Visible = false;
                ShiftControlY(IDOK, deltaY);
            }
            // show label for 2nd fwlink with necessary shift to make room for more text in it
            else {
                _fwlink2.Text = _fwlinkUrl2;
                _fwlinkLabel2.Text = _fwlinkText2;
                if (deltaY != 0) {
                    ShiftControlY(_fwlink2, deltaY);
                    ShiftControlY(_fwlinkLabel2, deltaY);
                    ShiftControlY(IDOK, deltaY);
                }
            }

            // The form height changes by the same total, so the space under OK stays constant.
            Size sz = this.Size;
            sz.Height += deltaY;
            this.Size = sz;
            // Re-centred because the size just changed.
            this.CenterToParent();
            IDOK.Select();
        }

        /// <summary>
        /// Uses the host's dialog font. If the service is missing or GetDialogFont fails, the
        /// designer font stays.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeDefaultFontAsync() {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IUIHostLocale2 uiHostLocale2 = await SLPackage.Package.GetServiceAsync<IUIHostLocale2, IUIHostLocale>();
            if (uiHostLocale2 != null) {
                UIDLGLOGFONT[] dlgFont = new UIDLGLOGFONT[1];
                if (NativeMethods.Succeeded(uiHostLocale2.GetDialogFont(dlgFont))) {
                    this.Font = SLUtil.FontFromUIDLGLOGFONT(dlgFont[0]);
                }
            }
        }

        private void ShiftControlY(Control ctrl, int deltaY) {
            Point pt = ctrl.Location;
            pt.Y += deltaY;
            ctrl.Location = pt;
        }

        protected override void OnHelpButtonClicked(CancelEventArgs e) {
            // Cancelling keeps the form from entering help-cursor mode. The keyword topic is shown
            // instead.
            e.Cancel = true;

            if (!string.IsNullOrEmpty(_helpKeyword)) {
                // Started without awaiting, so the handler returns at once.
                SLUtil.ShowHelpTopicAsync(_helpKeyword);
            }
        }

        protected override void OnHelpRequested(HelpEventArgs e) {
            // Marking the request handled keeps it from passing on to parent controls.
            e.Handled = true;

            if (!string.IsNullOrEmpty(_helpKeyword)) {
                SLUtil.ShowHelpTopicAsync(_helpKeyword);
            }
        }

        private void IDOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
        }

        private void IDCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // The text goes to Process.Start unchanged. On .NET Framework this shell-executes it,
            // so a URL opens in the default browser.
            string url = _fwlink.Text;
            if (!string.IsNullOrEmpty(url)) {
                using (new WaitCursor()) {
                    System.Diagnostics.Process.Start(url);
                }
            }
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Same as the first link, using the second URL.
            string url = _fwlink2.Text;
            if (!string.IsNullOrEmpty(url)) {
                using (new WaitCursor()) {
                    System.Diagnostics.Process.Start(url);
                }
            }
        }
    }
}
