/*
 * Shows a modal WinForms dialog in which the user either links the consuming project to a
 * Silverlight application already loaded in the solution or describes a new Silverlight project to
 * create, plus shared options such as destination folder, test page, debugging, target framework
 * and ASP.NET integration. The constructor stores the defaults and applies the host dialog font;
 * the Load handler fills every control from Visual Studio services and picks initial selections.
 * IDOK_Click validates the input, copies the control values into private fields, and only then
 * sets DialogResult.OK. Callers should read the public getters only after ShowDialog returns OK.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Dialog control that allows the user to decide between creating a new Silverlight project
    /// or linking their project to a reference to an existing Silverlight project.
    /// </summary>
    internal class SilverlightProjectSelector : Form
    {
        /// <summary>
        /// Which branch IDOK_Click took; it is stored in _selectedOption.
        /// </summary>
        public enum OpenOption
        {
            OpenExisting,
            CreateNew,
        }

        #region Instance 
        /// <summary>
        /// Set only in IDOK_Click after normalising the folder textbox, so it stays null until the
        /// user confirms.
        /// </summary>
        private string _destinationFolder;
        /// <summary>
        /// Seeds the folder textbox in Load; the trailing slash is removed once here in the
        /// constructor.
        /// </summary>
        private readonly string _initialFolder;

        /// <summary>
        /// Value of the selected option
        /// </summary>
        public OpenOption SelectedOption
        {
            get { return _selectedOption; }
        }

        /// <summary>
        /// Value of the folder name typed by the user
        /// </summary>
        public string DestinationFolder
        {
            get { return _destinationFolder; }
        }

        /// <summary>
        /// Full path of the new project to create.
        /// Only makes sense if the user clicked on the option to create a new project
        /// This will be Location+NewProjectName.  
        /// For example, if the user wants a new project named "FOO", and creates it at 
        /// C:\bar, this value will be c:\bar\foo.
        /// </summary>
        public string NewProjectPath
        {
            get { return _newProjectPath; }
        }

        /// <summary>
        /// New name of the project to create.
        /// Only makes sense if the user clicked on the option to create a new project
        /// </summary>
        public string NewProjectName
        {
            get { return _newProjectName; }
        }

        /// <summary>
        /// Language of the new project to create (C#/VB)
        /// Only makes sense if the user clicked on the option to create a new project
        /// </summary>
        public string NewProjectLanguage
        {
            get { return _newProjectLanguage; }
        }

        /// <summary>
        /// Path to the selected project.
        /// Only makes sense if the user clicked on the option to use an existing project
        /// </summary>
        public IVsHierarchy SelectedProject { get { return _selectedProject; } }

        /// <summary>
        /// These three are copied from their checkboxes in IDOK_Click, so they stay false until OK
        /// succeeds.
        /// </summary>
        public bool AddTestPage { get { return _addTestPage; } }
        public bool EnableDebugging { get { return _enableDebugging; } }
        public bool ConfigSpecificFolders { get { return _configSpecificFolders; } }

        /// <summary>
        /// Assigned from the ASP.NET integration checkbox in IDOK_Click, which overwrites anything
        /// a caller set before showing the dialog.
        /// </summary>
        public bool EnableServerProjectLink { get; set; }
        /// <summary>
        /// Taken from the Moniker of the selected target-version item when OK is pressed.
        /// </summary>
        public string TargetFrameworkMoniker { get; set; }

        /// <summary>
        /// Every field in this group is written only by IDOK_Click and read through the public
        /// getters.
        /// </summary>
        private OpenOption _selectedOption;
        private string _newProjectPath;
        private string _newProjectName;
        private string _newProjectLanguage;
        private IVsHierarchy _selectedProject;
        private bool _addTestPage;
        private bool _enableDebugging;
        private bool _configSpecificFolders;

        /// <summary>
        /// Wraps the consuming hierarchy; Load reads its file name for the default location and
        /// passes its hierarchy to the ASP.NET integration check.
        /// </summary>
        private readonly VsHierarchyItem _consumingProjectItem;
        private readonly string _defaultName;
        private readonly string _defaultLang;
        private readonly bool _defaultNewProject;
        /// <summary>
        /// Set in Load by GetProjectAspNetIntegrationSupport and read by UpdateRiaControl, so
        /// UpdateRiaControl gives the wrong answer if it runs before Load sets it.
        /// </summary>
        private bool _supportsLinkToServer;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="consumingProject"></param>
        /// <param name="defaultName"></param>
        /// <param name="defaultLang"></param>
        /// <param name="defaultNewProject"></param>
        public SilverlightProjectSelector(string initialFolder, IVsHierarchy consumingProject, string defaultName, string defaultLang, bool defaultNewProject)
        {
            // The Visual Studio COM services used below must be called on the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            _initialFolder = SLUtil.StripTrailingSlash(initialFolder);
            _consumingProjectItem = new VsHierarchyItem(consumingProject);

            _defaultName = defaultName;
            _defaultLang = defaultLang;
            _defaultNewProject = defaultNewProject;

            InitializeComponent();

            // The font is assigned after InitializeComponent, so the host's dialog font takes
            // effect once the designer resources are in place; with AutoScaleMode.Font the layout
            // scales to match it.
            var uiHostLocale = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.Package.GetServiceAsync<IUIHostLocale2, IUIHostLocale>());
            if (uiHostLocale != null)
            {
                UIDLGLOGFONT[] logFont = new UIDLGLOGFONT[1];
                // If the service is missing or GetDialogFont fails, the designer font is kept.
                if (NativeMethods.Succeeded(uiHostLocale.GetDialogFont(logFont)))
                {
                    this.Font = SLUtil.FontFromUIDLGLOGFONT(logFont[0]);
                }
            }
        }

        /// <summary>
        /// Handles initialization of the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SilverlightProjectSelector_Load(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Initialize the data entry controls for where to create the new project
            // The consuming project may not have a path if it is not yet saved, so we will 
            // base the text on where the solution is saved (or at least where the user wants it to be saved.)
            string solutionPath;
            // With no initial folder the textbox shows "/", which IDOK_Click later turns into an
            // empty destination folder.
            if (string.IsNullOrEmpty(_initialFolder))
            {
                _folderNameTextbox.Text = "/";
            }
            else
            {
                _folderNameTextbox.Text = _initialFolder;
            }

            // Any loaded Silverlight application in the solution can become a link target.
            var vsSolution = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.Package.GetServiceAsync<IVsSolution>());
            if (vsSolution != null)
            {
                // Find any Silverlight projects which can be linked to
                Guid nilGuid = Guid.Empty;
                IEnumHierarchies enumHierarchies;
                // The empty type GUID means projects are not filtered by type here; the filtering
                // happens per project below.
                vsSolution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref nilGuid, out enumHierarchies);
                if (enumHierarchies != null)
                {
                    IVsHierarchy[] hierarchies = new IVsHierarchy[1];
                    uint numHierarchies = 0;
                    // Fetches one hierarchy at a time and stops when the enumerator stops
                    // returning S_OK or returns nothing.
                    while (enumHierarchies.Next(1, hierarchies, out numHierarchies) == VSConstants.S_OK && numHierarchies == 1)
                    {
                        SLProject project = SLProject.GetProjectFromIVsHierarchy(hierarchies[0]);
                        if (project != null)
                        {
                            if (project.IsSilverlightApplication)
                            {
                                // The item keeps the hierarchy and display name that IDOK_Click
                                // later copies into _selectedProject and _newProjectName.
                                SLProjHierarchyComboBoxItem item = new SLProjHierarchyComboBoxItem(hierarchies[0], project.ProjectName);
                                _projectToLinkCombobox.Items.Add(item);
                            }
                        }
                    }
                }
            }
            {
                // The consuming project's file name decides where a new project is proposed by
                // default.
                string tmpGoLiveProjectLocation = _consumingProjectItem.Project.FileName;
                var vsSolution2 = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.Package.GetServiceAsync<IVsSolution>());
                if (_consumingProjectItem.IsWebSiteProject)
                {
                    // A remote web site has no local directory to sit next to, so the solution's
                    // directory is used instead.
                    if (tmpGoLiveProjectLocation.StartsWith("http:", StringComparison.OrdinalIgnoreCase) ||
                        tmpGoLiveProjectLocation.StartsWith("ftp:", StringComparison.OrdinalIgnoreCase) ||
                        tmpGoLiveProjectLocation.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ||
                        tmpGoLiveProjectLocation.StartsWith("ftps:", StringComparison.OrdinalIgnoreCase))
                    {
                        string solutionFile;
                        string userOptsFile;
                        vsSolution2.GetSolutionInfo(out solutionPath, out solutionFile, out userOptsFile);
                    }
                    else
                    {
                        // Special case, the consuming project is a website (and not an empty one), so just look to see where
                        // the website lives, and add the new project to be on the same level as that site.
                        solutionPath = Path.GetDirectoryName(SLUtil.StripTrailingBackSlash(tmpGoLiveProjectLocation));
                    }
                }
                else
                {
                    // General case,look to see where the project file for the consuming project lives and 
                    // add the new project next to that location.  We want to go up one level to not open the
                    // project path folder, but the adjacent folder
                    solutionPath = Path.GetDirectoryName(Path.GetDirectoryName(tmpGoLiveProjectLocation));
                }
                string defaultNewProjectName;
                if (string.IsNullOrEmpty(_defaultName))
                {
                    // Without a caller-supplied name, the solution proposes the next free name
                    // based on "SilverlightProject" in the chosen folder.
                    vsSolution2.GenerateNextDefaultProjectName("SilverlightProject", solutionPath, out defaultNewProjectName);
                }
                else
                {
                    defaultNewProjectName = _defaultName;
                }
                _createNewNameTextbox.Text = defaultNewProjectName;
                // The location box already includes the project name, and IDOK_Click passes it
                // unchanged as the project path.
                _createNewLocationTextbox.Text = Path.Combine(solutionPath, defaultNewProjectName);
            }

            // Populate the project language dropdown
            var dictLanguageInfos = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.Package.GetAllSLProjectLanguageInfosAsync());
            foreach (var dictLanguageInfo in dictLanguageInfos)
            {
                // Items are display strings, so the language later saved in _newProjectLanguage is
                // a display string and not a key.
                _createNewLanguageComboBox.Items.Add(dictLanguageInfo.Value.languageDisplayString);
            }
            {
                var languageInfo = ThreadHelper.JoinableTaskFactory.Run(async () => await SLPackage.Package.GetSLProjectLanguageInfoForLangAsync(_defaultLang));
                if (languageInfo != null)
                {
                    // If the display string is not in the list, IndexOf returns -1 and the combo
                    // is left with no selection.
                    _createNewLanguageComboBox.SelectedIndex = _createNewLanguageComboBox.Items.IndexOf(languageInfo.languageDisplayString);
                }
                else
                {
                    // An unknown default language falls back to the first entry.
                    _createNewLanguageComboBox.SelectedIndex = 0;
                }
            }

            // Default to selecting the first "link to" project, if available
            if (_projectToLinkCombobox.Items.Count > 0)
            {
                // Preselecting an item means a link target is chosen whenever the link radio can
                // be checked.
                _projectToLinkCombobox.SelectedIndex = 0;
            }

            // By default, the new project will be a new one unless the user already has a project to link to.
            bool createNew = (_defaultNewProject || _projectToLinkCombobox.Items.Count == 0);
            // Disable linking to option if the user has no projects to link to.
            _linkToExistingRadio.Enabled = (_projectToLinkCombobox.Items.Count != 0);
            // Changing Checked raises CheckedChanged, which calls EnableControls; the explicit
            // call further down covers the case where neither value changed.
            _linkToExistingRadio.Checked = !createNew;
            _createNewProjectRadio.Checked = createNew;

            // Enable the test page & debugging by default for new projects
            _addTestPageCheckbox.Checked = true;
            _enableDebuggingCheckbox.Checked = true;

            // Disable config-specific folders by default
            _cfgSpecFoldersCheckBox.Checked = false;

            // Filling the version combo raises SelectedIndexChanged and so UpdateRiaControl,
            // before _supportsLinkToServer is known; the call after the support query repeats it
            // with the real value.
            ThreadHelper.JoinableTaskFactory.Run(async () => await PopulateSlVersionsAsync());

            bool aspNetEnabled;
            // we should allow integrating, unless GetProjectAspNetIntegrationSupport says that target project does not support it. In this case
            // we should set EnableServerProjectLink to false, and disable the checkbox
            SLPackage.GetProjectAspNetIntegrationSupport(_consumingProjectItem.Hierarchy, false/*not deployable*/, true/*new web*/, out aspNetEnabled, out _supportsLinkToServer);
            // When RIA Services is absent the integration checkbox is hidden and everything below
            // it is moved by the vertical gap between it and the config-folders checkbox, so no
            // blank row remains.
            if (!SLPackage.RiaServicesIsInstalled)
            {
                _AspNetIntegrationCheckBox.Visible = false;
                _AspNetIntegrationCheckBox.Checked = false;
                // For example, if the integration checkbox sits at Y=20 and the config checkbox at
                // Y=44, y is -24: the controls move up 24 pixels and the group box and form shrink
                // by 24.
                int y = _AspNetIntegrationCheckBox.Location.Y - _cfgSpecFoldersCheckBox.Location.Y;
                ShiftControlY(_cfgSpecFoldersCheckBox, y);
                ShiftControlY(_addTestPageCheckbox, y);
                ShiftControlY(_enableDebuggingCheckbox, y);
                ShiftControlY(IDOK, y);
                ShiftControlY(IDCancel, y);
                Size sz = groupBox1.Size;
                sz.Height += y;
                groupBox1.Size = sz;
                sz = Size;
                sz.Height += y;
                Size = sz;
            }
            // Set the enabled status of objects on the dialog based on what we now know
            EnableControls();
            // Must run after GetProjectAspNetIntegrationSupport so that it sees the real
            // _supportsLinkToServer.
            UpdateRiaControl();
            CenterToParent();
        }

        /// <summary>
        /// Fills the target-version combo and selects the last framework marked SupportedByVs, or
        /// the last entry if none is supported. For example, with [A supported, B supported, C
        /// unsupported] index 1 is selected. With no frameworks nothing is selected.
        /// </summary>
        protected async Task PopulateSlVersionsAsync()
        {
            // Combo items are touched below, which requires the main thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            int indexToSelect = -1;
            // Get the detected Silverlight frameworks
            var installedSLFrameworks = await SLPackage.Package.GetInstalledSLFrameworksAsync(true);
            foreach (var installedFramework in installedSLFrameworks)
            {
                _targetVersionCombo.Items.Add(installedFramework);
                if (installedFramework.SupportedByVs)
                {
                    indexToSelect = _targetVersionCombo.Items.Count - 1;
                }
            }
            if (_targetVersionCombo.Items.Count > 0)
            {
                if (indexToSelect != -1)
                {
                    _targetVersionCombo.SelectedIndex = indexToSelect;
                }
                else
                {
                    //no supported frameworks found - select the last one
                    _targetVersionCombo.SelectedIndex = (_targetVersionCombo.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Point is a struct, so the location is copied, changed and assigned back; changing
        /// ctrl.Location.Y directly would not compile.
        /// </summary>
        private void ShiftControlY(Control ctrl, int deltaY)
        {
            Point location = ctrl.Location;
            location.Y += deltaY;
            ctrl.Location = location;
        }

        /// <summary>
        /// Handle F1 help being pressed on the dialog
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            // Cancelling stops WinForms from entering its default click-for-help mode; the topic
            // is opened instead.
            e.Cancel = true;
            SLUtil.ShowHelpTopicAsync("SilverlightProjects.LinkToSilverlightDialog");
        }

        /// <summary>
        /// Handle F1 help
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHelpRequested(HelpEventArgs e)
        {
            // Marking the event handled keeps F1 from bubbling up to the parent window.
            e.Handled = true;
            SLUtil.ShowHelpTopicAsync("SilverlightProjects.LinkToSilverlightDialog");
        }

        /// <summary>
        /// User pressed OK - validate the user's input and record the choices made
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IDOK_Click(object sender, EventArgs e)
        {
            // Any validation failure below throws, is shown as a message box, and leaves
            // DialogResult unset, so the dialog stays open for correction.
            try
            {
                //trim leading and traling spaces and change slash to back slash
                _destinationFolder = _folderNameTextbox.Text.Trim().Replace('/', '\\');

                //remove leading "\" from path
                if (_destinationFolder.StartsWith("\\"))
                {
                    _destinationFolder = _destinationFolder.Substring(1);
                }

                // '*' is tested separately because the invalid path characters do not include
                // wildcards.
                if (_destinationFolder.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || _destinationFolder.Contains("*"))
                {
                    throw new Exception(SR.GetString("Project_InvalidFolderName"));
                }

                if (_linkToExistingRadio.Checked)
                {
                    // Reads back the item built in Load to get both the name and the hierarchy of
                    // the chosen project.
                    SLProjHierarchyComboBoxItem comboItem = (_projectToLinkCombobox.SelectedItem as SLProjHierarchyComboBoxItem);
                    _newProjectName = comboItem._name;
                    _selectedProject = comboItem._hierarchy;
                    _selectedOption = OpenOption.OpenExisting;
                }
                else
                {
                    _newProjectPath = _createNewLocationTextbox.Text.Trim();
                    _newProjectName = _createNewNameTextbox.Text.Trim();

                    // Validate Silverlight specific stuff - validation that can only be done in a derived class: 
                    // for instance validation of silverlight project template / wizard parameters
                    ThreadHelper.JoinableTaskFactory.Run(async () => await CanCreateProjectAsync(_newProjectPath, _newProjectName));
                    _selectedOption = OpenOption.CreateNew;

                    // Save the new project language they chose
                    _newProjectLanguage = _createNewLanguageComboBox.SelectedItem.ToString();
                }
                _addTestPage = _addTestPageCheckbox.Checked;
                _enableDebugging = _enableDebuggingCheckbox.Checked;
                _configSpecificFolders = _cfgSpecFoldersCheckBox.Checked;
                // The cast assumes every version item is a SilverlightFrameworkInfo, as added by
                // PopulateSlVersionsAsync.
                TargetFrameworkMoniker = ((SilverlightFrameworkInfo)_targetVersionCombo.SelectedItem).Moniker;
                EnableServerProjectLink = _AspNetIntegrationCheckBox.Checked;
                // End dialog
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.ShowMessageBoxAsync(ex.Message));
            }
        }

        /// <summary>
        /// Throws an exception carrying a localized message at the first rule that fails: path
        /// non-empty without invalid characters or '*', name non-empty and a valid file name, no
        /// loaded project with the same name, no file at path\name, and the path folder either
        /// absent or completely empty. It returns normally only when every check passes.
        /// </summary>
        internal static async Task CanCreateProjectAsync(string projectPath, string projectName)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (projectPath.Length == 0 || projectPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || projectPath.Contains("*"))
            {
                throw new Exception(SR.GetString("Project_InvalidProjectPath"));
            }

            // Invalid file-name characters include directory separators, so a name cannot carry
            // its own subfolder.
            if (projectName.Length == 0 || projectName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new Exception(SR.GetString("Project_InvalidProjectName"));
            }

            var solution = await SLPackage.Package.GetServiceAsync<IVsSolution>();
            string proposedProjectLocation = Path.Combine(projectPath, projectName);
            // The result is discarded; the call is made because GetFullPath throws for malformed
            // paths, and that error reaches the caller's message box.
            Path.GetFullPath(proposedProjectLocation);

            {
                // Scan all projects
                Guid nilGuid = Guid.Empty;
                IEnumHierarchies enumHierarchies;
                solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref nilGuid, out enumHierarchies);
                if (enumHierarchies != null)
                {
                    IVsHierarchy[] hierarchies = new IVsHierarchy[1];
                    uint numHierarchies = 0;
                    while (enumHierarchies.Next(1, hierarchies, out numHierarchies) == VSConstants.S_OK && numHierarchies == 1)
                    {
                        // compare project name only with project names
                        object objProjectName;
                        hierarchies[0].GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out objProjectName);
                        // Names are compared case-insensitively, so "Client" conflicts with an
                        // existing "client".
                        if (objProjectName != null && (objProjectName is string && string.Compare(projectName, (string)objProjectName, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            throw new Exception(SR.GetString("Project_AProjectWithThatNameExists", (string)objProjectName));
                        }
                    }
                }
            }

            // Return user feedback in event of error
            if (File.Exists(proposedProjectLocation))
            {
                throw new Exception(SR.GetString("Project_AProjectAlreadyExists", proposedProjectLocation));
            }

            // Make sure input folder is EITHER an existing empty directory, OR not yet existing.
            if (Directory.Exists(projectPath))
            {
                // Any single file or subfolder in an existing target folder rejects it.
                if (Directory.GetFiles(projectPath).GetLength(0) != 0)
                {
                    throw new Exception(SR.GetString("Project_DirectoryNotEmpty", projectPath));
                }
                if (Directory.GetDirectories(projectPath).GetLength(0) != 0)
                {
                    throw new Exception(SR.GetString("Project_DirectoryNotEmpty", projectPath));
                }
            }
        }

        /// <summary>
        /// User pressed Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IDCancel_Click(object sender, EventArgs e)
        {
            // The designer also gives IDCancel DialogResult.Cancel and makes it the form's
            // CancelButton, so Esc ends the dialog the same way.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// User pressed the Browse button to indicate where the new project should go
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewLocationBrowseButton_Click(object sender, EventArgs e)
        {
            using (DialogParentWindow parentWindow = new DialogParentWindow(IntPtr.Zero, true))
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    dlg.RootFolder = Environment.SpecialFolder.MyComputer;
                    // The browser starts from the typed location, reduced through
                    // SLUtil.GetPartOfPathThatExists.
                    dlg.SelectedPath = SLUtil.GetPartOfPathThatExists(_createNewLocationTextbox.Text.Trim());

                    dlg.ShowNewFolderButton = true;

                    dlg.Description = SR.GetString("Project_SelectFolderToCreateProject");

                    if (dlg.ShowDialog(parentWindow) == DialogResult.OK)
                    {
                        // Only an OK result replaces the textbox; cancelling the browser keeps the
                        // previous text.
                        _createNewLocationTextbox.Text = dlg.SelectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// User picked a different project option
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectOptionRadio_CheckedChanged(object sender, EventArgs e)
        {
            // Both radios share this handler, so it runs on each check and uncheck.
            EnableControls();
        }

        /// <summary>
        /// Enable only the controls that are appropriate based upon the user's current selections
        /// </summary>
        private void EnableControls()
        {
            // Disabling a panel also disables every child control, so only the inputs for the
            // chosen option can be edited.
            if (_linkToExistingRadio.Checked)
            {
                // User wants to link to an existing project.
                _existingProjectPanel.Enabled = true;
                _createNewProjectPanel.Enabled = false;
            }
            else
            {
                // User wants to create a new project.
                _existingProjectPanel.Enabled = false;
                _createNewProjectPanel.Enabled = true;
            }
            return;
        }

        /// <summary>
        /// The integration checkbox is enabled only when the consuming project supports a server
        /// link, a version is selected, and that version supports the RIA Services feature. Both
        /// branches clear the check, so every version change resets the user's choice.
        /// </summary>
        private void UpdateRiaControl()
        {
            if (_supportsLinkToServer && _targetVersionCombo.SelectedItem != null && SLPackage.SLVersionSupportsFeature(SLFeature.RIAServices, ((SilverlightFrameworkInfo)_targetVersionCombo.SelectedItem).Version))
            {
                _AspNetIntegrationCheckBox.Enabled = true;
                _AspNetIntegrationCheckBox.Checked = false;
            }
            else
            {
                _AspNetIntegrationCheckBox.Enabled = false;
                _AspNetIntegrationCheckBox.Checked = false;
            }
        }

        /// <summary>
        /// Re-evaluates RIA availability whenever the target framework changes.
        /// </summary>
        private void _targetVersionCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateRiaControl();
        }

        /// <summary>
        /// Disposes the designer component container when called from Dispose() rather than from a
        /// finalizer, then lets Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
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

        // FORM INITIALIZATION ONLY - NO BUSINESS LOGIC BELOW THIS POINT
        #region Windows Form Designer
        private TextBox _folderNameTextbox;
        private RadioButton _linkToExistingRadio;
        private RadioButton _createNewProjectRadio;
        private Label _projectToLinkLabel;
        private Panel _existingProjectPanel;
        private ComboBox _projectToLinkCombobox;
        /// <summary>
        /// Holds the name, location, language and target-version inputs, which EnableControls turns
        /// on or off as a group.
        /// </summary>
        private Panel _createNewProjectPanel;
        private Label _createNewNameLabel;
        private TextBox _createNewNameTextbox;
        private Label _createNewLocationLabel;
        private ComboBox _createNewLanguageComboBox;
        private Label _createNewLanguageLabel;
        private TextBox _createNewLocationTextbox;
        private Button _createNewLocationBrowseButton;
        private CheckBox _addTestPageCheckbox;
        private CheckBox _enableDebuggingCheckbox;
        private GroupBox groupBox1;
        private Label label1;
        private CheckBox _cfgSpecFoldersCheckBox;
        private Label _targetVersionLabel;
        /// <summary>
        /// Items are SilverlightFrameworkInfo objects; both UpdateRiaControl and IDOK_Click cast
        /// SelectedItem to that type.
        /// </summary>
        private ComboBox _targetVersionCombo;
        private Button IDOK;
        private Button IDCancel;
        private readonly IContainer components;
        private CheckBox _AspNetIntegrationCheckBox;

        /// <summary>
        /// Builds the control tree, loads text, sizes and positions from the form's resources, and
        /// wires the click, CheckedChanged, SelectedIndexChanged and Load handlers. Layout is
        /// suspended while controls are added and resumed at the end. AcceptButton makes Enter
        /// raise IDOK_Click, and HelpButton adds the title-bar help button that leads to
        /// OnHelpButtonClicked.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SilverlightProjectSelector));
            this.IDOK = new Button();
            this.IDCancel = new Button();
            this._folderNameTextbox = new TextBox();
            this._linkToExistingRadio = new RadioButton();
            this._createNewProjectRadio = new RadioButton();
            this._projectToLinkLabel = new Label();
            this._existingProjectPanel = new Panel();
            this._projectToLinkCombobox = new ComboBox();
            this._createNewProjectPanel = new Panel();
            this._targetVersionCombo = new ComboBox();
            this._targetVersionLabel = new Label();
            this._createNewLocationBrowseButton = new Button();
            this._createNewLanguageComboBox = new ComboBox();
            this._createNewLanguageLabel = new Label();
            this._createNewLocationTextbox = new TextBox();
            this._createNewLocationLabel = new Label();
            this._createNewNameTextbox = new TextBox();
            this._createNewNameLabel = new Label();
            this._addTestPageCheckbox = new CheckBox();
            this._enableDebuggingCheckbox = new CheckBox();
            this.groupBox1 = new GroupBox();
            this._AspNetIntegrationCheckBox = new CheckBox();
            this._cfgSpecFoldersCheckBox = new CheckBox();
            this.label1 = new Label();
            Label label3 = new Label();
            this._existingProjectPanel.SuspendLayout();
            this._createNewProjectPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(label3, "label3");
            label3.ForeColor = SystemColors.ControlText;
            label3.Name = "label3";
            label3.UseCompatibleTextRendering = true;
            resources.ApplyResources(this.IDOK, "IDOK");
            this.IDOK.Name = "IDOK";
            this.IDOK.UseCompatibleTextRendering = true;
            this.IDOK.UseVisualStyleBackColor = true;
            this.IDOK.Click += new EventHandler(this.IDOK_Click);
            this.IDCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.IDCancel, "IDCancel");
            this.IDCancel.Name = "IDCancel";
            this.IDCancel.UseCompatibleTextRendering = true;
            this.IDCancel.UseVisualStyleBackColor = true;
            this.IDCancel.Click += new EventHandler(this.IDCancel_Click);
            resources.ApplyResources(this._folderNameTextbox, "_folderNameTextbox");
            this._folderNameTextbox.Name = "_folderNameTextbox";
            resources.ApplyResources(this._linkToExistingRadio, "_linkToExistingRadio");
            this._linkToExistingRadio.Name = "_linkToExistingRadio";
            this._linkToExistingRadio.TabStop = true;
            this._linkToExistingRadio.UseCompatibleTextRendering = true;
            this._linkToExistingRadio.UseVisualStyleBackColor = true;
            this._linkToExistingRadio.CheckedChanged += new EventHandler(this.ProjectOptionRadio_CheckedChanged);
            resources.ApplyResources(this._createNewProjectRadio, "_createNewProjectRadio");
            this._createNewProjectRadio.Name = "_createNewProjectRadio";
            this._createNewProjectRadio.TabStop = true;
            this._createNewProjectRadio.UseCompatibleTextRendering = true;
            this._createNewProjectRadio.UseVisualStyleBackColor = true;
            this._createNewProjectRadio.CheckedChanged += new EventHandler(this.ProjectOptionRadio_CheckedChanged);
            resources.ApplyResources(this._projectToLinkLabel, "_projectToLinkLabel");
            this._projectToLinkLabel.Name = "_projectToLinkLabel";
            this._projectToLinkLabel.UseCompatibleTextRendering = true;
            this._existingProjectPanel.Controls.Add(this._projectToLinkCombobox);
            this._existingProjectPanel.Controls.Add(this._projectToLinkLabel);
            resources.ApplyResources(this._existingProjectPanel, "_existingProjectPanel");
            this._existingProjectPanel.Name = "_existingProjectPanel";
            this._existingProjectPanel.TabStop = true;
            this._projectToLinkCombobox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._projectToLinkCombobox.FormattingEnabled = true;
            resources.ApplyResources(this._projectToLinkCombobox, "_projectToLinkCombobox");
            this._projectToLinkCombobox.Name = "_projectToLinkCombobox";
            this._createNewProjectPanel.Controls.Add(this._targetVersionCombo);
            this._createNewProjectPanel.Controls.Add(this._targetVersionLabel);
            this._createNewProjectPanel.Controls.Add(this._createNewLocationBrowseButton);
            this._createNewProjectPanel.Controls.Add(this._createNewLanguageComboBox);
            this._createNewProjectPanel.Controls.Add(this._createNewLanguageLabel);
            this._createNewProjectPanel.Controls.Add(this._createNewLocationTextbox);
            this._createNewProjectPanel.Controls.Add(this._createNewLocationLabel);
            this._createNewProjectPanel.Controls.Add(this._createNewNameTextbox);
            this._createNewProjectPanel.Controls.Add(this._createNewNameLabel);
            resources.ApplyResources(this._createNewProjectPanel, "_createNewProjectPanel");
            this._createNewProjectPanel.Name = "_createNewProjectPanel";
            this._createNewProjectPanel.TabStop = true;
            this._targetVersionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this._targetVersionCombo.FormattingEnabled = true;
            resources.ApplyResources(this._targetVersionCombo, "_targetVersionCombo");
            this._targetVersionCombo.Name = "_targetVersionCombo";
            this._targetVersionCombo.SelectedIndexChanged += new EventHandler(this._targetVersionCombo_SelectedIndexChanged);
            resources.ApplyResources(this._targetVersionLabel, "_targetVersionLabel");
            this._targetVersionLabel.Name = "_targetVersionLabel";
            this._targetVersionLabel.UseCompatibleTextRendering = true;
            resources.ApplyResources(this._createNewLocationBrowseButton, "_createNewLocationBrowseButton");
            this._createNewLocationBrowseButton.Name = "_createNewLocationBrowseButton";
            this._createNewLocationBrowseButton.UseCompatibleTextRendering = true;
            this._createNewLocationBrowseButton.UseVisualStyleBackColor = true;
            this._createNewLocationBrowseButton.Click += new EventHandler(this.NewLocationBrowseButton_Click);
            this._createNewLanguageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._createNewLanguageComboBox.FormattingEnabled = true;
            resources.ApplyResources(this._createNewLanguageComboBox, "_createNewLanguageComboBox");
            this._createNewLanguageComboBox.Name = "_createNewLanguageComboBox";
            resources.ApplyResources(this._createNewLanguageLabel, "_createNewLanguageLabel");
            this._createNewLanguageLabel.Name = "_createNewLanguageLabel";
            this._createNewLanguageLabel.UseCompatibleTextRendering = true;
            this._createNewLocationTextbox.AutoCompleteMode = AutoCompleteMode.Suggest;
            this._createNewLocationTextbox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
            resources.ApplyResources(this._createNewLocationTextbox, "_createNewLocationTextbox");
            this._createNewLocationTextbox.Name = "_createNewLocationTextbox";
            resources.ApplyResources(this._createNewLocationLabel, "_createNewLocationLabel");
            this._createNewLocationLabel.Name = "_createNewLocationLabel";
            this._createNewLocationLabel.UseCompatibleTextRendering = true;
            resources.ApplyResources(this._createNewNameTextbox, "_createNewNameTextbox");
            this._createNewNameTextbox.Name = "_createNewNameTextbox";
            resources.ApplyResources(this._createNewNameLabel, "_createNewNameLabel");
            this._createNewNameLabel.Name = "_createNewNameLabel";
            this._createNewNameLabel.UseCompatibleTextRendering = true;
            resources.ApplyResources(this._addTestPageCheckbox, "_addTestPageCheckbox");
            this._addTestPageCheckbox.ForeColor = SystemColors.ControlText;
            this._addTestPageCheckbox.Name = "_addTestPageCheckbox";
            this._addTestPageCheckbox.UseCompatibleTextRendering = true;
            this._addTestPageCheckbox.UseVisualStyleBackColor = true;
            resources.ApplyResources(this._enableDebuggingCheckbox, "_enableDebuggingCheckbox");
            this._enableDebuggingCheckbox.ForeColor = SystemColors.ControlText;
            this._enableDebuggingCheckbox.Name = "_enableDebuggingCheckbox";
            this._enableDebuggingCheckbox.UseCompatibleTextRendering = true;
            this._enableDebuggingCheckbox.UseVisualStyleBackColor = true;
            this.groupBox1.Controls.Add(this._AspNetIntegrationCheckBox);
            this.groupBox1.Controls.Add(this._cfgSpecFoldersCheckBox);
            this.groupBox1.Controls.Add(this._enableDebuggingCheckbox);
            this.groupBox1.Controls.Add(label3);
            this.groupBox1.Controls.Add(this._addTestPageCheckbox);
            this.groupBox1.Controls.Add(this._folderNameTextbox);
            this.groupBox1.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.groupBox1.UseCompatibleTextRendering = true;
            resources.ApplyResources(this._AspNetIntegrationCheckBox, "_AspNetIntegrationCheckBox");
            this._AspNetIntegrationCheckBox.ForeColor = SystemColors.ControlText;
            this._AspNetIntegrationCheckBox.Name = "_AspNetIntegrationCheckBox";
            this._AspNetIntegrationCheckBox.UseCompatibleTextRendering = true;
            this._AspNetIntegrationCheckBox.UseVisualStyleBackColor = true;
            resources.ApplyResources(this._cfgSpecFoldersCheckBox, "_cfgSpecFoldersCheckBox");
            this._cfgSpecFoldersCheckBox.ForeColor = SystemColors.ControlText;
            this._cfgSpecFoldersCheckBox.Name = "_cfgSpecFoldersCheckBox";
            this._cfgSpecFoldersCheckBox.UseCompatibleTextRendering = true;
            this._cfgSpecFoldersCheckBox.UseVisualStyleBackColor = true;
            this.label1.CausesValidation = false;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.UseCompatibleTextRendering = true;
            base.AcceptButton = this.IDOK;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.IDCancel;
            base.Controls.Add(this.label1);
            base.Controls.Add(this._createNewProjectPanel);
            base.Controls.Add(this._existingProjectPanel);
            base.Controls.Add(this._createNewProjectRadio);
            base.Controls.Add(this._linkToExistingRadio);
            base.Controls.Add(this.IDCancel);
            base.Controls.Add(this.IDOK);
            base.Controls.Add(this.groupBox1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.HelpButton = true;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SilverlightProjectSelector";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.Load += new EventHandler(this.SilverlightProjectSelector_Load);
            this._existingProjectPanel.ResumeLayout(false);
            this._existingProjectPanel.PerformLayout();
            this._createNewProjectPanel.ResumeLayout(false);
            this._createNewProjectPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
        #endregion
        #endregion
    }
}
