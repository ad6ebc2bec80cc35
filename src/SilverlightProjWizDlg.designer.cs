namespace Microsoft.VisualStudio.Silverlight
{
    partial class SilverlightProjWizDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button IDOK;
        private System.Windows.Forms.Button IDCancel;
        private System.Windows.Forms.Label _webTypeLabel;
        private System.Windows.Forms.TextBox _webNameTextbox;
        private System.Windows.Forms.Label _webNameLabel;
        private System.Windows.Forms.CheckBox _AddTestPageCheckBox;
        private System.Windows.Forms.Panel _newWebPanel;
        private System.Windows.Forms.CheckBox _enableSilverDebugCheckBox;
        private System.Windows.Forms.CheckBox _makeStartPageCheckBox;
        private System.Windows.Forms.ComboBox _webTypeComboBox;
        private System.Windows.Forms.GroupBox _optionsGroupBox;
        private System.Windows.Forms.Panel _startOptionsPanel;
        private System.Windows.Forms.ComboBox _targetVersionCombo;
        private System.Windows.Forms.Label _targetVersionLabel;
        private System.Windows.Forms.CheckBox _AspNetIntegrationCheckBox;
        private System.Windows.Forms.CheckBox _useWebCheckbox;
        private System.Windows.Forms.ComboBox _websInSlnCombobox;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Microsoft.VisualStudio.Silverlight.SilverlightProjWizDlg));
            System.Windows.Forms.Label label1;
            this._newWebPanel = new System.Windows.Forms.Panel();
            this._webTypeComboBox = new System.Windows.Forms.ComboBox();
            this._webNameTextbox = new System.Windows.Forms.TextBox();
            this._webNameLabel = new System.Windows.Forms.Label();
            this._webTypeLabel = new System.Windows.Forms.Label();
            this.IDOK = new System.Windows.Forms.Button();
            this.IDCancel = new System.Windows.Forms.Button();
            this._AddTestPageCheckBox = new System.Windows.Forms.CheckBox();
            this._enableSilverDebugCheckBox = new System.Windows.Forms.CheckBox();
            this._makeStartPageCheckBox = new System.Windows.Forms.CheckBox();
            this._optionsGroupBox = new System.Windows.Forms.GroupBox();
            this._targetVersionCombo = new System.Windows.Forms.ComboBox();
            this._targetVersionLabel = new System.Windows.Forms.Label();
            this._AspNetIntegrationCheckBox = new System.Windows.Forms.CheckBox();
            this._startOptionsPanel = new System.Windows.Forms.Panel();
            this._useWebCheckbox = new System.Windows.Forms.CheckBox();
            this._websInSlnCombobox = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            this._newWebPanel.SuspendLayout();
            this._optionsGroupBox.SuspendLayout();
            this._startOptionsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = System.Drawing.SystemColors.ControlText;
            label1.Name = "label1";
            label1.UseCompatibleTextRendering = true;
            // 
            // _newWebPanel
            // 
            resources.ApplyResources(this._newWebPanel, "_newWebPanel");
            this._newWebPanel.Controls.Add(this._webTypeComboBox);
            this._newWebPanel.Controls.Add(this._webNameTextbox);
            this._newWebPanel.Controls.Add(this._webNameLabel);
            this._newWebPanel.Controls.Add(this._webTypeLabel);
            this._newWebPanel.Name = "_newWebPanel";
            this._newWebPanel.TabStop = true;
            // 
            // _webTypeComboBox
            // 
            this._webTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._webTypeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this._webTypeComboBox, "_webTypeComboBox");
            this._webTypeComboBox.Name = "_webTypeComboBox";
            this._webTypeComboBox.SelectedIndexChanged += new System.EventHandler(this._webTypeComboBox_SelectedIndexChanged);
            // 
            // _webNameTextbox
            // 
            resources.ApplyResources(this._webNameTextbox, "_webNameTextbox");
            this._webNameTextbox.Name = "_webNameTextbox";
            // 
            // _webNameLabel
            // 
            resources.ApplyResources(this._webNameLabel, "_webNameLabel");
            this._webNameLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._webNameLabel.Name = "_webNameLabel";
            this._webNameLabel.UseCompatibleTextRendering = true;
            // 
            // _webTypeLabel
            // 
            resources.ApplyResources(this._webTypeLabel, "_webTypeLabel");
            this._webTypeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._webTypeLabel.Name = "_webTypeLabel";
            this._webTypeLabel.UseCompatibleTextRendering = true;
            // 
            // IDOK
            // 
            resources.ApplyResources(this.IDOK, "IDOK");
            this.IDOK.Name = "IDOK";
            this.IDOK.BackColor = System.Drawing.SystemColors.Control;
            this.IDOK.UseCompatibleTextRendering = true;
            this.IDOK.Click += new System.EventHandler(this.IDOK_Click);
            // 
            // IDCancel
            // 
            resources.ApplyResources(this.IDCancel, "IDCancel");
            this.IDCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.IDCancel.Name = "IDCancel";
            this.IDCancel.BackColor = System.Drawing.SystemColors.Control;
            this.IDCancel.UseCompatibleTextRendering = true;
            this.IDCancel.Click += new System.EventHandler(this.IDCancel_Click);
            // 
            // _AddTestPageCheckBox
            // 
            resources.ApplyResources(this._AddTestPageCheckBox, "_AddTestPageCheckBox");
            this._AddTestPageCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this._AddTestPageCheckBox.Name = "_AddTestPageCheckBox";
            this._AddTestPageCheckBox.UseCompatibleTextRendering = true;
            this._AddTestPageCheckBox.UseVisualStyleBackColor = true;
            this._AddTestPageCheckBox.CheckedChanged += new System.EventHandler(this._AddTestPageCheckBox_CheckedChanged);
            // 
            // _enableSilverDebugCheckBox
            // 
            resources.ApplyResources(this._enableSilverDebugCheckBox, "_enableSilverDebugCheckBox");
            this._enableSilverDebugCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this._enableSilverDebugCheckBox.Name = "_enableSilverDebugCheckBox";
            this._enableSilverDebugCheckBox.UseCompatibleTextRendering = true;
            this._enableSilverDebugCheckBox.UseVisualStyleBackColor = true;
            // 
            // _makeStartPageCheckBox
            // 
            resources.ApplyResources(this._makeStartPageCheckBox, "_makeStartPageCheckBox");
            this._makeStartPageCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this._makeStartPageCheckBox.Name = "_makeStartPageCheckBox";
            this._makeStartPageCheckBox.UseCompatibleTextRendering = true;
            this._makeStartPageCheckBox.UseVisualStyleBackColor = true;
            // 
            // _optionsGroupBox
            // 
            resources.ApplyResources(this._optionsGroupBox, "_optionsGroupBox");
            this._optionsGroupBox.CausesValidation = false;
            this._optionsGroupBox.Controls.Add(this._targetVersionCombo);
            this._optionsGroupBox.Controls.Add(this._targetVersionLabel);
            this._optionsGroupBox.Controls.Add(this._AspNetIntegrationCheckBox);
            this._optionsGroupBox.Controls.Add(this._startOptionsPanel);
            this._optionsGroupBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this._optionsGroupBox.Name = "_optionsGroupBox";
            this._optionsGroupBox.TabStop = false;
            this._optionsGroupBox.UseCompatibleTextRendering = true;
            // 
            // _targetVersionCombo
            // 
            this._targetVersionCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._targetVersionCombo.Enabled = false;
            resources.ApplyResources(this._targetVersionCombo, "_targetVersionCombo");
            this._targetVersionCombo.FormattingEnabled = true;
            this._targetVersionCombo.Name = "_targetVersionCombo";
            this._targetVersionCombo.SelectedIndexChanged += new System.EventHandler(this._targetVersionCombo_SelectedIndexChanged);
            // 
            // _targetVersionLabel
            // 
            resources.ApplyResources(this._targetVersionLabel, "_targetVersionLabel");
            this._targetVersionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._targetVersionLabel.Name = "_targetVersionLabel";
            this._targetVersionLabel.UseCompatibleTextRendering = true;
            // 
            // _AspNetIntegrationCheckBox
            // 
            resources.ApplyResources(this._AspNetIntegrationCheckBox, "_AspNetIntegrationCheckBox");
            this._AspNetIntegrationCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this._AspNetIntegrationCheckBox.Name = "_AspNetIntegrationCheckBox";
            this._AspNetIntegrationCheckBox.UseCompatibleTextRendering = true;
            this._AspNetIntegrationCheckBox.UseVisualStyleBackColor = true;
            // 
            // _startOptionsPanel
            // 
            resources.ApplyResources(this._startOptionsPanel, "_startOptionsPanel");
            this._startOptionsPanel.Controls.Add(this._AddTestPageCheckBox);
            this._startOptionsPanel.Controls.Add(this._makeStartPageCheckBox);
            this._startOptionsPanel.Controls.Add(this._enableSilverDebugCheckBox);
            this._startOptionsPanel.Name = "_startOptionsPanel";
            // 
            // _useWebCheckbox
            // 
            resources.ApplyResources(this._useWebCheckbox, "_useWebCheckbox");
            this._useWebCheckbox.Name = "_useWebCheckbox";
            this._useWebCheckbox.UseCompatibleTextRendering = true;
            this._useWebCheckbox.UseVisualStyleBackColor = true;
            this._useWebCheckbox.CheckedChanged += new System.EventHandler(this._useWebCheckbox_CheckedChanged);
            // 
            // _websInSlnCombobox
            // 
            this._websInSlnCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._websInSlnCombobox.FormattingEnabled = true;
            resources.ApplyResources(this._websInSlnCombobox, "_websInSlnCombobox");
            this._websInSlnCombobox.Name = "_websInSlnCombobox";
            this._websInSlnCombobox.SelectedIndexChanged += new System.EventHandler(this._websInSlnCombobox_SelectedIndexChanged);
            // 
            // SilverlightProjWizDlg
            // 
            this.AcceptButton = this.IDOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.IDCancel;
            this.Controls.Add(this._websInSlnCombobox);
            this.Controls.Add(this._useWebCheckbox);
            this.Controls.Add(label1);
            this.Controls.Add(this._newWebPanel);
            this.Controls.Add(this.IDCancel);
            this.Controls.Add(this.IDOK);
            this.Controls.Add(this._optionsGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SilverlightProjWizDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SilverlightProjWizDlg_Load);
            this._newWebPanel.ResumeLayout(false);
            this._newWebPanel.PerformLayout();
            this._optionsGroupBox.ResumeLayout(false);
            this._optionsGroupBox.PerformLayout();
            this._startOptionsPanel.ResumeLayout(false);
            this._startOptionsPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
