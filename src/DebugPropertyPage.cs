/*
 * Shows and edits how debugging starts a Silverlight project: a dynamically chosen page, a
 * specific page typed in or browsed for, or an out-of-browser launch through a project picked from
 * a combo box. The ControlData table binds three project properties to the page. The start action
 * and out-of-browser project properties go through get/set delegates that convert between the
 * stored values and the radio buttons or combo box. Code that loads values sets m_fInsideInit so
 * the change handlers don't mark properties dirty; user edits call SetDirty instead. After each
 * load or edit, SetStartActionControlsVisibility works out again which controls are enabled and
 * whether the warning label shows.
 */
using System;

namespace Microsoft.VisualStudio.Silverlight
{
	using StartPageLaunchProperties = SilverlightProject_DispID;
	internal class DebugPropertyPage : Microsoft.VisualStudio.Editors.PropertyPages.PropPageUserControlBase
	{
        private System.Windows.Forms.TextBox SpecificPageTextBox;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton SpecificPageRadio;
        private System.Windows.Forms.RadioButton DynamicPageRadio;
        private System.Windows.Forms.Button SpecificPageBrowseButton;
        private System.Windows.Forms.RadioButton _launchOfflineRadioButton;
        private System.Windows.Forms.ComboBox _oobProjectsCombobox;
        private System.Windows.Forms.Label _warningLabel;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label13;

        /// <summary>
        /// Built on first access and cached in m_ControlData. StartPageUrl is bound directly to the
        /// text box. DebugStartAction has no control and depends only on its delegates.
        /// OutOfBrowserProjectToDebug pairs the combo box with delegates and is also flagged
        /// DynamicDefault.
        /// </summary>
        protected override Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData[] ControlData
        {
            get
            {
                if (null == m_ControlData)
                {
                    m_ControlData = new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData[]
			        {
                        new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData((uint)StartPageLaunchProperties.StartPageUrl, "StartPageUrl",
                                                                              this.SpecificPageTextBox, Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.DTBCommit | Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.UsesTextBoxTextAsUnevaluatedProperty ),
                        new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData((uint)StartPageLaunchProperties.DebugStartAction, "DebugStartAction", null,
                                                                              new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData.SetDelegate( this.DebugStartPageRadioSet ),
                                                                              new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData.GetDelegate( this.DebugStartPageRadioGet ), 
                                                                              Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.DTBCommit | Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.UsesTextBoxTextAsUnevaluatedProperty),
                        new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData((uint)StartPageLaunchProperties.OutOfBrowserProjectToDebug, "OutOfBrowserProjectToDebug", _oobProjectsCombobox,
                                                                              new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData.SetDelegate(this.OOBProjectsSet),
                                                                              new Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData.GetDelegate(this.OOBProjectsGet),
                                                                              Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.DTBCommit | Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.UsesTextBoxTextAsUnevaluatedProperty
                                                                              | Microsoft.VisualStudio.Editors.PropertyPages.ControlDataFlags.DynamicDefault 
                                                                              )
                    };
                }
                return m_ControlData;
            }
        }

        public DebugPropertyPage()
            : base()
        {
            InitializeComponent();

            AddChangeHandlers();

            PageRequiresScaling = false;
        }

        ~DebugPropertyPage()
        {
            Dispose(false);
        }
        #region Generated Windows Form Designer support code

        /// <summary>
        /// Any exception from disposing the container or the base class is swallowed, so both the
        /// explicit and the finalizer paths reach GC.SuppressFinalize.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();

                    }
                }
                base.Dispose(disposing);
            }
            catch
            {
            }
            // Reached even when disposal threw, because the catch above is empty.
            GC.SuppressFinalize(this);
        }

        private System.ComponentModel.IContainer components = null;	

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Microsoft.VisualStudio.Silverlight.DebugPropertyPage));
            this.SpecificPageTextBox = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this._warningLabel = new System.Windows.Forms.Label();
            this._oobProjectsCombobox = new System.Windows.Forms.ComboBox();
            this._launchOfflineRadioButton = new System.Windows.Forms.RadioButton();
            this.SpecificPageBrowseButton = new System.Windows.Forms.Button();
            this.SpecificPageRadio = new System.Windows.Forms.RadioButton();
            this.DynamicPageRadio = new System.Windows.Forms.RadioButton();
            this.panel15 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.label11 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.panel2.SuspendLayout();
            this.panel15.SuspendLayout();
            this.panel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // SpecificPageTextBox
            // 
            resources.ApplyResources(this.SpecificPageTextBox, "SpecificPageTextBox");
            this.SpecificPageTextBox.Name = "SpecificPageTextBox";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._warningLabel);
            this.panel2.Controls.Add(this._oobProjectsCombobox);
            this.panel2.Controls.Add(this._launchOfflineRadioButton);
            this.panel2.Controls.Add(this.SpecificPageBrowseButton);
            this.panel2.Controls.Add(this.SpecificPageRadio);
            this.panel2.Controls.Add(this.DynamicPageRadio);
            this.panel2.Controls.Add(this.SpecificPageTextBox);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // _warningLabel
            // 
            resources.ApplyResources(this._warningLabel, "_warningLabel");
            this._warningLabel.Name = "_warningLabel";
            this._warningLabel.UseCompatibleTextRendering = true;
            // 
            // _oobProjectsCombobox
            // 
            this._oobProjectsCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._oobProjectsCombobox.FormattingEnabled = true;
            resources.ApplyResources(this._oobProjectsCombobox, "_oobProjectsCombobox");
            this._oobProjectsCombobox.Name = "_oobProjectsCombobox";
            this._oobProjectsCombobox.SelectionChangeCommitted += new System.EventHandler(this._oobProjectsCombobox_SelectionChangeCommitted);
            // 
            // _launchOfflineRadioButton
            // 
            resources.ApplyResources(this._launchOfflineRadioButton, "_launchOfflineRadioButton");
            this._launchOfflineRadioButton.Name = "_launchOfflineRadioButton";
            this._launchOfflineRadioButton.TabStop = true;
            this._launchOfflineRadioButton.UseCompatibleTextRendering = true;
            this._launchOfflineRadioButton.UseVisualStyleBackColor = true;
            this._launchOfflineRadioButton.CheckedChanged += new System.EventHandler(this.DebugStartActionRadio_CheckedChanged);
            // 
            // SpecificPageBrowseButton
            // 
            resources.ApplyResources(this.SpecificPageBrowseButton, "SpecificPageBrowseButton");
            this.SpecificPageBrowseButton.Name = "SpecificPageBrowseButton";
            this.SpecificPageBrowseButton.UseCompatibleTextRendering = true;
            this.SpecificPageBrowseButton.UseVisualStyleBackColor = true;
            this.SpecificPageBrowseButton.Click += new System.EventHandler(this.SpecificPageBrowseButton_Click);
            // 
            // SpecificPageRadio
            // 
            resources.ApplyResources(this.SpecificPageRadio, "SpecificPageRadio");
            this.SpecificPageRadio.Name = "SpecificPageRadio";
            this.SpecificPageRadio.UseCompatibleTextRendering = true;
            this.SpecificPageRadio.UseVisualStyleBackColor = true;
            this.SpecificPageRadio.CheckedChanged += new System.EventHandler(this.DebugStartActionRadio_CheckedChanged);
            // 
            // DynamicPageRadio
            // 
            resources.ApplyResources(this.DynamicPageRadio, "DynamicPageRadio");
            this.DynamicPageRadio.Name = "DynamicPageRadio";
            this.DynamicPageRadio.UseCompatibleTextRendering = true;
            this.DynamicPageRadio.UseVisualStyleBackColor = true;
            this.DynamicPageRadio.CheckedChanged += new System.EventHandler(this.DebugStartActionRadio_CheckedChanged);
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.panel5);
            this.panel15.Controls.Add(this.label13);
            resources.ApplyResources(this.panel15, "panel15");
            this.panel15.Name = "panel15";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.label11);
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // label11
            // 
            this.label11.BackColor = System.Drawing.SystemColors.ControlDark;
            this.label11.CausesValidation = false;
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            this.label11.UseCompatibleTextRendering = true;
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            this.label13.UseCompatibleTextRendering = true;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel15);
            this.Controls.Add(this.panel2);
            this.Name = "DebugPropertyPage";
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel15.ResumeLayout(false);
            this.panel15.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Returns one fixed keyword, whatever the project state.
        /// </summary>
        protected override string GetF1HelpKeyword()
        {
            return "SilverlightProjects.DebugPropertyPage";
        }

        /// <summary>
        /// If the project's Silverlight version lacks out-of-browser support, the offline controls
        /// are hidden. If that version supports out-of-browser emulation, the offline radio button
        /// is relabelled instead. When no project resolves, the first test fails and only the
        /// emulation check runs.
        /// </summary>
        protected override void PostInitPage()
        {
            // check to see which project modes we support.  if we don't support OOB, 
            // then remove those features
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            if (project != null && !SLPackage.SLVersionSupportsFeature(SLFeature.OutOfBrowser, project.SilverlightVersion))
            {
                _launchOfflineRadioButton.Visible = false;
                _oobProjectsCombobox.Visible = false;
                _warningLabel.Visible = false;

                // if it was checked, then we need to go back to "web mode"
                if (_launchOfflineRadioButton.Checked)
                {
                    DynamicPageRadio.Checked = true;
                    // The forced switch to DynamicPage is flagged as a pending change of
                    // DebugStartAction, so it is not left only in the UI.
                    SetDirty((uint)StartPageLaunchProperties.DebugStartAction, true);
                }
            }
            else if (SLPackage.SLVersionSupportsOOBEmulation())
            {
                // change the caption of the radio button based on the SL version
                _launchOfflineRadioButton.Text = SR.GetString("Project_OutOfBrowserApplication");
            }

            this.SetStartActionControlsVisibility();
        }

        /// <summary>
        /// Override this function to perform custom actions when the page is
        /// activated or deactivated. Subclasses might also want to override
        /// the OnActivate, OnDeactivate and OnApply events.
        ///
        /// This function will be called from the default implementations of
        /// OnActivate and OnDeactivate with a parameter indicating whether the
        /// page is being activated or deactivated. By overriding this function
        /// instead of the OnActivate and OnDeactivate events, a unified implementation
        /// can be done for performing actions such as attaching and detaching
        /// event handlers, making visual updates etc.
        /// </summary>
        /// <param name="activated">
        /// Indicates whether the page is being activated or deactivated
        /// </param>
        protected override void OnPageActivated(bool activated)
        {
            if (activated)
            {
                // The order matters: values are refreshed first, the radios are then set from the
                // refreshed DebugStartAction initial value, and enablement is finally computed
                // from those radios.
                RefreshPropertyValues();
                SetDebugStartPageOptions();
                SetStartActionControlsVisibility();
            }
        }

        /// <summary>
        /// Does nothing when no project resolves. The page text box and browse button follow the
        /// specific-page radio. The combo box is usable only when the offline radio is checked and
        /// the project has EnableOutOfBrowser. The warning shows only when all of these hold:
        /// offline is chosen, the version lacks OOB emulation, a combo entry is selected, and
        /// GetOfflineXapInfo fails for it.
        /// </summary>
        private void SetStartActionControlsVisibility()
        {
            SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);
            if (project == null)
                return;

            this.SpecificPageTextBox.Enabled = this.SpecificPageRadio.Checked;
            this.SpecificPageBrowseButton.Enabled = this.SpecificPageRadio.Checked;

            _oobProjectsCombobox.Enabled = _launchOfflineRadioButton.Checked && project.EnableOutOfBrowser;

            // we don't support folders in the combobox for SL4+
            if (_launchOfflineRadioButton.Checked && !SLPackage.SLVersionSupportsOOBEmulation())
            {
                string selected = _oobProjectsCombobox.SelectedItem as string;
                if (selected != null)
                {
                    string xapUrl;
                    string applicationId;
                    string folder;
                    // The project's own name maps to a null consumer, so the launch manager is
                    // asked about this project itself. For example, selecting "App" in project
                    // "App" passes null, while any other entry is passed by name.
                    string consumerName =
                        (selected != project.ProjectName) ? selected : null;
                    if (!project.OutOfBrowserLaunchMgr.GetOfflineXapInfo(consumerName, out xapUrl, out applicationId, out folder))
                        _warningLabel.Visible = true;
                    else
                        _warningLabel.Visible = false;
                }
                else                    
                    _warningLabel.Visible = false;
            }
            else
                _warningLabel.Visible = false;
        }

        /// <summary>
        /// The incoming value is ignored; the radios are set again from the property's
        /// InitialValue.
        /// </summary>
        private bool DebugStartPageRadioSet(System.Windows.Forms.Control control, System.ComponentModel.PropertyDescriptor prop, object value)
        {
            SetDebugStartPageOptions();
            return true;
        }

        private bool SetDebugStartPageOptions()
        {
            Microsoft.VisualStudio.Editors.PropertyPages.PropertyControlData pcd = GetPropertyControlData("DebugStartAction");
            if (pcd != null)
            {
                // The previous flag is saved and restored rather than cleared, so a call made
                // during an outer load does not end that outer load's suppression of SetDirty.
                bool fCurrentInsideInit = m_fInsideInit;
                m_fInsideInit = true;

                // Each radio is set from its own comparison, so one radio is checked for each of
                // the three known actions and none for any other value.
                StartAction action = (StartAction)pcd.InitialValue;

                this.DynamicPageRadio.Checked = action == StartAction.DynamicPage;
                this.SpecificPageRadio.Checked = action == StartAction.SpecificPage;
                this._launchOfflineRadioButton.Checked = action == StartAction.OfflineApplication;

                SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);

                // enable out-of-browser
                this._launchOfflineRadioButton.Enabled = project.EnableOutOfBrowser;
                this._oobProjectsCombobox.Enabled = project.EnableOutOfBrowser && this._launchOfflineRadioButton.Checked;

                m_fInsideInit = fCurrentInsideInit;
            }

            return true;
        }

        /// <summary>
        /// The radios are checked in the order specific, dynamic, offline. Returning false when
        /// none is checked leaves the stored action as it was.
        /// </summary>
        private bool DebugStartPageRadioGet(System.Windows.Forms.Control control, System.ComponentModel.PropertyDescriptor prop, ref object value)
        {
            if (SpecificPageRadio.Checked)
            {
                value = StartAction.SpecificPage;
            }
            else if (DynamicPageRadio.Checked)
            {
                value = StartAction.DynamicPage;
            }
            else if (_launchOfflineRadioButton.Checked)
            {
                value = StartAction.OfflineApplication;
            }
            else
                return false; // Leave property unchanged.

            return true;        // Property has been changed.
        }

        /// <summary>
        /// Set on the first call to OOBProjectsSet, so the combo box is filled only once; later
        /// calls change nothing, even when a new value arrives.
        /// </summary>
        private bool _OOBProjectsComboLoaded;

        /// <summary>
        /// Lists each consumer project returned by the launch manager, then this project, and tries
        /// to select the stored value. If nothing ends up selected, it falls back to the first
        /// entry and writes that entry straight to the project.
        /// </summary>
        private bool OOBProjectsSet(System.Windows.Forms.Control control, System.ComponentModel.PropertyDescriptor prop, object value)
        {
            if (!_OOBProjectsComboLoaded)
            {
                bool fCurrentInsideInit = m_fInsideInit;
                m_fInsideInit = true;

                _OOBProjectsComboLoaded = true;

                // Add ourselves to the combobox
                SLProject project = SLProject.GetProjectFromIVsHierarchy(this.ProjectHierarchy);

                // Let the launch mgr tell us who consumes our project.  This will enumerate 
                // all projects (since we don't want to search the whole IDE) to find the ones that
                // point to our project's XAP
                var consumers =
                     project.OutOfBrowserLaunchMgr.GetProjectsConsumingOurXapAsync(null);

                // The Result call is sync, which will cause the UI to freeze until we get
                // our results
                foreach(Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProjectConsumer2 consumer in consumers.Result)
                {
                    // Convert the hierarchy into the object and name into an item
                    VsHierarchyItem item = new VsHierarchyItem(consumer as Microsoft.VisualStudio.Shell.Interop.IVsHierarchy);
                    _oobProjectsCombobox.Items.Add(item.Name);
                }
                // This entry is added every time, so the list is never empty and index 0 is valid
                // below.
                _oobProjectsCombobox.Items.Add(project.ProjectName);

                // Select first item to force a refresh below
                _oobProjectsCombobox.SelectedIndex = 0;
                // A value that is not a string becomes null here, which clears the selection; the
                // -1 check below then restores a valid entry.
                try
                {
                    _oobProjectsCombobox.SelectedItem = value as string;
                }
                catch
                {}

                if (_oobProjectsCombobox.SelectedIndex == -1)
                {
                    _oobProjectsCombobox.SelectedIndex = 0;
                    // Stores the fallback on the project directly, so the project matches what the
                    // combo box now shows.
                    project.OutOfBrowserProjectToDebug = (string)_oobProjectsCombobox.SelectedItem;
                }
 
                m_fInsideInit = fCurrentInsideInit;
            }

            return true;
        }

        /// <summary>
        /// Returns whatever is selected, possibly null, and always reports the property as changed.
        /// </summary>
        private bool OOBProjectsGet(System.Windows.Forms.Control control, System.ComponentModel.PropertyDescriptor prop, ref object value)
        {
            value = _oobProjectsCombobox.SelectedItem;
            return true;
        }

        /// <summary>
        /// SelectionChangeCommitted is raised for user selections, not for the selection changes
        /// made in OOBProjectsSet. The m_fInsideInit test is a second guard against marking the
        /// property dirty during a load.
        /// </summary>
        private void _oobProjectsCombobox_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!m_fInsideInit)
                SetDirty((uint)StartPageLaunchProperties.OutOfBrowserProjectToDebug, true);
            this.SetStartActionControlsVisibility();
        }

        /// <summary>
        /// All three radios share this handler. One click raises it for the button being unchecked
        /// and for the one being checked, so the dirty mark and the refresh can run twice.
        /// </summary>
        private void DebugStartActionRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!m_fInsideInit)
                SetDirty((uint)StartPageLaunchProperties.DebugStartAction, true);
            this.SetStartActionControlsVisibility();
        }

        /// <summary>
        /// Opens the project item picker, starting from the trimmed current text. Cancelling leaves
        /// the text unchanged. A leading "~/" is stripped, so "~/Default.aspx" becomes
        /// "Default.aspx". Without a hierarchy the click does nothing.
        /// </summary>
        private void SpecificPageBrowseButton_Click(object sender, System.EventArgs e)
        {
            if (ProjectHierarchy != null)
            {
                using (new WaitCursor())
                {
                    string sFilter = SR.GetString("Project_Filter_Startpages");
                    string sCaption = SR.GetString("Project_Caption_SelectStartPage");
                    string sNewSpecificPage = "";
                    bool cancelled;
                    ProjectItemSelector.SelectItem(ProjectHierarchy, sFilter, sCaption, this.SpecificPageTextBox.Text.Trim(), out sNewSpecificPage, out cancelled);
                    if (!cancelled)
                    {
                        // Remove unnecessary ~/ if applicable

                        if (sNewSpecificPage.StartsWith("~/", StringComparison.Ordinal))
                            this.SpecificPageTextBox.Text = sNewSpecificPage.Remove(0, 2);
                        else
                            this.SpecificPageTextBox.Text = sNewSpecificPage;
                    }
                }
            }
        }
	}
}
