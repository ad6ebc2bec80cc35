/*
 * A modal Windows Forms dialog that asks for a password and can also ask for a confirmation entry.
 * Clicking OK validates the child controls, and the table panel's Validating handler checks the
 * entries. When the check fails, it shows an error and clears both boxes; when it passes, it
 * stores the text that Password later returns. Pressing Escape sets a flag that skips that check
 * so the dialog can be cancelled. ShowDialog shows the form through the host's IUIService when one
 * is available.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Design;
using Microsoft.VisualStudio.Shell;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class PfxPasswordDialog : Form
    {
        private string m_pass;
        private bool m_supressValidation;
        private readonly System.ComponentModel.IContainer components;
        private Label EnterPassLabel;
        private Button DialogOk;
        private Button DialogCancel;
        private TextBox PassTextBox;
        private Label ConfirmLabel;
        private TextBox ConfirmTextBox;
        private TableLayoutPanel TableLayoutPanel;
        private TableLayoutPanel OkCancelTableLayoutPanel;
        /// <summary>
        /// Starts as true, so the parameterless constructor keeps the confirmation check on.
        /// </summary>
        private readonly bool m_confirmPass = true;

        public string Password
        {
            get
            {
                // An empty password, or one never stored because validation did not pass, comes
                // back as null.
                if (String.IsNullOrEmpty(m_pass))
                    return null;
                return m_pass;
            }
        }
        public PfxPasswordDialog(string title, string prompt, bool confirmPass)
        {
            InitializeComponent();
            m_confirmPass = confirmPass;
            if (string.IsNullOrEmpty(title))
            {
                // Without a title, the caption is the application name. It is fetched by blocking
                // on the async call through JoinableTaskFactory.Run.
                this.Text = ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.GetVSApplicationNameAsync());
            }
            else
            {
                this.Text = title;
            }

            if (prompt != null)
                this.EnterPassLabel.Text = prompt;
            // Hiding the confirmation controls goes with m_confirmPass being false, which also
            // turns off the matching checks in validation.
            if (!confirmPass)
            {
                ConfirmLabel.Visible = false;
                ConfirmTextBox.Visible = false;
            }
        }

        public PfxPasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides Form.ShowDialog. It falls back to the plain modal dialog when sp is null or
        /// provides no IUIService.
        /// </summary>
        public new DialogResult ShowDialog(IServiceProvider sp)
        {
            if (sp != null)
            {
                IUIService UIService = sp.GetService(typeof(IUIService)) as IUIService;
                if (UIService != null)
                    return UIService.ShowDialog(this);
            }
            return base.ShowDialog();
        }

        private void TableLayoutPanel_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag is set when Escape is pressed, so cancelling does not trigger error
            // messages.
            if (m_supressValidation)
                return;

            if (m_confirmPass)
            {
                // The checks run in order: both boxes empty, then only the first box empty, then
                // the entries do not match. A filled first box with an empty confirmation fails at
                // the mismatch check. Each failure clears both boxes and sets e.Cancel so the
                // dialog stays open.
                if (PassTextBox.Text.Length == 0 && ConfirmTextBox.Text.Length == 0)
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () =>
                    {
                        await SLUtil.ShowMessageBoxAsync(SR.GetString("PPG_Signing_NoConfirm"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                    PassTextBox.Clear();
                    ConfirmTextBox.Clear();
                    e.Cancel = true;
                    return;
                }
                else if (PassTextBox.Text.Length == 0 && ConfirmTextBox.Text.Length != 0)
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () =>
                    {
                        await SLUtil.ShowMessageBoxAsync(SR.GetString("PPG_Signing_NoPassword"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                    PassTextBox.Clear();
                    ConfirmTextBox.Clear();
                    e.Cancel = true;
                    return;
                }
                else if (StringComparer.Ordinal.Compare(PassTextBox.Text, ConfirmTextBox.Text) != 0)
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () =>
                    {
                        await SLUtil.ShowMessageBoxAsync(SR.GetString("PPG_Signing_PasswordMismatch"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                    PassTextBox.Clear();
                    ConfirmTextBox.Clear();
                    e.Cancel = true;
                    return;
                }
            }

            // Reached when confirmation is off or all checks passed. Without confirmation, an
            // empty entry is stored too, and Password then returns null.
            m_pass = PassTextBox.Text;
        }

        private void DialogOk_Click(object sender, EventArgs e)
        {
            // ValidateChildren raises the table panel's Validating event and returns false when
            // the handler cancelled, in which case the dialog stays open and focus goes back to
            // the password box.
            if (this.ValidateChildren(ValidationConstraints.None))
                this.DialogResult = DialogResult.OK;
            else
                this.PassTextBox.Focus();
        }
        private void PfxPasswordDialog_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The help topic shown depends on whether the dialog is in confirmation mode.
            if (m_confirmPass)
                SLUtil.ShowHelpTopicAsync("vb.ProjectPropertiesSigning.PfxPasswordDialog");
            else
                SLUtil.ShowHelpTopicAsync("vb.ProjectPropertiesSigning.PasswordNeededDialog");
        }
        protected override bool ProcessDialogKey(Keys keyData)
        {
            //supress validation to be able to go to cancel button without going thru validation
            if (keyData == Keys.Escape)
                m_supressValidation = true;
            return base.ProcessDialogKey(keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Cancel button has CausesValidation false, so clicking it closes the dialog without
        /// running the password checks. AcceptButton and CancelButton link Enter and Escape to OK
        /// and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PfxPasswordDialog));
            this.EnterPassLabel = new Label();
            this.DialogOk = new Button();
            this.DialogCancel = new Button();
            this.PassTextBox = new TextBox();
            this.ConfirmLabel = new Label();
            this.ConfirmTextBox = new TextBox();
            this.TableLayoutPanel = new TableLayoutPanel();
            this.OkCancelTableLayoutPanel = new TableLayoutPanel();
            this.TableLayoutPanel.SuspendLayout();
            this.OkCancelTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // EnterPassLabel
            //
            resources.ApplyResources(this.EnterPassLabel, "EnterPassLabel");
            this.TableLayoutPanel.SetColumnSpan(this.EnterPassLabel, 2);
            this.EnterPassLabel.Margin = new Padding(3, 0, 3, 2);
            this.EnterPassLabel.Name = "EnterPassLabel";
            //
            // DialogOk
            //
            resources.ApplyResources(this.DialogOk, "DialogOk");
            this.DialogOk.Margin = new Padding(3, 3, 3, 0);
            this.DialogOk.MinimumSize = new Size(75, 23);
            this.DialogOk.Name = "DialogOk";
            this.DialogOk.Click += new EventHandler(this.DialogOk_Click);
            //
            // DialogCancel
            //
            resources.ApplyResources(this.DialogCancel, "DialogCancel");
            this.DialogCancel.CausesValidation = false;
            this.DialogCancel.DialogResult = DialogResult.Cancel;
            this.DialogCancel.Margin = new Padding(3, 3, 3, 0);
            this.DialogCancel.MinimumSize = new Size(75, 23);
            this.DialogCancel.Name = "DialogCancel";
            //
            // PassTextBox
            //
            resources.ApplyResources(this.PassTextBox, "PassTextBox");
            this.TableLayoutPanel.SetColumnSpan(this.PassTextBox, 2);
            this.PassTextBox.Name = "PassTextBox";
            this.PassTextBox.UseSystemPasswordChar = true;
            //
            // ConfirmLabel
            //
            resources.ApplyResources(this.ConfirmLabel, "ConfirmLabel");
            this.TableLayoutPanel.SetColumnSpan(this.ConfirmLabel, 2);
            this.ConfirmLabel.Margin = new Padding(3, 0, 3, 2);
            this.ConfirmLabel.Name = "ConfirmLabel";
            //
            // ConfirmTextBox
            //
            resources.ApplyResources(this.ConfirmTextBox, "ConfirmTextBox");
            this.TableLayoutPanel.SetColumnSpan(this.ConfirmTextBox, 2);
            this.ConfirmTextBox.Name = "ConfirmTextBox";
            this.ConfirmTextBox.UseSystemPasswordChar = true;
            //
            // TableLayoutPanel
            //
            resources.ApplyResources(this.TableLayoutPanel, "TableLayoutPanel");
            this.TableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanel.Controls.Add(this.ConfirmLabel, 0, 2);
            this.TableLayoutPanel.Controls.Add(this.PassTextBox, 0, 1);
            this.TableLayoutPanel.Controls.Add(this.ConfirmTextBox, 0, 3);
            this.TableLayoutPanel.Controls.Add(this.EnterPassLabel, 0, 0);
            this.TableLayoutPanel.Controls.Add(this.OkCancelTableLayoutPanel, 1, 4);
            this.TableLayoutPanel.Margin = new Padding(3, 3, 3, 0);
            this.TableLayoutPanel.Name = "TableLayoutPanel";
            this.TableLayoutPanel.RowStyles.Add(new RowStyle());
            this.TableLayoutPanel.RowStyles.Add(new RowStyle());
            this.TableLayoutPanel.RowStyles.Add(new RowStyle());
            this.TableLayoutPanel.RowStyles.Add(new RowStyle());
            this.TableLayoutPanel.RowStyles.Add(new RowStyle());
            this.TableLayoutPanel.Validating += new System.ComponentModel.CancelEventHandler(this.TableLayoutPanel_Validating);
            //
            // OkCancelTableLayoutPanel
            //
            resources.ApplyResources(this.OkCancelTableLayoutPanel, "OkCancelTableLayoutPanel");
            this.OkCancelTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.OkCancelTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.OkCancelTableLayoutPanel.Controls.Add(this.DialogOk, 0, 0);
            this.OkCancelTableLayoutPanel.Controls.Add(this.DialogCancel, 1, 0);
            this.OkCancelTableLayoutPanel.Margin = new Padding(30, 0, 0, 0);
            this.OkCancelTableLayoutPanel.Name = "OkCancelTableLayoutPanel";
            this.OkCancelTableLayoutPanel.RowStyles.Add(new RowStyle());
            //
            // PfxPasswordDialog
            //
            this.AcceptButton = this.DialogOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.DialogCancel;
            this.Controls.Add(this.TableLayoutPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PfxPasswordDialog";
            this.Padding = new Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TableLayoutPanel.ResumeLayout(false);
            this.TableLayoutPanel.PerformLayout();
            this.OkCancelTableLayoutPanel.ResumeLayout(false);
            this.OkCancelTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.PfxPasswordDialog_HelpButtonClicked);
        }
    }
}
