/*
 * A Windows Forms dialog that changes the password of a strong-name key file through the
 * IVsStrongNameKeys service. The constructor fetches that service and only then builds the
 * controls. The OK handler checks the inputs in a fixed order: new password empty, new password
 * too short, retype mismatch, then old password empty. Only after those checks does it call
 * ChangePassword. Any rejection shows a message, clears all three boxes and puts focus back on the
 * old-password box. DialogResult becomes OK only when the key service reports success.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
	internal class ChangePasswordDialog : Form
	{
		// HRESULT returned by the key service when the old password is wrong.
		const int IncorrectPassword = unchecked((int)0x80070056);

		readonly IContainer components;
		private Label OldPassLabel;
		private TextBox OldPasswordTextBox;
		private Label NewPasswordLabel;
		private TextBox NewPasswordTextBox;
		private TextBox RetypeTextBox;
		private Label RetypeLabel;
		private Button DialogOk;
		private Button DialogCancel;
		private TableLayoutPanel okCancelTableLayoutPanel;
		private IVsStrongNameKeys m_keyService; // strong name key service
		readonly string m_keyfile; // strong name keyfile to change

		/// <summary>
		/// The property returns the new password from the dialog, which can be used by client code.
		/// </summary>
		private string NewPassword
		{
			get
			{
				return NewPasswordTextBox.Text;
			}
		}

		/// <summary>
		/// JoinableTaskFactory.Run blocks until the key service has been fetched, so m_keyService
		/// is set before InitializeComponent runs and before OK can be clicked.
		/// </summary>
		public ChangePasswordDialog(string keyFile, IServiceProvider sp)
		{
			m_keyfile = keyFile;

			ThreadHelper.JoinableTaskFactory.Run(async () =>
			{
				m_keyService = await SLUtil.GetServiceAsync<IVsStrongNameKeys, SVsStrongNameKeys>(sp);
			});
			InitializeComponent();
		}

		private void DialogOk_Click(object sender, EventArgs e)
		{
			ThreadHelper.JoinableTaskFactory.Run(async () =>
			{
				await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
				string newPassword = NewPasswordTextBox.Text;
				string retype = RetypeTextBox.Text;
				// The old-password check comes after these new-password checks, so an empty old
				// password with a new password of "abc" reports the too-short message first.
				if (newPassword.Length == 0)
				{
					await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.PPG_Signing_NewPassEmpty));

					OldPasswordTextBox.Clear();
					NewPasswordTextBox.Clear();
					RetypeTextBox.Clear();
					OldPasswordTextBox.Focus();
					return;
				}
				else if (newPassword.Length < 6)
				{
					await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.PPG_Signing_NewPassTooShort));

					OldPasswordTextBox.Clear();
					NewPasswordTextBox.Clear();
					RetypeTextBox.Clear();
					OldPasswordTextBox.Focus();
					return;
				}
				else if (!String.Equals(newPassword, retype, System.StringComparison.Ordinal))
				{
					await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.PPG_Signing_NewPassMismatch));

					OldPasswordTextBox.Clear();
					NewPasswordTextBox.Clear();
					RetypeTextBox.Clear();
					OldPasswordTextBox.Focus();
					return;
				}

				string oldPassword = null;
				if (OldPasswordTextBox.Text.Length != 0)
				{
					oldPassword = OldPasswordTextBox.Text;

					int hr = m_keyService.ChangePassword(m_keyfile, oldPassword, newPassword);
					if (hr == IncorrectPassword)
					{
						await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.PPG_Signing_OldPassWrong));

						OldPasswordTextBox.Clear();
						NewPasswordTextBox.Clear();
						RetypeTextBox.Clear();
						OldPasswordTextBox.Focus();
						return;
					}
					else if (NativeMethods.Failed(hr))
					{
						// Any other failing HRESULT is turned into an exception only to borrow its
						// message text; nothing is thrown.
						await SLUtil.ShowMessageBoxAsync(Marshal.GetExceptionForHR(hr).Message);

						OldPasswordTextBox.Clear();
						NewPasswordTextBox.Clear();
						RetypeTextBox.Clear();
						OldPasswordTextBox.Focus();
						return;
					}
				}
				else
				{
					await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.PPG_Signing_OldPassEmpty));

					OldPasswordTextBox.Clear();
					NewPasswordTextBox.Clear();
					RetypeTextBox.Clear();
					OldPasswordTextBox.Focus();
					return;
				}

				// Setting DialogResult on a modal form closes it. Every failure path returns
				// before this line, so the dialog stays open to be retried.
				DialogResult = DialogResult.OK;
			});
		}

		private void ChangePasswordDialog_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(ChangePasswordDialog_HelpButtonClicked));
			SLUtil.ShowHelpTopicAsync(Constants.HelpTopic_VBProjPropSigningChangePasswordDialog);
			// Cancelling the event stops the form's own help-button handling after the help topic
			// has been requested.
			e.Cancel = true;
		}

		public DialogResult ShowDialog(IServiceProvider sp)
		{
			if (sp != null)
			{
                // When the host's IUIService is available, it shows the dialog. If sp is null or
                // the service is missing, the plain Form.ShowDialog is used instead.
                if (sp.GetService(typeof(System.Windows.Forms.Design.IUIService)) is System.Windows.Forms.Design.IUIService uiSvc)
                {
                    return uiSvc.ShowDialog(this);
                }
			}
			return ShowDialog();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// AcceptButton is DialogOk, so pressing Enter runs the same validation as clicking OK.
		/// DialogCancel carries DialogResult.Cancel, so it closes the form without any handler.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangePasswordDialog));

			this.OldPassLabel = new Label();
			this.OldPasswordTextBox = new TextBox();
			this.NewPasswordLabel = new Label();
			this.NewPasswordTextBox = new TextBox();
			this.RetypeTextBox = new TextBox();
			this.RetypeLabel = new Label();
			this.DialogOk = new Button();
			this.DialogCancel = new Button();
			this.okCancelTableLayoutPanel = new TableLayoutPanel();

			this.okCancelTableLayoutPanel.SuspendLayout();
			this.SuspendLayout();

			//
			// OldPassLabel
			//
			resources.ApplyResources(this.OldPassLabel, "OldPassLabel");
			this.OldPassLabel.Margin = new Padding(3, 3, 3, 0);
			this.OldPassLabel.MinimumSize = new System.Drawing.Size(0, 16);
			this.OldPassLabel.Name = "OldPassLabel";
			//
			// OldPasswordTextBox
			//
			resources.ApplyResources(this.OldPasswordTextBox, "OldPasswordTextBox");
			this.OldPasswordTextBox.Name = "OldPasswordTextBox";
			this.OldPasswordTextBox.UseSystemPasswordChar = true;
			//
			// NewPasswordLabel
			//
			resources.ApplyResources(this.NewPasswordLabel, "NewPasswordLabel");
			this.NewPasswordLabel.Margin = new Padding(3, 3, 3, 0);
			this.NewPasswordLabel.MinimumSize = new System.Drawing.Size(0, 16);
			this.NewPasswordLabel.Name = "NewPasswordLabel";
			//
			// NewPasswordTextBox
			//
			resources.ApplyResources(this.NewPasswordTextBox, "NewPasswordTextBox");
			this.NewPasswordTextBox.Name = "NewPasswordTextBox";
			this.NewPasswordTextBox.UseSystemPasswordChar = true;
			//
			// RetypeTextBox
			//
			resources.ApplyResources(this.RetypeTextBox, "RetypeTextBox");
			this.RetypeTextBox.Name = "RetypeTextBox";
			this.RetypeTextBox.UseSystemPasswordChar = true;
			//
			// RetypeLabel
			//
			resources.ApplyResources(this.RetypeLabel, "RetypeLabel");
			this.RetypeLabel.Margin = new Padding(3, 3, 3, 0);
			this.RetypeLabel.MinimumSize = new System.Drawing.Size(0, 16);
			this.RetypeLabel.Name = "RetypeLabel";
			//
			// DialogOk
			//
			resources.ApplyResources(this.DialogOk, "DialogOk");
			this.DialogOk.Margin = new Padding(0, 0, 3, 0);
			this.DialogOk.Name = "DialogOk";
			this.DialogOk.Click += this.DialogOk_Click;
			//
			// DialogCancel
			//
			resources.ApplyResources(this.DialogCancel, "DialogCancel");
			this.DialogCancel.DialogResult = DialogResult.Cancel;
			this.DialogCancel.Margin = new Padding(3, 0, 0, 0);
			this.DialogCancel.Name = "DialogCancel";
			//
			// okCancelTableLayoutPanel
			//
			resources.ApplyResources(this.okCancelTableLayoutPanel, "okCancelTableLayoutPanel");
			this.okCancelTableLayoutPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okCancelTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.okCancelTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.okCancelTableLayoutPanel.Controls.Add(this.DialogOk, 0, 0);
			this.okCancelTableLayoutPanel.Controls.Add(this.DialogCancel, 1, 0);
			this.okCancelTableLayoutPanel.Name = "okCancelTableLayoutPanel";
			this.okCancelTableLayoutPanel.RowStyles.Add(new RowStyle());

			//
			// ChangePasswordDialog
			//
			this.AcceptButton = this.DialogOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton =this.DialogCancel;
			this.Controls.Add(this.okCancelTableLayoutPanel);
			this.Controls.Add(this.RetypeLabel);
			this.Controls.Add(this.RetypeTextBox);
			this.Controls.Add(this.NewPasswordTextBox);
			this.Controls.Add(this.NewPasswordLabel);
			this.Controls.Add(this.OldPasswordTextBox);
			this.Controls.Add(this.OldPassLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Margin = new Padding(12);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangePasswordDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.okCancelTableLayoutPanel.ResumeLayout(false);
			this.okCancelTableLayoutPanel.PerformLayout();

			this.HelpButtonClicked += this.ChangePasswordDialog_HelpButtonClicked;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
