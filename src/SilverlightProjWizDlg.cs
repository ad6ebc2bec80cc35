/*
 * Shows a modal dialog that gathers the options for creating a Silverlight project: whether and
 * how it is hosted in a web project, the target framework, and the test page, start page,
 * debugging and ASP.NET integration settings. The constructor applies the IDE dialog font and
 * places the buttons. The Load handler fills the three combo boxes from the solution and the
 * package and shrinks the layout for sections that cannot apply. Every selection change reruns
 * UpdateControlsUI, which recomputes which controls are enabled and visible; _inInit stops it from
 * running while Load is still filling controls. The OK handler validates the input and copies the
 * control state into fields, which callers read through the public properties once the dialog
 * returns OK.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;

namespace Microsoft.VisualStudio.Silverlight
{
    internal partial class SilverlightProjWizDlg : Form
    {
        /// <summary>
        /// Chosen in IDOK_Click. DynamicTestPage when the web checkbox is unchecked,
        /// LinkToExistingWeb when an existing solution project is selected, and AddNewWeb when the
        /// new-project row (index 0) is selected.
        /// </summary>
        public enum TestPageOption
        {
            DynamicTestPage,
            LinkToExistingWeb,
            AddNewWeb,
        }

        /// <summary>
        /// Keeps this default until OK is clicked with the web option checked.
        /// </summary>
        private TestPageOption _testPageOption = TestPageOption.DynamicTestPage;
        /// <summary>
        /// Stays null unless OK is clicked with the web option checked. It then holds either the
        /// existing project's name or the trimmed name that was typed in.
        /// </summary>
        private string _webName = null;
        private bool _createTestPage;
        private bool _makeStartPage;
        private readonly bool _configSpecificFolders;
        /// <summary>
        /// True while Load sets SelectedIndex and Checked. The change events those setters raise
        /// then make UpdateControlsUI and ShowHideOptions return at once, instead of acting on
        /// controls that are only partly filled.
        /// </summary>
        private bool _inInit;
        private readonly string _slProjectName;
        /// <summary>
        /// Non-null only when the result is LinkToExistingWeb.
        /// </summary>
        private IVsHierarchy _webHierarchyToLinkTo;
        private bool _enableSilverlightDebugging;
        private readonly ServiceProvider _sp;
        /// <summary>
        /// When false, the solution is not enumerated, so the host list holds only the new-project
        /// row and is hidden.
        /// </summary>
        private readonly bool _addingToSolution;
        /// <summary>
        /// The minimum framework version with any leading "v" or "V" removed, so System.Version can
        /// parse it. For example, "v4.0" becomes "4.0".
        /// </summary>
        private readonly string _minVersion;

        /// <summary>
        /// These properties reflect the user's choices only after the dialog has closed with
        /// DialogResult.OK.
        /// </summary>
        public TestPageOption SelectedOption
        {
            get { return _testPageOption; }
        }

        public string WebName
        {
            get { return _webName; }
        }

        public bool CreateTestPage
        {
            get { return _createTestPage; }
        }

        public bool MakeStartPage
        {
            get { return _makeStartPage; }
        }

        /// <summary>
        /// Assigned in IDOK_Click even when the web option is off. It is null when no web type was
        /// available.
        /// </summary>
        public SupportedWebData SelectedWebData { get; set; }

        public IVsHierarchy HierarchyToLinkTo
        {
            get { return _webHierarchyToLinkTo; }
        }

        public bool EnableSilverlightDebugging
        {
            get { return _enableSilverlightDebugging; }
        }

        public bool ConfigSpecificFolders
        {
            get { return _configSpecificFolders; }
        }

        public string TargetFrameworkMoniker { get; set; }

        public bool EnableServerProjectLink { get; set; }

        /// <summary>
        /// Must be called on the UI thread. A null minVersion throws at StartsWith.
        /// </summary>
        public SilverlightProjWizDlg(string slProjectName, bool addingToSolution, ServiceProvider sp, string minVersion)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            _slProjectName = slProjectName;
            _sp = sp;
            _addingToSolution = addingToSolution;

            if (minVersion.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                _minVersion = minVersion.Substring(1);
            }
            else
            {
                _minVersion = minVersion;
            }

            // Must run before the Font assignment and the button positioning, because the controls
            // are created here.
            InitializeComponent();

            // Blocks the UI thread until the locale service is returned. If the service is null or
            // the font query fails, the designer font stays.
            IUIHostLocale2 uiHostLocale = ThreadHelper.JoinableTaskFactory.Run(
                    async () => await SLPackage.Package.GetServiceAsync<IUIHostLocale2, IUIHostLocale>());
            if (uiHostLocale != null)
            {
                // GetDialogFont fills the single element of this array.
                UIDLGLOGFONT[] font = new UIDLGLOGFONT[1];
                if (NativeMethods.Succeeded(
                        uiHostLocale.GetDialogFont(font)))
                {
                    Font = SLUtil.FontFromUIDLGLOGFONT(font[0]);
                }
            }

            // Position the buttons relative to the dialog width.
            IDCancel.Left = Width - 16 - IDCancel.Width;
            // OK sits 12 pixels left of Cancel. For example, with Width 500 and both buttons 75
            // wide, Cancel.Left is 500-16-75 = 409 and OK.Left is 409-12-75 = 322.
            IDOK.Left = IDCancel.Left - 12 - IDOK.Width;



        }

        private void SilverlightProjWizDlg_Load(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Suggests a name for the new web project. For example, project "MyApp" gives
            // "MyApp.Web".
            _webNameTextbox.Text = _slProjectName + ".Web";

            _inInit = true;
            // Index 0 is always the new-project row, and it has a null hierarchy. IDOK_Click,
            // UpdateControlsUI and GetAspNetIntegrationCheckboxEnabled all treat index 0, or a
            // null hierarchy, as the new-web choice.
            _websInSlnCombobox.Items.Add(new SLProjHierarchyComboBoxItem(null, SR.GetString("Project_NewProject")));
            if (_addingToSolution)
            {
                IVsSolution solution = ThreadHelper.JoinableTaskFactory.Run(
                                async () => await SLUtil.GetServiceAsync<IVsSolution>((IServiceProvider)_sp));
                if (solution != null)
                {
                    Guid g = Guid.Empty;
                    IEnumHierarchies hierEnum;
                    // Only projects loaded in the solution are enumerated.
                    solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref g, out hierEnum);
                    if (hierEnum != null)
                    {
                        IVsHierarchy[] hier = new IVsHierarchy[1];
                        uint fetched;
                        // Fetches one hierarchy at a time. The loop stops on any result other than
                        // S_OK, or when nothing was fetched.
                        while (((hierEnum.Next(1, hier, out fetched) == VSConstants.S_OK) && (fetched != 0)))
                        {
                            // Only projects that implement IVsSilverlightProjectConsumer are
                            // offered as hosts.
                            if (hier[0] is IVsSilverlightProjectConsumer)
                            {
                                // query the name through VsHierarchyItem, since a deferred project may only
                                // expose a placeholder
                                VsHierarchyItem vsHierarchyItem = new VsHierarchyItem(hier[0]);
                                string projName = vsHierarchyItem.ProjectName;
                                // Projects that report no name are left out of the list.
                                if (!string.IsNullOrEmpty(projName))
                                {
                                    SLProjHierarchyComboBoxItem item =
                                        new SLProjHierarchyComboBoxItem(hier[0], projName);
                                    _websInSlnCombobox.Items.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            // if the only entry is the first one, then there are no projects to host in, so hide the
            // project list and move the remaining controls accordingly.
            if (_websInSlnCombobox.Items.Count > 1)
            {
                // When any host project exists, the first one is preselected, so linking to an
                // existing web is the default.
                _websInSlnCombobox.SelectedIndex = 1;
            }
            else
            {
                _websInSlnCombobox.SelectedIndex = 0;
                _websInSlnCombobox.Visible = false;
                _useWebCheckbox.Text = SR.GetString("Project_HostInNewWebText");
                // yPush is the distance from the panel to where the hidden combo sat. For example,
                // with the combo at Y 40 and the panel at Y 70, yPush is -30: every control below
                // moves up 30 and the form shrinks by 30.
                int yPush = _websInSlnCombobox.Location.Y - _newWebPanel.Location.Y;

                // shift the controls up.
                ShiftControlY(_newWebPanel, yPush);
                ShiftControlY(_optionsGroupBox, yPush);
                ShiftControlY(_startOptionsPanel, yPush);
                ShiftControlY(IDOK, yPush);
                ShiftControlY(IDCancel, yPush);

                Size newSize = Size;
                newSize.Height += yPush;
                Size = newSize;
            }

            // Without RIA services, UpdateControlsUI never shows the integration checkbox. Its
            // space is removed by moving the start options and buttons up, and by shrinking the
            // group box and the form by the same delta.
            if (!SLPackage.RiaServicesIsInstalled)
            {
                // Shift the other controls up to compensate (move up to exactly where the integration checkbox was)
                int yPush = _AspNetIntegrationCheckBox.Location.Y - _startOptionsPanel.Location.Y;
                ShiftControlY(_startOptionsPanel, yPush);
                ShiftControlY(IDOK, yPush);
                ShiftControlY(IDCancel, yPush);

                Size newSize = _optionsGroupBox.Size;
                newSize.Height += yPush;
                _optionsGroupBox.Size = newSize;

                newSize = Size;
                newSize.Height += yPush;
                Size = newSize;
            }
            // Populate Web Types
            List<SupportedWebData> actualWebTypes = ThreadHelper.JoinableTaskFactory.Run(
                    async () => await SLPackage.Package.GetSupportedWebInfoAsync());
            foreach (SupportedWebData webType in actualWebTypes)
            {
                _webTypeComboBox.Items.Add(webType);
            }
            // Setting Checked here raises CheckedChanged, but _inInit suppresses the update. With
            // the checkbox disabled, OK can only produce DynamicTestPage.
            if (_webTypeComboBox.Items.Count == 0)
            {
                // there are no supported web types, so don't allow hosting in a web project.

                _useWebCheckbox.Checked = false;
                _useWebCheckbox.Enabled = false;
            }
            else
            {
                // The first web type is the default for a new web project.
                _webTypeComboBox.SelectedIndex = 0;
                _useWebCheckbox.Checked = true;
                _useWebCheckbox.Enabled = true;
            }
            // populate client framework targets combobox
            ThreadHelper.JoinableTaskFactory.Run(async () => { await PopulateSlVersionsAsync(); });
           
            // populate options
            _AddTestPageCheckBox.Checked = true;
            _makeStartPageCheckBox.Checked = true;
            _enableSilverDebugCheckBox.Checked = true;

           
            // _inInit must be cleared before this call, because UpdateControlsUI returns early
            // while it is set. This single call applies the whole initial enabled and visible
            // state.
            _inInit = false;
            UpdateControlsUI();
            CenterToParent();
        }

        /// <summary>
        /// A positive deltaY moves the control down and a negative one moves it up.
        /// </summary>
        private void ShiftControlY(Control ctrl, int deltaY)
        {
            Point p = ctrl.Location;
            p.Y += deltaY;
            ctrl.Location = p;
        }

        /// <summary>
        /// Switches to the main thread because it fills a combo box. It lists each installed
        /// framework at or above _minVersion and selects a default. When none qualify, it shows a
        /// download message and throws. The designer creates this combo disabled, so the default
        /// chosen here is the value IDOK_Click returns.
        /// </summary>
        protected async System.Threading.Tasks.Task PopulateSlVersionsAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            int defaultIndex = -1;
            Version minVersion;
            // System.Version throws if _minVersion is not a valid version string.
            minVersion = new Version(_minVersion);
            IList<SilverlightFrameworkInfo> frameworks = await SLPackage.Package.GetInstalledSLFrameworksAsync(true);
            foreach (SilverlightFrameworkInfo fxInfo in frameworks)
            {
                // Only add versions at or above the minimum version
                if (fxInfo.Version.CompareTo(minVersion) >= 0)
                {
                    _targetVersionCombo.Items.Add(fxInfo);
                    if (fxInfo.SupportedByVs)
                    {
                        // defaultIndex is the index of the last supported entry added, the newest
                        // supported version. It stays -1 when none are supported.
                        defaultIndex = _targetVersionCombo.Items.Count - 1;
                    }
                }
            }
            // For example, with a supported 4.0 followed by an unsupported 5.0, defaultIndex is 0,
            // so 4.0 is selected. If nothing is supported, the last entry is selected.
            if (_targetVersionCombo.Items.Count > 0)
            {
                if (defaultIndex != -1)
                {
                            _targetVersionCombo.SelectedIndex = defaultIndex;
                }
                else
                {
                    _targetVersionCombo.SelectedIndex = _targetVersionCombo.Items.Count - 1;
                }
            }
            else
            {
                // The two calls differ only in the runtime download link and in the label, which
                // names the 64-bit or 32-bit runtime.
                if (Environment.Is64BitOperatingSystem)
                {
                    FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightSDKNotInstalled", 
                                                                "5"), 
                                                  "http://go.links.example/fwlink/?LinkId=229324", 
                                                  SR.GetString("Project_DownloadRuntimeLabel", "x64"), 
                                                  "http://go.links.example/fwlink/?LinkId=229326", 
                                                  SR.GetString("Project_DownloadSDKLabel"),
                                                  null);
                }
                else
                {
                    FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightSDKNotInstalled", 
                                                                "5"), 
                                                  "http://go.links.example/fwlink/?LinkId=229323", 
                                                  SR.GetString("Project_DownloadRuntimeLabel", "x86"), 
                                                  "http://go.links.example/fwlink/?LinkId=229326", 
                                                  SR.GetString("Project_DownloadSDKLabel"),
                                                  null);
                }

                // Throw exception, because we never successfully created the project
                throw new System.Runtime.InteropServices.COMException(
                    SR.GetString("Project_UserCancel"),
                    VSConstants.E_ABORT);
            }
        }

        /// <summary>
        /// Setting Cancel suppresses the default context-help behavior of the title-bar help button
        /// and opens the wizard's help topic instead.
        /// </summary>
        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            e.Cancel = true;
            SLUtil.ShowHelpTopicAsync("SilverlightProjects.SilverlightProjectWizard");
        }

        /// <summary>
        /// Handles F1 the same way as the help button, and marks the event handled so it goes no
        /// further.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs e)
        {
            e.Handled = true;
            SLUtil.ShowHelpTopicAsync("SilverlightProjects.SilverlightProjectWizard");
        }

        /// <summary>
        /// Any exception in this block, including the validation throw, is shown in a message box.
        /// DialogResult is then left unset, so the dialog stays open and none of the later fields
        /// for that attempt are assigned.
        /// </summary>
        private void IDOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // With hosting off, _webName and _webHierarchyToLinkTo keep their earlier values,
                // which are null on the first attempt.
                if (!_useWebCheckbox.Checked)
                {
                    _testPageOption = TestPageOption.DynamicTestPage;
                }
                else
                {
                    SLProjHierarchyComboBoxItem selectedItem = _websInSlnCombobox.SelectedItem as SLProjHierarchyComboBoxItem;
                    // A null hierarchy marks the new-project row at index 0.
                    if (selectedItem._hierarchy != null)
                    {
                        // link to existing
                        _webName = selectedItem._name;
                        _webHierarchyToLinkTo = selectedItem._hierarchy;
                        _testPageOption = TestPageOption.LinkToExistingWeb;
                    }
                    else
                    {
                        // don't know if the user typed other stuff around it, so validate
                        _webName = this._webNameTextbox.Text.Trim();
                        // Rejects empty names and names with characters invalid in file names. For
                        // example, " MyApp.Web " trims to a valid name, while "My:Web" fails on
                        // ':'.
                        if ((_webName.Length == 0) || (_webName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                        {
                            throw new Exception(SR.GetString("Project_InvalidWebName"));
                        }
                        _testPageOption = TestPageOption.AddNewWeb;
                    }
                }
                // These settings are captured whatever the hosting option is.
                this.SelectedWebData = _webTypeComboBox.SelectedItem as SupportedWebData;
                _createTestPage = _AddTestPageCheckBox.Checked;
                _makeStartPage = _makeStartPageCheckBox.Checked;
                this._enableSilverlightDebugging = _enableSilverDebugCheckBox.Checked;
                this.TargetFrameworkMoniker = ((SilverlightFrameworkInfo)_targetVersionCombo.SelectedItem).Moniker;
                this.EnableServerProjectLink = _AspNetIntegrationCheckBox.Checked;

                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Blocks until the message box is dismissed, and leaves the dialog open for
                // correction.
                ThreadHelper.JoinableTaskFactory.Run(async () => 
                {
                    await SLUtil.ShowMessageBoxAsync(ex.Message);
                });                
            }
        }

        /// <summary>
        /// The designer also sets this button's DialogResult to Cancel, so clicking it closes the
        /// dialog with Cancel.
        /// </summary>
        private void IDCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void _websInSlnCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlsUI();
        }

        private void _useWebCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlsUI();
        }

        /// <summary>
        /// Recomputes enabled and visible state from the web checkbox, the host list, the web type
        /// and the target version. Each control-change handler calls it.
        /// </summary>
        private void UpdateControlsUI()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (_inInit) return;

            bool useWebStuffEnabled = _useWebCheckbox.Checked;
            // AspNetIntegrationCheckbox should be hidden unless RIA services
            // are installed and the web option is checked
            bool aspNetIntegrationCheckboxVisible = (useWebStuffEnabled && SLPackage.RiaServicesIsInstalled);
            // AspNetIntegrationCheckbox is enabled only if the selected project supports it
            // and the selected target version supports RIA services.

            bool aspNetIntegrationCheckboxEnabled = aspNetIntegrationCheckboxVisible &&
                                                    GetAspNetIntegrationCheckboxEnabled() &&
                                                    SLPackage.SLVersionSupportsFeature(SLFeature.RIAServices,
                                                                                       ((SilverlightFrameworkInfo)_targetVersionCombo.SelectedItem).Version);
            // The checkbox can be visible but disabled, for example when the chosen web type lacks
            // integration support.
            _AspNetIntegrationCheckBox.Visible = aspNetIntegrationCheckboxVisible;
            _AspNetIntegrationCheckBox.Enabled = aspNetIntegrationCheckboxEnabled;
            // Clearing a disabled checkbox means EnableServerProjectLink is never true when the
            // option cannot apply.
            if (!aspNetIntegrationCheckboxEnabled)
            {
                _AspNetIntegrationCheckBox.Checked = false;
            }

            // enable or disable the controls for adding a new web.
            _websInSlnCombobox.Enabled = useWebStuffEnabled;
            if (useWebStuffEnabled)
            {
                // With an existing host selected, the new-web fields are disabled and the start
                // options are shown. On the new-project row, the new-web fields are enabled and
                // the start options are hidden.
                if (_websInSlnCombobox.SelectedIndex > 0)
                {
                    _newWebPanel.Enabled = false;
                    // show the start options
                    ShowHideOptions(true);
                }
                else
                {
                    _newWebPanel.Enabled = true;
                    // hide the start options
                    ShowHideOptions(false);
                }
            }
            else
            {
                _newWebPanel.Enabled = false;
                // hide the start options
                ShowHideOptions(false);
            }
        }

        /// <summary>
        /// Acts only when the panel's visibility actually changes, so repeated calls do not keep
        /// resizing. For example, hiding a panel 60 high shrinks the group box by 60, moves OK and
        /// Cancel up 60, and shrinks the form by 60. Showing it reverses each step.
        /// </summary>
        private void ShowHideOptions(bool show)
        {
            if (!_inInit && (_startOptionsPanel.Visible != show))
            {
                _startOptionsPanel.Visible = show;
                // resize the group box and move the buttons
                int height = _startOptionsPanel.Size.Height;
                if (!show)
                {
                    height = -height;
                }

                Size newSize = _optionsGroupBox.Size;
                newSize.Height += height;
                _optionsGroupBox.Size = newSize;
                
                ShiftControlY(IDOK, height);
                ShiftControlY(IDCancel, height);

                newSize = Size;
                newSize.Height += height;
                Size = newSize;
            }
        }

        /// <summary>
        /// A start page only applies when a test page is added, so the start-page checkbox follows
        /// the test-page checkbox.
        /// </summary>
        private void _AddTestPageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _makeStartPageCheckBox.Enabled = _AddTestPageCheckBox.Checked;
        }

        /// <summary>
        /// For an existing host, the package is asked about its hierarchy. For the new-project row,
        /// the answer comes from the selected web type. It returns false when nothing is selected.
        /// </summary>
        private bool GetAspNetIntegrationCheckboxEnabled()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            bool aspNetIntegrationCheckboxEnabled = false;
            if (_websInSlnCombobox.SelectedIndex > 0)
            {
                // existing project case
                SLProjHierarchyComboBoxItem selectedItem = _websInSlnCombobox.SelectedItem as SLProjHierarchyComboBoxItem;
                if (selectedItem != null)
                {
                    bool aspNetEnabled;
                    bool aspNetRiaEnabled;
                    // Only the aspNetRiaEnabled output decides whether the checkbox is enabled.
                    // The other output is ignored.
                    SLPackage.GetProjectAspNetIntegrationSupport(
                        selectedItem._hierarchy,
                        false,
                        true,
                        out aspNetEnabled,
                        out aspNetRiaEnabled);
                    aspNetIntegrationCheckboxEnabled = aspNetRiaEnabled;
                }
            }
            else
            {
                // New web project case: the selected web type's flag decides.
                SupportedWebData selectedWebData = _webTypeComboBox.SelectedItem as SupportedWebData;
                if (selectedWebData != null)
                {
                    aspNetIntegrationCheckboxEnabled = selectedWebData.SupportsAspNetIntegration;
                }
            }

            return aspNetIntegrationCheckboxEnabled;
        }

        /// <summary>
        /// A different web type can change whether ASP.NET integration is available.
        /// </summary>
        private void _webTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlsUI();
        }

        /// <summary>
        /// A different target version can change whether RIA services, and therefore integration,
        /// are supported.
        /// </summary>
        private void _targetVersionCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlsUI();
        }
    }
}
