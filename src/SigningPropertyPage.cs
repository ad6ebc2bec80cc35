/*
 * Shows one row with the project's key file, read from the AssemblyOriginatorKeyFile build
 * property, and buttons to create a new .pfx key or change an existing key's password. Each
 * handler looks the project up again from ProjectHierarchy and does nothing when there is none. A
 * new key is made by the strong-name key service in the project folder. The page sets the signing
 * properties only after the project file is checked out, and then shows the key file again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Editors.PropertyPages;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// Property page for signing: the project's strong-name key file, a new password-protected
	/// key file, and the change of the key file's password, through the IDE's key service.
	/// </summary>
	internal class SigningPropertyPage : PropPageUserControlBase
	{
        private TableLayoutPanel _table;
        private Label _keyFileLabel;
        private TextBox _keyFileTextBox;
        private Button _newKeyButton;
        private Button _changePasswordButton;

        public SigningPropertyPage()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One auto-sized row with four columns. Only the second column is percent-sized, so the
        /// text box takes whatever width the label and the two buttons leave.
        /// </summary>
        private void InitializeComponent()
        {
            this._table = new TableLayoutPanel();
            this._keyFileLabel = new Label();
            this._keyFileTextBox = new TextBox();
            this._newKeyButton = new Button();
            this._changePasswordButton = new Button();
            this._table.SuspendLayout();
            this.SuspendLayout();

            this._keyFileLabel.AutoSize = true;
            this._keyFileLabel.Anchor = AnchorStyles.Left;
            this._keyFileLabel.Name = "_keyFileLabel";
            this._keyFileLabel.Text = SR.GetString("PPG_Signing_KeyFileLabel");

            this._keyFileTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this._keyFileTextBox.Name = "_keyFileTextBox";
            this._keyFileTextBox.ReadOnly = true;

            this._newKeyButton.AutoSize = true;
            this._newKeyButton.Name = "_newKeyButton";
            this._newKeyButton.Text = SR.GetString("PPG_Signing_KeyFileNewText");
            this._newKeyButton.Click += new EventHandler(this.NewKeyButton_Click);

            this._changePasswordButton.AutoSize = true;
            this._changePasswordButton.Name = "_changePasswordButton";
            this._changePasswordButton.Text = SR.GetString("PPG_Signing_ChangePasswordButton");
            this._changePasswordButton.Click += new EventHandler(this.ChangePasswordButton_Click);

            this._table.ColumnCount = 4;
            this._table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this._table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this._table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this._table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this._table.RowCount = 1;
            this._table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this._table.Controls.Add(this._keyFileLabel, 0, 0);
            this._table.Controls.Add(this._keyFileTextBox, 1, 0);
            this._table.Controls.Add(this._newKeyButton, 2, 0);
            this._table.Controls.Add(this._changePasswordButton, 3, 0);
            this._table.Dock = DockStyle.Top;
            this._table.AutoSize = true;
            this._table.Name = "_table";

            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._table);
            this.Name = "SigningPropertyPage";
            this.Size = new System.Drawing.Size(500, 120);
            this._table.ResumeLayout(false);
            this._table.PerformLayout();
            this.ResumeLayout(false);
        }

        protected override string GetF1HelpKeyword()
        {
            return Constants.HelpTopic_VBProjPropSigning;
        }

        protected override void PostInitPage()
        {
            // The text and button states depend on ProjectHierarchy, so they are filled in once
            // the base class has initialized the page.
            ShowKeyFile();
        }

        /// <summary>
        /// Shows the project's key file; only an existing .pfx file has a password to change.
        /// </summary>
        private void ShowKeyFile()
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            // With no project the box shows an empty string, so both buttons below end up
            // disabled.
            _keyFileTextBox.Text = project == null ? "" : project.GetMSBuildProperty("AssemblyOriginatorKeyFile");
            _newKeyButton.Enabled = project != null;
            // The key file is combined with the project folder. For "App.pfx" in the folder C:\p,
            // the page checks C:\p\App.pfx. An "App.snk" key, or a .pfx name with no file behind
            // it, leaves the button disabled.
            _changePasswordButton.Enabled = project != null
                && string.Equals(Path.GetExtension(_keyFileTextBox.Text), ".pfx", StringComparison.OrdinalIgnoreCase)
                && File.Exists(Path.Combine(project.ProjectDirectory, _keyFileTextBox.Text));
        }

        /// <summary>
        /// Asks for the password of a new .pfx key file, has the key service create the file in
        /// the project folder, and makes it the project's signing key.
        /// </summary>
        private void NewKeyButton_Click(object sender, EventArgs e)
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            if (project == null)
                return;

            using (PfxPasswordDialog dlg = new PfxPasswordDialog(SR.GetString("PPG_Signing_KeyFileNew_Title"), SR.GetString("PPG_Signing_CreateNewKeyPasswordPrompt"), true))
            {
                if (dlg.ShowDialog(SLPackage.Package) != DialogResult.OK)
                    return;

                // The key file is named after the project. A project named App gets App.pfx in its
                // own folder, and the bare name is what goes into the build property.
                string keyFile = project.ProjectName + ".pfx";
                IVsStrongNameKeys keyService = ThreadHelper.JoinableTaskFactory.Run(async () =>
                    await SLUtil.GetServiceAsync<IVsStrongNameKeys, SVsStrongNameKeys>(SLPackage.Package));
                // A missing key service is given E_FAIL, so it ends in the same message box as a
                // failing CreateKeyFile.
                int hr = keyService != null
                    ? keyService.CreateKeyFile(Path.Combine(project.ProjectDirectory, keyFile), dlg.Password)
                    : NativeMethods.E_FAIL;
                if (NativeMethods.Failed(hr))
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () =>
                        await SLUtil.ShowMessageBoxAsync(Marshal.GetExceptionForHR(hr).Message));
                    return;
                }

                // force file open -> checkout
                hr = ThreadHelper.JoinableTaskFactory.Run(async () => await project.CheckoutProjectFileAsync(false));
                // Only S_OK sets the properties. On any other result the key file stays on disk
                // but the project does not use it.
                if (hr == VSConstants.S_OK)
                {
                    project.SetMSBuildProperty("AssemblyOriginatorKeyFile", keyFile);
                    project.SetMSBuildBoolProperty("SignAssembly", true);
                }
            }
            // Reached after a checkout with any result, but not after a cancelled dialog or a
            // failed key creation, which return earlier.
            ShowKeyFile();
        }

        private void ChangePasswordButton_Click(object sender, EventArgs e)
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            if (project == null)
                return;

            // The dialog gets the text box's path resolved against the project folder, the same
            // file that ShowKeyFile checked before it enabled this button.
            using (ChangePasswordDialog dlg = new ChangePasswordDialog(Path.Combine(project.ProjectDirectory, _keyFileTextBox.Text), SLPackage.Package))
            {
                // The result is not checked and the page is not refreshed, since the key file's
                // name stays the same.
                dlg.ShowDialog(SLPackage.Package);
            }
        }
	}
}
