namespace Microsoft.VisualStudio.Silverlight {
    partial class FwlinkMessageDlg {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FwlinkMessageDlg));
            this.IDOK = new System.Windows.Forms.Button();
            this._messageLabel = new System.Windows.Forms.Label();
            this._fwlink = new System.Windows.Forms.LinkLabel();
            this._fwlink2 = new System.Windows.Forms.LinkLabel();
            this._fwlinkLabel1 = new System.Windows.Forms.Label();
            this._fwlinkLabel2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // IDOK
            // 
            resources.ApplyResources(this.IDOK, "IDOK");
            this.IDOK.Name = "IDOK";
            this.IDOK.UseCompatibleTextRendering = true;
            this.IDOK.UseVisualStyleBackColor = true;
            this.IDOK.Click += new System.EventHandler(this.IDOK_Click);
            // 
            // _messageLabel
            // 
            resources.ApplyResources(this._messageLabel, "_messageLabel");
            this._messageLabel.MaximumSize = new System.Drawing.Size(441, 0);
            this._messageLabel.MinimumSize = new System.Drawing.Size(441, 0);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.UseCompatibleTextRendering = true;
            this._messageLabel.UseMnemonic = false;
            // 
            // _fwlink
            // 
            resources.ApplyResources(this._fwlink, "_fwlink");
            this._fwlink.Name = "_fwlink";
            this._fwlink.TabStop = true;
            this._fwlink.UseCompatibleTextRendering = true;
            this._fwlink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // _fwlink2
            // 
            resources.ApplyResources(this._fwlink2, "_fwlink2");
            this._fwlink2.Name = "_fwlink2";
            this._fwlink2.TabStop = true;
            this._fwlink2.UseCompatibleTextRendering = true;
            this._fwlink2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // _fwlinkLabel1
            // 
            resources.ApplyResources(this._fwlinkLabel1, "_fwlinkLabel1");
            this._fwlinkLabel1.MaximumSize = new System.Drawing.Size(441, 0);
            this._fwlinkLabel1.MinimumSize = new System.Drawing.Size(441, 0);
            this._fwlinkLabel1.Name = "_fwlinkLabel1";
            this._fwlinkLabel1.UseCompatibleTextRendering = true;
            // 
            // _fwlinkLabel2
            // 
            resources.ApplyResources(this._fwlinkLabel2, "_fwlinkLabel2");
            this._fwlinkLabel2.MaximumSize = new System.Drawing.Size(441, 0);
            this._fwlinkLabel2.MinimumSize = new System.Drawing.Size(441, 0);
            this._fwlinkLabel2.Name = "_fwlinkLabel2";
            this._fwlinkLabel2.UseCompatibleTextRendering = true;
            // 
            // FwlinkMessageDlg
            // 
            this.AcceptButton = this.IDOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CausesValidation = false;
            this.Controls.Add(this._fwlinkLabel2);
            this.Controls.Add(this._fwlinkLabel1);
            this.Controls.Add(this._fwlink2);
            this.Controls.Add(this._fwlink);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this.IDOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FwlinkMessageDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FwlinkMessageDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button IDOK;
        private System.Windows.Forms.Label _messageLabel;
        private System.Windows.Forms.LinkLabel _fwlink;
        private System.Windows.Forms.LinkLabel _fwlink2;
        private System.Windows.Forms.Label _fwlinkLabel1;
        private System.Windows.Forms.Label _fwlinkLabel2;
    }
}
