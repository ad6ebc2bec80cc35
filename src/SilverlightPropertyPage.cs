/*
 * Binds eight controls to the project's SL properties through the PropertyControlData table that
 * the base page uses to read, show and apply values. Check boxes go through the CheckBoxSet and
 * CheckBoxGet delegates, and they mark their property dirty themselves when the user clicks them.
 * PostInitPage hides the options that the project's SL version does not support. The getters for
 * out-of-browser and in-browser elevation create the needed settings files when the checked value
 * is applied. The settings button creates the out-of-browser file and opens its dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualStudio.Editors.PropertyPages;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// Property page for the project's SL settings: the application package, the manifest, and the
	/// out-of-browser and in-browser options, with the button that opens the out-of-browser
	/// settings.
	/// </summary>
	internal class SilverlightPropertyPage : PropPageUserControlBase
	{
        private TableLayoutPanel _table;
        private CheckBox _xapOutputsCheckBox;
        private TextBox _xapFilenameTextBox;
        private TextBox _appEntryObjectTextBox;
        private CheckBox _buildManifestCheckBox;
        private TextBox _manifestTemplateTextBox;
        private CheckBox _usePlatformExtensionsCheckBox;
        private CheckBox _enableOutOfBrowserCheckBox;
        private Button _outOfBrowserSettingsButton;
        private CheckBox _requireInBrowserElevationCheckBox;

        /// <summary>
        /// Built once and cached in m_ControlData. Check boxes move their value through the set and
        /// get delegates; the text boxes use their text.
        /// </summary>
        protected override PropertyControlData[] ControlData
        {
            get
            {
                // The table is built once and then reused. Each entry holds the control field as
                // it stood when the table was built, so the table must not be built before
                // InitializeComponent has created the controls, or the cache would keep nulls.
                if (null == m_ControlData)
                {
                    // Each entry pairs a dispatch id and property name with its control. The two
                    // out-of-browser and elevation entries swap CheckBoxGet for getters that also
                    // create a settings file.
                    m_ControlData = new PropertyControlData[]
                    {
                        new PropertyControlData((uint)SilverlightProject_DispID.XapOutputs, "XapOutputs", _xapOutputsCheckBox,
                                                CheckBoxSet, CheckBoxGet, ControlDataFlags.DTBCommit),
                        new PropertyControlData((uint)SilverlightProject_DispID.XapFilename, "XapFilename", _xapFilenameTextBox,
                                                ControlDataFlags.DTBCommit | ControlDataFlags.UsesTextBoxTextAsUnevaluatedProperty),
                        new PropertyControlData((uint)SilverlightProject_DispID.AppEntryObject, "AppEntryObject", _appEntryObjectTextBox,
                                                ControlDataFlags.DTBCommit | ControlDataFlags.UsesTextBoxTextAsUnevaluatedProperty),
                        new PropertyControlData((uint)SilverlightProject_DispID.BuildManifest, "BuildManifest", _buildManifestCheckBox,
                                                CheckBoxSet, CheckBoxGet, ControlDataFlags.DTBCommit),
                        new PropertyControlData((uint)SilverlightProject_DispID.ManifestTemplate, "ManifestTemplate", _manifestTemplateTextBox,
                                                ControlDataFlags.DTBCommit | ControlDataFlags.UsesTextBoxTextAsUnevaluatedProperty),
                        new PropertyControlData((uint)SilverlightProject_DispID.UsePlatformExtensions, "UsePlatformExtensions", _usePlatformExtensionsCheckBox,
                                                CheckBoxSet, CheckBoxGet, ControlDataFlags.DTBCommit),
                        new PropertyControlData((uint)SilverlightProject_DispID.EnableOutOfBrowser, "EnableOutOfBrowser", _enableOutOfBrowserCheckBox,
                                                CheckBoxSet, EnableOutOfBrowserGet, ControlDataFlags.DTBCommit),
                        new PropertyControlData((uint)SilverlightProject_DispID.RequireInBrowserElevation, "RequireInBrowserElevation", _requireInBrowserElevationCheckBox,
                                                CheckBoxSet, RequireInBrowserElevationGet, ControlDataFlags.DTBCommit)
                    };
                }
                return m_ControlData;
            }
        }

        public SilverlightPropertyPage()
            : base()
        {
            // Must run before ControlData is first read below, because the table captures the
            // control fields at that moment.
            InitializeComponent();

            AddChangeHandlers();
            // Check boxes get their own dirty handler here. Text box entries have none added in
            // this loop.
            foreach (PropertyControlData data in ControlData)
            {
                CheckBox checkBox = data.FormControl as CheckBox;
                if (checkBox != null)
                {
                    // Copied into a local so that each handler keeps the id of its own check box.
                    uint dispId = data.DispId;
                    checkBox.CheckedChanged += delegate
                    {
                        // While the page is loading values (m_fInsideInit), setting Checked fires
                        // CheckedChanged too. Those changes must not mark the property dirty, so
                        // only user changes do.
                        if (!m_fInsideInit)
                            SetDirty(dispId, true);
                    };
                }
            }
        }

        /// <summary>
        /// Two columns: an auto-sized one for the names and check boxes, and a percent one that
        /// takes the rest. The rows are added by AddRow from top to bottom in the order of the
        /// calls.
        /// </summary>
        private void InitializeComponent()
        {
            this._table = new TableLayoutPanel();
            this._xapOutputsCheckBox = new CheckBox();
            this._xapFilenameTextBox = new TextBox();
            this._appEntryObjectTextBox = new TextBox();
            this._buildManifestCheckBox = new CheckBox();
            this._manifestTemplateTextBox = new TextBox();
            this._usePlatformExtensionsCheckBox = new CheckBox();
            this._enableOutOfBrowserCheckBox = new CheckBox();
            this._outOfBrowserSettingsButton = new Button();
            this._requireInBrowserElevationCheckBox = new CheckBox();
            this._table.SuspendLayout();
            this.SuspendLayout();

            this._xapOutputsCheckBox.Name = "_xapOutputsCheckBox";
            this._xapFilenameTextBox.Name = "_xapFilenameTextBox";
            this._appEntryObjectTextBox.Name = "_appEntryObjectTextBox";
            this._buildManifestCheckBox.Name = "_buildManifestCheckBox";
            this._manifestTemplateTextBox.Name = "_manifestTemplateTextBox";
            this._usePlatformExtensionsCheckBox.Name = "_usePlatformExtensionsCheckBox";
            this._enableOutOfBrowserCheckBox.Name = "_enableOutOfBrowserCheckBox";
            this._requireInBrowserElevationCheckBox.Name = "_requireInBrowserElevationCheckBox";

            this._table.ColumnCount = 2;
            this._table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this._table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this._table.Dock = DockStyle.Fill;
            this._table.Name = "_table";

            AddRow(this._xapOutputsCheckBox, "Project_PropName_XapOutputs", null);
            AddRow(new Label(), "Project_PropName_XapFilename", this._xapFilenameTextBox);
            AddRow(new Label(), "Project_PropName_AppEntryObject", this._appEntryObjectTextBox);
            AddRow(this._buildManifestCheckBox, "Project_PropName_BuildManifest", null);
            AddRow(new Label(), "Project_PropName_ManifestTemplate", this._manifestTemplateTextBox);
            AddRow(this._usePlatformExtensionsCheckBox, "Project_PropName_UsePlatformExtensions", null);
            AddRow(this._enableOutOfBrowserCheckBox, "Project_PropName_EnableOutOfBrowser", this._outOfBrowserSettingsButton);
            AddRow(this._requireInBrowserElevationCheckBox, "Project_PropName_RequireInBrowserElevation", null);

            this._outOfBrowserSettingsButton.AutoSize = true;
            this._outOfBrowserSettingsButton.Anchor = AnchorStyles.Left;
            this._outOfBrowserSettingsButton.Name = "_outOfBrowserSettingsButton";
            this._outOfBrowserSettingsButton.Text = SR.GetString("Project_OutOfBrowserSettingsButton");
            this._outOfBrowserSettingsButton.Click += new EventHandler(this.OutOfBrowserSettingsButton_Click);
            this._enableOutOfBrowserCheckBox.CheckedChanged += delegate
            {
                this._outOfBrowserSettingsButton.Enabled = this._enableOutOfBrowserCheckBox.Checked;
            };

            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._table);
            this.Name = "SilverlightPropertyPage";
            this.Size = new System.Drawing.Size(500, 260);
            this._table.ResumeLayout(false);
            this._table.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Adds one row: the property's name on the first control (a label or a check box) and,
        /// when given, a second control beside it.
        /// </summary>
        private void AddRow(Control first, string nameResource, Control second)
        {
            first.Text = SR.GetString(nameResource);
            first.AutoSize = true;
            first.Anchor = AnchorStyles.Left;
            // The post-increment returns the old count as the row index. The first call uses row 0
            // and leaves RowCount at 1, and the eighth call uses row 7.
            int row = this._table.RowCount++;
            this._table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this._table.Controls.Add(first, 0, row);
            if (second != null)
            {
                // Only text boxes stretch across the second column. The out-of-browser settings
                // button keeps its own size.
                if (second is TextBox)
                    second.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                this._table.Controls.Add(second, 1, row);
            }
        }

        protected override string GetF1HelpKeyword()
        {
            return Constants.HelpTopic_SilverlightPropertyPage;
        }

        /// <summary>
        /// Options that the project's SL version does not support are not shown.
        /// </summary>
        protected override void PostInitPage()
        {
            // With no project every option stays visible, and only the button's enabled state
            // below is set.
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            if (project != null)
            {
                // The out-of-browser check box and its settings button are shown or hidden
                // together.
                bool outOfBrowser = SLPackage.SLVersionSupportsFeature(SLFeature.OutOfBrowser, project.SilverlightVersion);
                _enableOutOfBrowserCheckBox.Visible = outOfBrowser;
                _outOfBrowserSettingsButton.Visible = outOfBrowser;
                _usePlatformExtensionsCheckBox.Visible = SLPackage.SLVersionSupportsFeature(SLFeature.PlatformExtensions, project.SilverlightVersion);
                _requireInBrowserElevationCheckBox.Visible = SLPackage.SLVersionSupportsFeature(SLFeature.InBrowserElevation, project.SilverlightVersion);
            }
            // Set here as well as in the CheckedChanged handler, because the loaded value may not
            // have changed the check box.
            _outOfBrowserSettingsButton.Enabled = _enableOutOfBrowserCheckBox.Checked;
        }

        private bool CheckBoxSet(Control control, PropertyDescriptor prop, object value)
        {
            ((CheckBox)control).Checked = value is bool && (bool)value;
            return true;
        }

        private bool CheckBoxGet(Control control, PropertyDescriptor prop, ref object value)
        {
            value = ((CheckBox)control).Checked;
            return true;
        }

        /// <summary>
        /// Enabling out-of-browser needs the settings file, which the build and the settings
        /// dialog read; it is created when the change is applied.
        /// </summary>
        private bool EnableOutOfBrowserGet(Control control, PropertyDescriptor prop, ref object value)
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            // The file is only ever created here, never deleted: clearing the box later leaves an
            // existing settings file in place.
            if (project != null && _enableOutOfBrowserCheckBox.Checked)
                project.CreateOutOfBrowserSettingsFileIfNeeded();
            return CheckBoxGet(control, prop, ref value);
        }

        /// <summary>
        /// Requiring elevation in the browser needs the in-browser settings file, which the build
        /// reads; it is created when the change is applied.
        /// </summary>
        private bool RequireInBrowserElevationGet(Control control, PropertyDescriptor prop, ref object value)
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            // As for out-of-browser, only a checked box creates the file, and clearing it leaves
            // the file where it is.
            if (project != null && _requireInBrowserElevationCheckBox.Checked)
                project.CreateInBrowserSettingsFileIfNeeded();
            return CheckBoxGet(control, prop, ref value);
        }

        /// <summary>
        /// Opens the out-of-browser settings, creating the settings file first if the project has
        /// none, since the dialog loads it.
        /// </summary>
        private void OutOfBrowserSettingsButton_Click(object sender, EventArgs e)
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            // With no project the click does nothing and no dialog opens.
            if (project == null)
                return;

            project.CreateOutOfBrowserSettingsFileIfNeeded();
            using (OutOfBrowserSettingsDlg dlg = new OutOfBrowserSettingsDlg(project))
            {
                // Owned by the page, so the dialog is modal to it.
                dlg.ShowDialog(this);
            }
        }
	}
}
