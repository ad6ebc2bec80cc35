/*
 * Lets the user edit a Silverlight project's out-of-browser settings file in a dialog. The Load
 * handler creates an OutOfBrowserSettingsFile in _settingsFile, reads it from the project's path
 * and copies its values into text boxes, check boxes and a window-style list. IDOK_Click validates
 * every field, copies the values back onto that same object, checks the file out through the
 * project, and writes it only when it reports changes. The location, elevation and window-style
 * fields are read and saved only when the project's Silverlight version supports elevated
 * out-of-browser apps; otherwise they stay disabled. Two check boxes control whether the location
 * boxes and the style list are enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;
using System.IO;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// The form must have loaded before OK is clicked, because _settingsFile is null until
    /// OutOfBrowserSettingsDlg_Load runs.
    /// </summary>
    internal class OutOfBrowserSettingsDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Upper limits, in characters after trimming, that IDOK_Click enforces. A 256-character
        /// title passes and a 257-character title is rejected; descriptions may reach 1024.
        /// </summary>
        private const int maxTitleLength = 256;
        private const int maxShortcutLength = 256;
        private const int maxDescriptionLength = 1024;

        private readonly SLProject _project;
        /// <summary>
        /// Created anew on each Load and changed in place by IDOK_Click. The window-style helpers
        /// read and write it too, so they also depend on Load having run.
        /// </summary>
        private OutOfBrowserSettingsFile _settingsFile;
        private readonly System.ComponentModel.IContainer components;

        #region UI strings
        private System.Windows.Forms.Label _windowTitleLabel;
        private System.Windows.Forms.TextBox _windowTitleTextBox;

        private System.Windows.Forms.Label _shortcutNameLabel;
        private System.Windows.Forms.TextBox _shortcutNameTextBox;

        private System.Windows.Forms.Label _dowloadDescLabel;
        private System.Windows.Forms.TextBox _downloadDescTextBox;

        private System.Windows.Forms.Label _16x16IconLabel;
        private System.Windows.Forms.TextBox _16x16IconTextBox;
        private System.Windows.Forms.Button _16x16BrowseButton;

        private System.Windows.Forms.Label _32x32IconLabel;
        private System.Windows.Forms.TextBox _32x32IconTextBox;
        private System.Windows.Forms.Button _32x32IconBrowseButton;

        private System.Windows.Forms.Label _48x48IconLabel;
        private System.Windows.Forms.TextBox _48x48IconTextBox;
        private System.Windows.Forms.Button _48x48IconBrowseButton;

        private System.Windows.Forms.Label _128x128IconLabel;
        private System.Windows.Forms.TextBox _128x128IconTextBox;
        private System.Windows.Forms.Button _128x128IconBrowseButton;

        /// <summary>
        /// IDOK is the form's AcceptButton and IDCancel its CancelButton, so Enter and Esc reach
        /// their click handlers.
        /// </summary>
        private System.Windows.Forms.Button IDOK;
        private System.Windows.Forms.Button IDCancel;
        private System.Windows.Forms.TextBox _heightTextbox;
        private System.Windows.Forms.Label _heightLabel;
        private System.Windows.Forms.Label _widthLabel;
        private System.Windows.Forms.TextBox _widthTextBox;
        private System.Windows.Forms.CheckBox _gpuAccelCheckBox;
        private System.Windows.Forms.CheckBox _installMenuCheckBox;
        private System.Windows.Forms.CheckBox _requireElevationCheckbox;
        private System.Windows.Forms.TextBox _leftTextbox;
        private System.Windows.Forms.Label _leftLabel;
        private System.Windows.Forms.Label _topLabel;
        private System.Windows.Forms.TextBox _topTextbox;
        private System.Windows.Forms.CheckBox _winLocationCheckbox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private ComboBox _windowStyleCombo;
        private Label _windowStyleLabel;
        #endregion

        /// <summary>
        /// Stores the project for later loading and checkout, builds the controls, then stretches
        /// the description box to fill the space above the 16x16 icon row.
        /// </summary>
        public OutOfBrowserSettingsDlg(SLProject project)
        {
            _project = project;

            InitializeComponent();

            // resize the download description textbox
            // we want there to be approximately the same whitespace above and below it
            int topspace = _downloadDescTextBox.Top - _dowloadDescLabel.Bottom;
            topspace -= (_dowloadDescLabel.Margin.Bottom + _downloadDescTextBox.Margin.Top);
            // Worked example: label bottom 40, box top 50 and margins of 3 each give topspace 4.
            // With the icon label at top 110, bottomspace is 60 - (4 + 3 + 3) = 50, so the box
            // ends at 100 and leaves the same 4 pixels of whitespace plus margins below it.
            int bottomspace = _16x16IconLabel.Top - _downloadDescTextBox.Top;
            bottomspace -= (topspace + _downloadDescTextBox.Margin.Bottom + _16x16IconLabel.Margin.Top);
            _downloadDescTextBox.Height = bottomspace;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs on the finalizer path, so it passes false and nothing held in components is
        /// disposed from here.
        /// </summary>
        ~OutOfBrowserSettingsDlg()
        {
            this.Dispose(false);
        }

        private void OutOfBrowserSettingsDlg_Load(object sender, System.EventArgs e)
        {
            // All project and settings access below needs the UI thread; on any other thread this
            // throws before anything is read.
            ThreadHelper.ThrowIfNotOnUIThread();
            _settingsFile = new OutOfBrowserSettingsFile();

            try
            {
                // Any failure while loading the file or reading its properties lands in the catch
                // below, leaving the remaining controls unfilled.
                _settingsFile.Load(_project.OutofBrowserSettingsFilepath);

                _windowTitleTextBox.Text = _settingsFile.Title;
                _shortcutNameTextBox.Text = _settingsFile.ShortName;
                _downloadDescTextBox.Text = _settingsFile.Description;

                int val = _settingsFile.Height;
                // A height or width of zero or less means unset and leaves the box empty.
                // IDOK_Click stores an empty box as 0.
                if (val > 0)
                    _heightTextbox.Text = val.ToString();

                val = _settingsFile.Width;
                if (val > 0)
                    _widthTextBox.Text = val.ToString();

                // Top and Left treat a negative value as unset, so 0 is a real position and is
                // shown.
                val = _settingsFile.Top;
                if (val >= 0)
                    _topTextbox.Text = val.ToString();

                val = _settingsFile.Left;
                if (val >= 0)
                    _leftTextbox.Text = val.ToString();

                _gpuAccelCheckBox.Checked = _settingsFile.GPUAcceleration;
                _installMenuCheckBox.Checked = _settingsFile.ShowInstallMenuItem;
                
                // The items must exist before SelectWindowStylesDropdownFromFile assigns
                // SelectedIndex, because setting index 0 on an empty list throws.
                FillWindowStylesDropdown();
                if (SLPackage.SLVersionSupportsFeature(SLFeature.ElevatedOutOfBrowser, _project.SilverlightVersion))
                {
                    _requireElevationCheckbox.Checked = _settingsFile.IsElevated;

                    val = _settingsFile.Top;
                    if (val >= 0)
                        _topTextbox.Text = val.ToString();

                    val = _settingsFile.Left;
                    if (val >= 0)
                        _leftTextbox.Text = val.ToString();

                    _winLocationCheckbox.Checked = _settingsFile.UseManualWindowLocation;
                }
                else
                {
                    // An older Silverlight version cannot use these settings, so their controls
                    // are disabled and IDOK_Click never reads them back.
                    this._requireElevationCheckbox.Enabled = false;
                    this._topTextbox.Enabled = false;
                    this._leftTextbox.Enabled = false;
                    this._topLabel.Enabled = false;
                    this._leftLabel.Enabled = false;
                    this._winLocationCheckbox.Enabled = false;
                    this._windowStyleCombo.Enabled = false;
                    this._windowStyleLabel.Enabled = false;
                }
                // Runs in both branches, so the list still shows the file's style even while it is
                // disabled.
                SelectWindowStylesDropdownFromFile();

                _16x16IconTextBox.Text = _settingsFile.Icon16x16;
                _32x32IconTextBox.Text = _settingsFile.Icon32x32;
                _48x48IconTextBox.Text = _settingsFile.Icon48x48;
                _128x128IconTextBox.Text = _settingsFile.Icon128x128;
            }
            catch (Exception ex)
            {
                // Blocks the UI thread until the async message box finishes, keeping this handler
                // synchronous.
                ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    await SLUtil.ShowMessageBoxAsync(ex.Message);
                }
                );
                // Marks the dialog as cancelled, but execution continues, so the enable-state sync
                // and centering below still run.
                this.DialogResult = DialogResult.Cancel;
            }
            // Both handlers read only their check box's Checked state, so they work with null
            // arguments. They must run after the boxes are set from the file to give the dependent
            // controls a matching enabled state.
            _winLocationCheckbox_CheckedChanged(null, null);
            _requireElevationCheckbox_CheckedChanged(null, null);

            this.CenterToParent();
        }

        /// <summary>
        /// The order of the items defines the indexes 0, 1 and 2 that both
        /// SelectWindowStylesDropdownFromFile and SetWindowStyleFromDropdown rely on.
        /// </summary>
        private void FillWindowStylesDropdown()
        {
            this._windowStyleCombo.Items.Add(SR.GetString(SR.Project_WindowStyleDefault));
            this._windowStyleCombo.Items.Add(SR.GetString(SR.Project_WindowStyleNone));
            this._windowStyleCombo.Items.Add(SR.GetString(SR.Project_WindowStyleBorderlessRoundCornersWindow));
        }

        /// <summary>
        /// Maps the file's style string to a list index. Null, empty or "SingleBorderWindow" gives
        /// 0, "None" gives 1, "BorderlessRoundCornersWindow" gives 2, and any other value also
        /// falls back to 0.
        /// </summary>
        private void SelectWindowStylesDropdownFromFile()
        {
            string settingFromFile = _settingsFile.WindowStyle;
            int index = 0;
            if (String.IsNullOrEmpty(settingFromFile) || settingFromFile == "SingleBorderWindow")
            {
                index = 0;
            }
            else if (settingFromFile == "None")
            {
                index = 1;
            }
            else if (settingFromFile == "BorderlessRoundCornersWindow")
            {
                index = 2;
            }
            else
            {
                // Something is wrong with the file; default to the SingleBorderWindow style
            }
            this._windowStyleCombo.SelectedIndex = index;
        }

        /// <summary>
        /// Maps the selected index back to the file's style string, the reverse of
        /// SelectWindowStylesDropdownFromFile.
        /// </summary>
        private void SetWindowStyleFromDropdown()
        {
            switch (this._windowStyleCombo.SelectedIndex)
            {
                case 1:
                    _settingsFile.WindowStyle = "None";
                    break;
                case 2:
                    _settingsFile.WindowStyle = "BorderlessRoundCornersWindow";
                    break;
                case 0:
                default:
                    // An explicit "SingleBorderWindow" is left as it is. Any other value shown as
                    // default, such as an unrecognized string read from the file, is cleared to
                    // null.
                    if (_settingsFile.WindowStyle != "SingleBorderWindow")
                    {
                        // File setting doesn't match the default; set this back to default.
                        _settingsFile.WindowStyle = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Setting Cancel suppresses the form's default help-button behaviour, and the topic is
        /// opened without awaiting it.
        /// </summary>
        protected override void OnHelpButtonClicked(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            SLUtil.ShowHelpTopicAsync("SilverlightProjects.OutOfBrowserSettingsDlg");
        }
        protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs e)
        {
            e.Handled = true;
            SLUtil.ShowHelpTopicAsync("SilverlightProjects.OutOfBrowserSettingsDlg");
        }

        /// <summary>
        /// Checks the fields in order and throws at the first failure. The catch shows that message
        /// and leaves DialogResult unset, so the dialog stays open for correction.
        /// </summary>
        private void IDOK_Click(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            try
            {
                // Trimming comes first, so a title of only spaces counts as missing.
                string text = _windowTitleTextBox.Text.Trim();
                if (String.IsNullOrEmpty(text))
                    throw new Exception(SR.GetString(SR.Project_MissingTitle));
                if (text.Length > maxTitleLength)
                    throw new Exception(SR.GetString(SR.Project_TitleTooLong, maxTitleLength.ToString()));

                text = _shortcutNameTextBox.Text.Trim();
                if (String.IsNullOrEmpty(text))
                    throw new Exception(SR.GetString(SR.Project_MissingShortcutName));
                if (text.Length > maxShortcutLength)
                    throw new Exception(SR.GetString(SR.Project_ShortcutNameTooLong, maxShortcutLength.ToString()));

                string description = _downloadDescTextBox.Text.Trim();
                if (String.IsNullOrEmpty(description))
                    throw new Exception(SR.GetString(SR.Project_MissingDescription));
                if (description.Length > maxDescriptionLength)
                    throw new Exception(SR.GetString(SR.Project_DescriptionTooLong, maxDescriptionLength.ToString()));

                // An empty box becomes 0, which Load treats as unset. Non-numeric or negative text
                // is an error; for example, "-5" fails and "0" passes.
                int height;
                text = _heightTextbox.Text.Trim();
                if (String.IsNullOrEmpty(text))
                    height = 0;
                else if (!Int32.TryParse(text, out height) || height < 0)
                    throw new Exception(SR.GetString(SR.Project_InvalidHeight));

                int width;
                text = _widthTextBox.Text.Trim();
                if (String.IsNullOrEmpty(text))
                    width = 0;
                else if (!Int32.TryParse(text, out width) || width < 0)
                    throw new Exception(SR.GetString(SR.Project_InvalidWidth));

                // Nothing is copied onto _settingsFile until title, shortcut, description, height
                // and width have all passed. Later failures in the location or icon checks can
                // still leave earlier assignments on the object; the next OK assigns them again.
                _settingsFile.Title = _windowTitleTextBox.Text.Trim();
                _settingsFile.ShortName = _shortcutNameTextBox.Text.Trim();
                _settingsFile.Description = _downloadDescTextBox.Text.Trim();
                _settingsFile.Height = height;
                _settingsFile.Width = width;
                _settingsFile.GPUAcceleration = _gpuAccelCheckBox.Checked;
                _settingsFile.ShowInstallMenuItem = _installMenuCheckBox.Checked;

                // Uses the same version check as Load, so the fields that were disabled there are
                // never saved.
                if (SLPackage.SLVersionSupportsFeature(SLFeature.ElevatedOutOfBrowser, _project.SilverlightVersion))
                {
                    _settingsFile.IsElevated = _requireElevationCheckbox.Checked;
                    bool manLocation = _winLocationCheckbox.Checked;
                    _settingsFile.UseManualWindowLocation = manLocation;

                    int top;
                    text = _topTextbox.Text.Trim();
                    if (String.IsNullOrEmpty(text))
                    {
                        if (manLocation)
                            throw new Exception(SR.GetString(SR.Project_InvalidTop));
                        // An empty Top is allowed only when manual location is off, and is stored
                        // as -1 so Load shows the box empty again.
                        top = -1;
                    }
                    else if (!Int32.TryParse(text, out top) || top < 0)
                        throw new Exception(SR.GetString(SR.Project_InvalidTop));

                    int left;

                    text = _leftTextbox.Text.Trim();
                    if (String.IsNullOrEmpty(text))
                    {
                        if (manLocation)
                            throw new Exception(SR.GetString(SR.Project_InvalidLeft));
                        left = -1;
                    }
                    else if (!Int32.TryParse(text, out left) || left < 0)
                        throw new Exception(SR.GetString(SR.Project_InvalidLeft));

                    _settingsFile.Top = top;
                    _settingsFile.Left = left;

                    // The window style is saved only on versions that support it, so older
                    // projects keep whatever style the file already had.
                    SetWindowStyleFromDropdown();
                }

                // Each icon path is validated before it is stored; an empty path passes and clears
                // that icon.
                string icon;
                icon = _16x16IconTextBox.Text.Trim();
                ValidateIconPath(icon);
                _settingsFile.Icon16x16 = icon;

                icon = _32x32IconTextBox.Text.Trim();
                ValidateIconPath(icon);
                _settingsFile.Icon32x32 = icon;

                icon = _48x48IconTextBox.Text.Trim();
                ValidateIconPath(icon);
                _settingsFile.Icon48x48 = icon;

                icon = _128x128IconTextBox.Text.Trim();
                ValidateIconPath(icon);
                _settingsFile.Icon128x128 = icon;

                // Checks out the settings file synchronously. The file is written only when the
                // settings changed and the checkout returned S_OK.
                int checkoutResult = ThreadHelper.JoinableTaskFactory.Run(async () => 
                {
                    return await _project.CheckoutFileAsync(_project.OutofBrowserSettingsFilepath, false);
                });

                if (_settingsFile.Dirty && checkoutResult == VSConstants.S_OK)
                    _settingsFile.Write(_project.OutofBrowserSettingsFilepath);

                // This is reached even when the checkout fails; in that case the dialog closes as
                // OK without writing anything.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    await SLUtil.ShowMessageBoxAsync(ex.Message);
                });
            }
        }

        /// <summary>
        /// Accepts an empty path. A non-empty path must be relative and end in .png, in any letter
        /// case.
        /// </summary>
        private void ValidateIconPath(string icon)
        {
            if (String.IsNullOrEmpty(icon))
                return;

            // Make sure they entered a relative path to a PNG file.
            try
            {
                if (Path.IsPathRooted(icon))
                    throw new Exception(SR.GetString(SR.Project_IconPathsMustBeRelative));

                string ext = Path.GetExtension(icon);
                // "icons/App.PNG" passes, while "icons/app.jpg" and a rooted path such as
                // "C:\app.png" throw with a localized message.
                if (String.Compare(ext, ".png", StringComparison.OrdinalIgnoreCase) != 0)
                    throw new Exception(SR.GetString(SR.Project_IconPathsMustBePng));
            }
            catch (ArgumentException)
            {
                // Converts an ArgumentException from the Path calls into a message that includes
                // the rejected path. The other Exceptions thrown above are not ArgumentExceptions,
                // so they pass through unchanged.
                throw new Exception(SR.GetString(SR.Project_IconPathInvalid, icon));
            }
        }

        /// <summary>
        /// The button also has DialogResult Cancel set in InitializeComponent, so this assignment
        /// repeats what the button already does.
        /// </summary>
        private void IDCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Each browse button passes its own text box to SelectIconFile, which reads the starting
        /// item from that box and writes the chosen item back into it.
        /// </summary>
        private void _16x16BrowseButton_Click(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SelectIconFile(_16x16IconTextBox);
        }

        private void _32x32IconBrowseButton_Click(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SelectIconFile(_32x32IconTextBox);
        }

        private void _48x48IconBrowseButton_Click(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SelectIconFile(_48x48IconTextBox);
        }

        private void _128x128IconBrowseButton_Click(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SelectIconFile(_128x128IconTextBox);
        }

        /// <summary>
        /// Shows the project item picker with a wait cursor for the duration, filtered to PNG files
        /// and starting from the box's current trimmed text.
        /// </summary>
        private void SelectIconFile(TextBox iconTextbox)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            using (new WaitCursor())
            {
                string filter = SR.GetString(SR.Project_Filter_PngFiles);
                string caption = SR.GetString(SR.Project_Caption_SelectPngIcon);
                string item;
                bool bCancelled;

                ProjectItemSelector.SelectItem(_project, filter, caption, iconTextbox.Text.Trim(),
                    out item, out bCancelled);

                if (!bCancelled)
                {
                    // Removes the "~/" prefix the picker can return, so "~/Assets/icon.png"
                    // becomes "Assets/icon.png", a relative path that ValidateIconPath accepts.
                    if (item.StartsWith("~/", StringComparison.Ordinal))
                        item = item.Remove(0, 2);

                    // The comparison is case-sensitive against the untrimmed box text;
                    // re-selecting the same item changes nothing and leaves the project item's
                    // properties as they were.
                    if (String.Compare(item, iconTextbox.Text) != 0)
                    {
                        iconTextbox.Text = item;

                        // update file properties in find
                        try
                        {
                            // Marks the chosen file as Content and sets its CopyToOutputDirectory
                            // value. CopyToOutputDirectory is set only when ItemType exists, and
                            // any failure is ignored, so the text box keeps the new path either
                            // way.
                            var vsItem = VsHierarchyItem.CreateFromMoniker(item, _project);
                            if (vsItem != null)
                            {
                                EnvDTE.ProjectItem projItem = vsItem.ProjectItem;
                                if (projItem != null)
                                {
                                    var prop = projItem.Properties.Item("ItemType");
                                    if (prop != null)
                                    {
                                        prop.Value = "Content";
                                        prop = projItem.Properties.Item("CopyToOutputDirectory");
                                        if (prop != null)
                                            prop.Value = 2u;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the Top and Left boxes and labels only while manual window location is checked.
        /// </summary>
        private void _winLocationCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            bool enable = _winLocationCheckbox.Checked;

            _topTextbox.Enabled = enable;
            _leftTextbox.Enabled = enable;
            _topLabel.Enabled = enable;
            _leftLabel.Enabled = enable;
        }

        /// <summary>
        /// Enables the window-style list and its label only while elevation is checked.
        /// </summary>
        private void _requireElevationCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            bool enable = _requireElevationCheckbox.Checked;

            this._windowStyleCombo.Enabled = enable;
            this._windowStyleLabel.Enabled = enable;
        }

        /// <summary>
        /// Disposes the component container only on the explicit Dispose path, then lets the base
        /// form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places every control, taking localized text, sizes and positions from the
        /// form's resources while layout is suspended. It also wires the Load, click and
        /// CheckedChanged handlers that the rest of the class depends on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutOfBrowserSettingsDlg));
            this._windowTitleLabel = new System.Windows.Forms.Label();
            this._windowTitleTextBox = new System.Windows.Forms.TextBox();
            this._shortcutNameLabel = new System.Windows.Forms.Label();
            this._shortcutNameTextBox = new System.Windows.Forms.TextBox();
            this._dowloadDescLabel = new System.Windows.Forms.Label();
            this._downloadDescTextBox = new System.Windows.Forms.TextBox();
            this._16x16IconLabel = new System.Windows.Forms.Label();
            this._16x16IconTextBox = new System.Windows.Forms.TextBox();
            this._16x16BrowseButton = new System.Windows.Forms.Button();
            this._32x32IconLabel = new System.Windows.Forms.Label();
            this._32x32IconTextBox = new System.Windows.Forms.TextBox();
            this._32x32IconBrowseButton = new System.Windows.Forms.Button();
            this._48x48IconLabel = new System.Windows.Forms.Label();
            this._48x48IconTextBox = new System.Windows.Forms.TextBox();
            this._48x48IconBrowseButton = new System.Windows.Forms.Button();
            this._128x128IconLabel = new System.Windows.Forms.Label();
            this._128x128IconTextBox = new System.Windows.Forms.TextBox();
            this._128x128IconBrowseButton = new System.Windows.Forms.Button();
            this.IDOK = new System.Windows.Forms.Button();
            this.IDCancel = new System.Windows.Forms.Button();
            this._heightTextbox = new System.Windows.Forms.TextBox();
            this._heightLabel = new System.Windows.Forms.Label();
            this._widthLabel = new System.Windows.Forms.Label();
            this._widthTextBox = new System.Windows.Forms.TextBox();
            this._gpuAccelCheckBox = new System.Windows.Forms.CheckBox();
            this._installMenuCheckBox = new System.Windows.Forms.CheckBox();
            this._requireElevationCheckbox = new System.Windows.Forms.CheckBox();
            this._leftTextbox = new System.Windows.Forms.TextBox();
            this._leftLabel = new System.Windows.Forms.Label();
            this._topLabel = new System.Windows.Forms.Label();
            this._topTextbox = new System.Windows.Forms.TextBox();
            this._winLocationCheckbox = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this._windowStyleCombo = new System.Windows.Forms.ComboBox();
            this._windowStyleLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // _windowTitleLabel
            // 
            resources.ApplyResources(this._windowTitleLabel, "_windowTitleLabel");
            this._windowTitleLabel.Name = "_windowTitleLabel";
            this._windowTitleLabel.UseCompatibleTextRendering = true;
            // 
            // _windowTitleTextBox
            // 
            resources.ApplyResources(this._windowTitleTextBox, "_windowTitleTextBox");
            this._windowTitleTextBox.Name = "_windowTitleTextBox";
            // 
            // _shortcutNameLabel
            // 
            resources.ApplyResources(this._shortcutNameLabel, "_shortcutNameLabel");
            this._shortcutNameLabel.Name = "_shortcutNameLabel";
            this._shortcutNameLabel.UseCompatibleTextRendering = true;
            // 
            // _shortcutNameTextBox
            // 
            resources.ApplyResources(this._shortcutNameTextBox, "_shortcutNameTextBox");
            this._shortcutNameTextBox.Name = "_shortcutNameTextBox";
            // 
            // _dowloadDescLabel
            // 
            resources.ApplyResources(this._dowloadDescLabel, "_dowloadDescLabel");
            this._dowloadDescLabel.Name = "_dowloadDescLabel";
            this._dowloadDescLabel.UseCompatibleTextRendering = true;
            // 
            // _downloadDescTextBox
            // 
            resources.ApplyResources(this._downloadDescTextBox, "_downloadDescTextBox");
            this._downloadDescTextBox.Name = "_downloadDescTextBox";
            // 
            // _16x16IconLabel
            // 
            resources.ApplyResources(this._16x16IconLabel, "_16x16IconLabel");
            this._16x16IconLabel.Name = "_16x16IconLabel";
            this._16x16IconLabel.UseCompatibleTextRendering = true;
            // 
            // _16x16IconTextBox
            // 
            resources.ApplyResources(this._16x16IconTextBox, "_16x16IconTextBox");
            this._16x16IconTextBox.Name = "_16x16IconTextBox";
            // 
            // _16x16BrowseButton
            // 
            resources.ApplyResources(this._16x16BrowseButton, "_16x16BrowseButton");
            this._16x16BrowseButton.Name = "_16x16BrowseButton";
            this._16x16BrowseButton.UseCompatibleTextRendering = true;
            this._16x16BrowseButton.UseVisualStyleBackColor = true;
            this._16x16BrowseButton.Click += new System.EventHandler(this._16x16BrowseButton_Click);
            // 
            // _32x32IconLabel
            // 
            resources.ApplyResources(this._32x32IconLabel, "_32x32IconLabel");
            this._32x32IconLabel.Name = "_32x32IconLabel";
            this._32x32IconLabel.UseCompatibleTextRendering = true;
            // 
            // _32x32IconTextBox
            // 
            resources.ApplyResources(this._32x32IconTextBox, "_32x32IconTextBox");
            this._32x32IconTextBox.Name = "_32x32IconTextBox";
            // 
            // _32x32IconBrowseButton
            // 
            resources.ApplyResources(this._32x32IconBrowseButton, "_32x32IconBrowseButton");
            this._32x32IconBrowseButton.Name = "_32x32IconBrowseButton";
            this._32x32IconBrowseButton.UseCompatibleTextRendering = true;
            this._32x32IconBrowseButton.UseVisualStyleBackColor = true;
            this._32x32IconBrowseButton.Click += new System.EventHandler(this._32x32IconBrowseButton_Click);
            // 
            // _48x48IconLabel
            // 
            resources.ApplyResources(this._48x48IconLabel, "_48x48IconLabel");
            this._48x48IconLabel.Name = "_48x48IconLabel";
            this._48x48IconLabel.UseCompatibleTextRendering = true;
            // 
            // _48x48IconTextBox
            // 
            resources.ApplyResources(this._48x48IconTextBox, "_48x48IconTextBox");
            this._48x48IconTextBox.Name = "_48x48IconTextBox";
            // 
            // _48x48IconBrowseButton
            // 
            resources.ApplyResources(this._48x48IconBrowseButton, "_48x48IconBrowseButton");
            this._48x48IconBrowseButton.Name = "_48x48IconBrowseButton";
            this._48x48IconBrowseButton.UseCompatibleTextRendering = true;
            this._48x48IconBrowseButton.UseVisualStyleBackColor = true;
            this._48x48IconBrowseButton.Click += new System.EventHandler(this._48x48IconBrowseButton_Click);
            // 
            // _128x128IconLabel
            // 
            resources.ApplyResources(this._128x128IconLabel, "_128x128IconLabel");
            this._128x128IconLabel.Name = "_128x128IconLabel";
            this._128x128IconLabel.UseCompatibleTextRendering = true;
            // 
            // _128x128IconTextBox
            // 
            resources.ApplyResources(this._128x128IconTextBox, "_128x128IconTextBox");
            this._128x128IconTextBox.Name = "_128x128IconTextBox";
            // 
            // _128x128IconBrowseButton
            // 
            resources.ApplyResources(this._128x128IconBrowseButton, "_128x128IconBrowseButton");
            this._128x128IconBrowseButton.Name = "_128x128IconBrowseButton";
            this._128x128IconBrowseButton.UseCompatibleTextRendering = true;
            this._128x128IconBrowseButton.UseVisualStyleBackColor = true;
            this._128x128IconBrowseButton.Click += new System.EventHandler(this._128x128IconBrowseButton_Click);
            // 
            // IDOK
            // 
            resources.ApplyResources(this.IDOK, "IDOK");
            this.IDOK.Name = "IDOK";
            this.IDOK.UseCompatibleTextRendering = true;
            this.IDOK.UseVisualStyleBackColor = true;
            this.IDOK.Click += new System.EventHandler(this.IDOK_Click);
            // 
            // IDCancel
            // 
            resources.ApplyResources(this.IDCancel, "IDCancel");
            this.IDCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.IDCancel.Name = "IDCancel";
            this.IDCancel.UseCompatibleTextRendering = true;
            this.IDCancel.UseVisualStyleBackColor = true;
            this.IDCancel.Click += new System.EventHandler(this.IDCancel_Click);
            // 
            // _heightTextbox
            // 
            resources.ApplyResources(this._heightTextbox, "_heightTextbox");
            this._heightTextbox.Name = "_heightTextbox";
            // 
            // _heightLabel
            // 
            resources.ApplyResources(this._heightLabel, "_heightLabel");
            this._heightLabel.Name = "_heightLabel";
            this._heightLabel.UseCompatibleTextRendering = true;
            // 
            // _widthLabel
            // 
            resources.ApplyResources(this._widthLabel, "_widthLabel");
            this._widthLabel.Name = "_widthLabel";
            this._widthLabel.UseCompatibleTextRendering = true;
            // 
            // _widthTextBox
            // 
            resources.ApplyResources(this._widthTextBox, "_widthTextBox");
            this._widthTextBox.Name = "_widthTextBox";
            // 
            // _gpuAccelCheckBox
            // 
            resources.ApplyResources(this._gpuAccelCheckBox, "_gpuAccelCheckBox");
            this._gpuAccelCheckBox.Name = "_gpuAccelCheckBox";
            this._gpuAccelCheckBox.UseCompatibleTextRendering = true;
            this._gpuAccelCheckBox.UseVisualStyleBackColor = true;
            // 
            // _installMenuCheckBox
            // 
            resources.ApplyResources(this._installMenuCheckBox, "_installMenuCheckBox");
            this._installMenuCheckBox.Name = "_installMenuCheckBox";
            this._installMenuCheckBox.UseCompatibleTextRendering = true;
            this._installMenuCheckBox.UseVisualStyleBackColor = true;
            // 
            // _requireElevationCheckbox
            // 
            resources.ApplyResources(this._requireElevationCheckbox, "_requireElevationCheckbox");
            this._requireElevationCheckbox.Name = "_requireElevationCheckbox";
            this._requireElevationCheckbox.UseCompatibleTextRendering = true;
            this._requireElevationCheckbox.UseVisualStyleBackColor = true;
            this._requireElevationCheckbox.CheckedChanged += new System.EventHandler(this._requireElevationCheckbox_CheckedChanged);
            // 
            // _leftTextbox
            // 
            resources.ApplyResources(this._leftTextbox, "_leftTextbox");
            this._leftTextbox.Name = "_leftTextbox";
            // 
            // _leftLabel
            // 
            resources.ApplyResources(this._leftLabel, "_leftLabel");
            this._leftLabel.Name = "_leftLabel";
            this._leftLabel.UseCompatibleTextRendering = true;
            // 
            // _topLabel
            // 
            resources.ApplyResources(this._topLabel, "_topLabel");
            this._topLabel.Name = "_topLabel";
            this._topLabel.UseCompatibleTextRendering = true;
            // 
            // _topTextbox
            // 
            resources.ApplyResources(this._topTextbox, "_topTextbox");
            this._topTextbox.Name = "_topTextbox";
            // 
            // _winLocationCheckbox
            // 
            resources.ApplyResources(this._winLocationCheckbox, "_winLocationCheckbox");
            this.tableLayoutPanel1.SetColumnSpan(this._winLocationCheckbox, 4);
            this._winLocationCheckbox.Name = "_winLocationCheckbox";
            this._winLocationCheckbox.UseCompatibleTextRendering = true;
            this._winLocationCheckbox.CheckedChanged += new System.EventHandler(this._winLocationCheckbox_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this._widthLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._widthTextBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._heightLabel, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this._winLocationCheckbox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._leftTextbox, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this._leftLabel, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this._topTextbox, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this._heightTextbox, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this._topLabel, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.IDOK, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.IDCancel, 1, 0);
            this.tableLayoutPanel2.MinimumSize = new System.Drawing.Size(200, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // _windowStyleCombo
            // 
            this._windowStyleCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._windowStyleCombo.FormattingEnabled = true;
            resources.ApplyResources(this._windowStyleCombo, "_windowStyleCombo");
            this._windowStyleCombo.Name = "_windowStyleCombo";
            // 
            // _windowStyleLabel
            // 
            resources.ApplyResources(this._windowStyleLabel, "_windowStyleLabel");
            this._windowStyleLabel.Name = "_windowStyleLabel";
            // 
            // OutOfBrowserSettingsDlg
            // 
            this.AcceptButton = this.IDOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.IDCancel;
            this.Controls.Add(this._windowStyleLabel);
            this.Controls.Add(this._windowStyleCombo);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this._requireElevationCheckbox);
            this.Controls.Add(this._installMenuCheckBox);
            this.Controls.Add(this._gpuAccelCheckBox);
            this.Controls.Add(this._128x128IconBrowseButton);
            this.Controls.Add(this._48x48IconBrowseButton);
            this.Controls.Add(this._32x32IconBrowseButton);
            this.Controls.Add(this._16x16BrowseButton);
            this.Controls.Add(this._128x128IconTextBox);
            this.Controls.Add(this._128x128IconLabel);
            this.Controls.Add(this._48x48IconTextBox);
            this.Controls.Add(this._48x48IconLabel);
            this.Controls.Add(this._32x32IconTextBox);
            this.Controls.Add(this._32x32IconLabel);
            this.Controls.Add(this._16x16IconTextBox);
            this.Controls.Add(this._16x16IconLabel);
            this.Controls.Add(this._downloadDescTextBox);
            this.Controls.Add(this._dowloadDescLabel);
            this.Controls.Add(this._shortcutNameTextBox);
            this.Controls.Add(this._shortcutNameLabel);
            this.Controls.Add(this._windowTitleTextBox);
            this.Controls.Add(this._windowTitleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutOfBrowserSettingsDlg";
            this.Load += new System.EventHandler(this.OutOfBrowserSettingsDlg_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
