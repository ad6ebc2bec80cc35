/*
 * Drives Silverlight project creation from a Visual Studio template through the IWizard interface.
 * RunStarted reads template tokens, checks that the runtime, SDK, client libraries and IDE support
 * exist for the chosen version, may show the project dialog, and rewrites $targetframeworkversion$
 * in the replacements dictionary. The dialog's answers are kept in instance fields.
 * ProjectFinishedGenerating then records the generated project and its hierarchy, and RunFinished
 * uses them to create or link a web project and open the start file. The host must call these
 * three in that order, since each reads fields the earlier one filled, and every failed check
 * throws a COMException with E_ABORT to cancel creation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.VisualStudio.Threading;

using EnvDTE;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// This class implements the Wizard interface that supports making the initial Silverlight project actually run.
    /// </summary>
    internal class SilverlightProjectTemplateWizard : IWizard
    {
        /// <summary>
        /// HRESULT used to cancel creation whenever the user dismisses the dialog or a check fails;
        /// RunFinished also tolerates it from AddFromTemplate instead of reporting it.
        /// </summary>
        private const int E_ABORT = unchecked((int)0x80004004);

        /// <summary>
        /// Built in RunStarted only when the automation object exposes the OLE service provider;
        /// every later service lookup, in all three wizard stages, goes through it.
        /// </summary>
        private ServiceProvider _serviceProvider = null;
        /// <summary>
        /// Set in ProjectFinishedGenerating; while it is null, RunFinished skips both the web
        /// project step and opening the start file.
        /// </summary>
        private Project _project = null;
        /// <summary>
        /// Hierarchy of the generated project, found by unique name;
        /// LinkSilverlightProjectToWebAsync casts it to the Silverlight project interface before
        /// handing it to the web project.
        /// </summary>
        private IVsHierarchy _silverHier = null;
        /// <summary>
        /// Wrapper resolved from _silverHier; its base project factory GUID selects the project
        /// language, and it later receives the linked server project file.
        /// </summary>
        private SLProject _slProject = null;
        /// <summary>
        /// Item name read from the SLPageToOpen token; RunFinished opens it in the text editor only
        /// when it is non-empty and found among the project's items.
        /// </summary>
        private string _fileToOpen;
        /// <summary>
        /// Automation root taken from RunStarted; RunFinished uses its Solution to add the web
        /// project from a template and to set the startup project.
        /// </summary>
        private DTE _dte = null;
        /// <summary>
        /// Minimum version passed to the first install check and to the dialog; it ends up as 5.0
        /// whatever the template's MinSilverlightVersion token says.
        /// </summary>
        private string _minSLVersion;
        /// <summary>
        /// The template's own $targetframeworkversion$ value, saved before that key is replaced
        /// with the Silverlight version, and later passed to the web project template.
        /// </summary>
        private string _dotNetFrameworkVersion;

        // If this is set, it means that the caller will not show any UI and just select the option and framework moniker to use.
        // This is useful for scenarios where the caller does not show the wizard (it uses the project factory directly).
        private static bool _suppressUI = false;
        /// <summary>
        /// As a static field it keeps its value across wizard runs in the process until
        /// ClearSuppressUIWizardData empties it; the dialog path also overwrites it with the user's
        /// chosen moniker.
        /// </summary>
        private static string _targetFrameworkMoniker;

        /// <summary>
        /// Name of the web project to create, used both as the folder name beside the Silverlight
        /// project and as the new project's name.
        /// </summary>
        private string _webName;
        /// <summary>
        /// Web templates offered by the dialog; RunFinished reads them only for the AddNewWeb
        /// option.
        /// </summary>
        private SupportedWebData _selectedWebData;
        /// <summary>
        /// These four flags come from the dialog, except that AddNewWeb forces debugging, test page
        /// and start page on; they reach LinkSilverlightProjectToWebAsync unchanged.
        /// </summary>
        private bool _enableSLDebugging;
        private bool _createTestPage;
        private bool _makeStartPage;
        private bool _useCfgSpecificFolders;
        private bool _enableServerProjectLink;     // set to true, if the server project should be linked to the Silverlight project

        private IVsHierarchy _webHierToLinkTo;     // != null if caller wants this Silverlight project to talk to an existing web project

        /// <summary>
        /// Picks RunFinished's branch: AddNewWeb creates and links a new web project,
        /// LinkToExistingWeb links _webHierToLinkTo, and any other value, such as DynamicTestPage,
        /// skips web work.
        /// </summary>
        private SilverlightProjWizDlg.TestPageOption _testPageOption;

        /// <summary>
        /// Static, so the preset applies to every later wizard instance; RunStarted skips the
        /// dialog only when the moniker given here is also non-empty.
        /// </summary>
        public static void SetSuppressUIWizardData(string targetFrameworkMoniker)
        {
            _suppressUI = true;
            _targetFrameworkMoniker = targetFrameworkMoniker;
        }

        /// <summary>
        /// The moniker becomes empty rather than null; RunStarted tests it with IsNullOrEmpty, so
        /// both mean no preset.
        /// </summary>
        public static void ClearSuppressUIWizardData()
        {
            _suppressUI = false;
            _targetFrameworkMoniker = string.Empty;
        }

        #region IWizard methods

        /// <summary>
        /// Must be entered on the UI thread and blocks it through JoinableTaskFactory.Run until
        /// validation and the dialog finish; a COMException thrown inside reaches the caller and
        /// stops project creation.
        /// </summary>
        void IWizard.RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(IWizard.RunStarted));
            ThreadHelper.JoinableTaskFactory.Run(
                async () =>
                    {
                        // Keeps every awaited continuation inside the delegate on the UI thread,
                        // which the shell services and the dialog rely on.
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                        // Either cast yields null when the object lacks that interface; without
                        // the OLE provider, _serviceProvider stays null for every later lookup.
                        _dte = automationObject as DTE;
                        IOleServiceProvider oleProvider = automationObject as IOleServiceProvider;
                        if (oleProvider != null)
                        {
                            _serviceProvider = new ServiceProvider(oleProvider);
                        }

                        // Asks the shell to load the package by its GUID so SLPackage.Package is
                        // populated before the checks below call into it.
                        if (SLPackage.Package == null)
                        {
                            // We make sure that the SilverlightProject has been loaded before we check this again.
                            var shell = await SLUtil.GetServiceAsync<IVsShell>(_serviceProvider);
                            var slPackageGuid = typeof(SLPackage).GUID;
                            IVsPackage slPackage;
                            shell.LoadPackage(ref slPackageGuid, out slPackage);
                        }

                        // get the execution file
                        replacementsDictionary.TryGetValue("SLPageToOpen", out _fileToOpen);

                        // get the min version of SL from the wizard framework
                        var minVerDefined =
                            replacementsDictionary.TryGetValue("MinSilverlightVersion", out _minSLVersion);

                        // The value read above is replaced here; only minVerDefined survives, and
                        // it selects the template-specific message wording in the install check
                        // that follows.
                        _minSLVersion = "5.0"; // Always require Silverlight 5

                        // check if Silverlight is installed with MinSLVersion
                        await ValidateSilverlightAndSDKInstalledAsync(_minSLVersion, minVerDefined);

                        // The locale comes back as a decimal LCID string and is mapped to a
                        // culture name for $supported_culture$, for example 1041 gives ja and 3082
                        // gives es; any unlisted LCID leaves the value empty.
                        var uiLocString = await SLUtil.GetUILocaleAsync(_serviceProvider);

                        var supportedCulture = "";
                        if (uiLocString == "1041")
                        {
                            supportedCulture = "ja";
                        }
                        else if (uiLocString == "1042")
                        {
                            supportedCulture = "ko";
                        }
                        else if (uiLocString == "2052")
                        {
                            supportedCulture = "zh-Hans";
                        }
                        else if (uiLocString == "1028")
                        {
                            supportedCulture = "zh-Hant";
                        }
                        else if (uiLocString == "1036")
                        {
                            supportedCulture = "fr";
                        }
                        else if (uiLocString == "1031")
                        {
                            supportedCulture = "de";
                        }
                        else if (uiLocString == "1040")
                        {
                            supportedCulture = "it";
                        }
                        else if (uiLocString == "3082")
                        {
                            supportedCulture = "es";
                        }
                        else if (uiLocString == "1049")
                        {
                            supportedCulture = "ru";
                        }
                        else if (uiLocString == "1046")
                        {
                            supportedCulture = "pt-BR";
                        }

                        // Dictionary.Add throws on a duplicate key, so a template that already
                        // defines $supported_culture$ would fail here.
                        replacementsDictionary.Add("$supported_culture$", supportedCulture);

                        string projectName;
                        // A missing token leaves projectName null; it is only handed to the
                        // dialog.
                        replacementsDictionary.TryGetValue("$projectname$", out projectName);

                        // get the exclusiveProject setting
                        string exclusiveProject;
                        replacementsDictionary.TryGetValue("$exclusiveproject$", out exclusiveProject);

                        // True when the token is missing or is anything other than "True"
                        // (case-insensitive), that is, when the project is not created in a
                        // solution of its own; the dialog then lists the solution's web projects.
                        bool addingToSolution = (exclusiveProject == null || string.Compare(exclusiveProject, "True", true) != 0);

                        string slVersion;
                        // Null when the token is absent; together with $hostinwebsite$ it decides
                        // whether the dialog can be skipped.
                        replacementsDictionary.TryGetValue("$silverlightversion$", out slVersion);

                        string createInWebsite;
                        replacementsDictionary.TryGetValue("$hostinwebsite$", out createInWebsite);

                        // Preset path: no dialog, a dynamic test page, and the version formatted
                        // from the moniker's version; an empty result falls back to 3.0, while the
                        // dialog path below falls back to 5.0.
                        if (_suppressUI && !string.IsNullOrEmpty(_targetFrameworkMoniker))
                        {
                            _testPageOption = SilverlightProjWizDlg.TestPageOption.DynamicTestPage;
                            slVersion = SLUtil.TargetFrameworkVersionToString(new System.Runtime.Versioning.FrameworkName(_targetFrameworkMoniker).Version, false);

                            if (string.IsNullOrEmpty(slVersion))
                            {
                                slVersion = "3.0";
                            }
                        }
                        else
                        {
                            // For compatibility, if the version is defined and hostinwebsite is false,
                            // just build the test page without showing the dialog.
                            if (string.Equals(createInWebsite, "false", StringComparison.OrdinalIgnoreCase) && slVersion != null)
                            {
                                // Reached only when $hostinwebsite$ is false in any case and the
                                // template gives a version; RunFinished then creates or links no
                                // web project.
                                _testPageOption = SilverlightProjWizDlg.TestPageOption.DynamicTestPage;
                            }
                            else
                            {
                                // show wizard and then continue to generate the projects
                                using (DialogParentWindow slParentWin = new DialogParentWindow(IntPtr.Zero, true, _serviceProvider))
                                {
                                    // Any dialog result other than OK cancels creation with
                                    // E_ABORT, the same code the failed checks use.
                                    using (SilverlightProjWizDlg slDialog = new SilverlightProjWizDlg(projectName, addingToSolution, _serviceProvider, _minSLVersion))
                                    {
                                        if (slDialog.ShowDialog(slParentWin) != DialogResult.OK)
                                        {
                                            throw new COMException(SR.GetString("Project_UserCancel"), E_ABORT);
                                        }

                                        // Every answer is copied into fields before the dialog is
                                        // disposed, because RunFinished reads them after this
                                        // method has returned.
                                        _webName = slDialog.WebName;
                                        _selectedWebData = slDialog.SelectedWebData; // May not be valid to use if the user is linking to an existing project.
                                        _webHierToLinkTo = slDialog.HierarchyToLinkTo;
                                        _testPageOption = slDialog.SelectedOption;
                                        _useCfgSpecificFolders = slDialog.ConfigSpecificFolders;
                                        _targetFrameworkMoniker = slDialog.TargetFrameworkMoniker;
                                        _enableServerProjectLink = slDialog.EnableServerProjectLink;

                                        // Do some normalization here
                                        if (_testPageOption == SilverlightProjWizDlg.TestPageOption.AddNewWeb)
                                        {
                                            // A new web project always gets debugging, a test page
                                            // and a start page, whatever the dialog's check boxes
                                            // say.
                                            _enableSLDebugging = true;
                                            _createTestPage = true;
                                            _makeStartPage = true;
                                        }
                                        else
                                        {
                                            _enableSLDebugging = slDialog.EnableSilverlightDebugging;
                                            _createTestPage = slDialog.CreateTestPage;
                                            _makeStartPage = slDialog.MakeStartPage;
                                        }

                                        // Now make some decisions about which version of Silverlight to use for the template
                                        slVersion = SLUtil.TargetFrameworkVersionToString(new System.Runtime.Versioning.FrameworkName(_targetFrameworkMoniker).Version, false);
                                        // From here the user's moniker, not the template token,
                                        // decides the version; an empty formatted result falls
                                        // back to 5.0.
                                        if (string.IsNullOrEmpty(slVersion))
                                        {
                                            slVersion = "5.0";
                                        }
                                    }
                                }
                            }
                        }

                        // check if Silverlight is installed with selected version
                        await ValidateSilverlightAndSDKInstalledAsync(slVersion, false);

                        // Check if the client libraries for the selected target framework are available
                        await ValidateClientLibsInstalledAsync(slVersion);

                        // Check if VisualStudio supports (or has patches installed) for the target version
                        await ValidateVSSupportsVersionAsync(slVersion);

                        // Fix up the value of TargetFrameworkVersion, based on version
                        string templateFrameworkVersion;
                        // The three checks above run on the final slVersion in the order install,
                        // client libraries, IDE support. The template's original value is then
                        // saved for the web template, and Remove comes before Add to avoid the
                        // duplicate-key exception.
                        if (replacementsDictionary.TryGetValue("$targetframeworkversion$", out templateFrameworkVersion))
                        {
                            _dotNetFrameworkVersion = templateFrameworkVersion;
                            replacementsDictionary.Remove("$targetframeworkversion$");
                        }
                        // Added whether or not the token existed, so every template file sees the
                        // chosen Silverlight version.
                        replacementsDictionary.Add("$targetframeworkversion$", slVersion);
                    });
        }

        /// <summary>
        /// Checks that current version of VS supports the version (or has required patches for support)
        /// </summary>
        /// <param name="version"></param>
        public static async System.Threading.Tasks.Task ValidateVSSupportsVersionAsync(string version)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // On an unsupported version a download dialog is shown and creation is then cancelled
            // with E_ABORT, whatever the user clicks.
            if (!await SLPackage.VSSupportsSLVersionAsync(version))
            {
                // Takes the first character after an optional v or V: both v5.0 and 5.0 give 5;
                // only that single character goes into the message.
                char versionchar = version[0] == 'v' || version[0] == 'V' ? version[1] : version[0];
                string productName = await SLPackage.Package.GetProductNameAsync();
                FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_VSPatchForSLNotInstalled_Templ",
                    productName, versionchar),
                                                "http://go.microsoft.com/fwlink/?LinkId=168436",
                                                SR.GetString("Project_DownloadVSPatchLabel"),
                                                null);
                throw new COMException(SR.GetString("Project_UserCancel"), E_ABORT);
            }
        }

        /// <summary>
        /// Checks if Silverlight is installed. Shows download dialog if not installed.
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task ValidateSilverlightAndSDKInstalledAsync(string version, bool templVersionSpecified)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // Normalizes to a leading v before the package queries, so 5.0 becomes v5.0 while V5.0
            // is left as it is.
            if (!version.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                version = "v" + version;
            }

            // Two runtime facts choose the message: whether a developer runtime is present, and
            // whether a runtime at or above the version is.
            bool slRuntimeInstalled = SLPackage.IsSilverlightDeveloperRuntimeInstalled();
            bool haveNewerSLVersion = SLPackage.IsSLRuntimeOrNewerInstalled(version);

            // Framework missing: every branch shows a message and then throws. Framework present
            // but runtime absent or too old: a runtime-only message, then throw. Otherwise the
            // method returns without any UI.
            if (!await SLPackage.Package.IsSLFrameworkOrNewerInstalledAsync(version))
            {
                // No frameworks at all: runtime plus SDK downloads are offered when either runtime
                // test fails, otherwise only the SDK; templVersionSpecified plays no part in this
                // branch.
                if ((await SLPackage.Package.GetInstalledSLFrameworksAsync(false)).Count == 0)
                {
                    // When SL is not installed, and no redist installed at all
                    if (!slRuntimeInstalled || !haveNewerSLVersion)
                    {
                        // No RunTime and/or newer Redist.
                        if (!Environment.Is64BitOperatingSystem)
                        {
                            // The runtime download is chosen by operating system bitness and
                            // labelled x86 or x64; the SDK download is the same in both cases.
                            FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeSDKNotInstalled", "5"),
                                                           "http://go.microsoft.com/fwlink/?LinkId=229323",
                                                           SR.GetString("Project_DownloadRuntimeLabel", "x86"),
                                                           "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                           SR.GetString("Project_DownloadSDKLabel"),
                                                           null);
                        }
                        else
                        {
                            FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeSDKNotInstalled", "5"),
                                                           "http://go.microsoft.com/fwlink/?LinkId=229324",
                                                           SR.GetString("Project_DownloadRuntimeLabel", "x64"),
                                                           "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                           SR.GetString("Project_DownloadSDKLabel"),
                                                           null);
                        }
                    }
                    else
                    {
                        FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightSDKNotInstalled", "5"),
                                                       "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                       SR.GetString("Project_DownloadSDKLabel"),
                                                       null);
                    }
                }
                else
                {
                    // When a slightly lower (N-1) SL is installed, and whether VSLED is installed or not
                    if (!slRuntimeInstalled || !haveNewerSLVersion)
                    {
                        // Some older framework exists: the _Templ message strings are used when
                        // the template supplied a minimum version, with the same bitness choice
                        // for the runtime download.
                        if (templVersionSpecified)
                        {
                            // No RunTime and/or newer Redist.
                            if (!Environment.Is64BitOperatingSystem)
                            {
                                FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeSDKNotInstalled_Templ", "5"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229323",
                                                               SR.GetString("Project_DownloadRuntimeLabel", "x86"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                               SR.GetString("Project_DownloadSDKLabel"),
                                                               null);
                            }
                            else
                            {
                                FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeSDKNotInstalled_Templ", "5"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229324",
                                                               SR.GetString("Project_DownloadRuntimeLabel", "x64"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                               SR.GetString("Project_DownloadSDKLabel"),
                                                               null);
                            }
                        }
                        else
                        {
                            if (!Environment.Is64BitOperatingSystem)
                            {
                                FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeSDKNotInstalled", "5"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229323",
                                                               SR.GetString("Project_DownloadRuntimeLabel", "x86"),
                                                                "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                               SR.GetString("Project_DownloadSDKLabel"),
                                                               null);
                            }
                            else
                            {
                                FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeSDKNotInstalled", "5"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229324",
                                                               SR.GetString("Project_DownloadRuntimeLabel", "x64"),
                                                               "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                               SR.GetString("Project_DownloadSDKLabel"),
                                                               null);
                            }
                        }
                    }
                    else
                    {
                        // The runtime is fine but the framework is too old, so only the SDK
                        // download is offered, worded by templVersionSpecified.
                        if (templVersionSpecified)
                        {
                            FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightSDKNotInstalled_Templ", "5"),
                                                           "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                           SR.GetString("Project_DownloadSDKLabel"),
                                                           null);
                        }
                        else
                        {
                            FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightSDKNotInstalled", "5"),
                                                           "http://go.microsoft.com/fwlink/?LinkId=229326",
                                                           SR.GetString("Project_DownloadSDKLabel"),
                                                           null);
                        }
                    }
                }
                // Every branch inside the framework-missing case ends here, so creation is
                // cancelled even after the user follows a download link.
                throw new COMException(SR.GetString("Project_UserCancel"), E_ABORT);
            }
            else if (!slRuntimeInstalled || !haveNewerSLVersion)
            {
                // The framework is installed but the runtime is absent or too old: a runtime-only
                // download, chosen by bitness and worded by templVersionSpecified, followed by
                // cancellation.
                if (templVersionSpecified)
                {
                    if (!Environment.Is64BitOperatingSystem)
                    {
                        FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeNotInstalled_Templ"),
                                                       "http://go.microsoft.com/fwlink/?LinkId=229323",
                                                       SR.GetString("Project_DownloadRuntimeLabel", "x86"),
                                                       null);
                    }
                    else
                    {
                        FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeNotInstalled_Templ"),
                                                       "http://go.microsoft.com/fwlink/?LinkId=229324",
                                                       SR.GetString("Project_DownloadRuntimeLabel", "x64"),
                                                       null);
                    }
                }
                else
                {
                    if (!Environment.Is64BitOperatingSystem)
                    {
                        FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeNotInstalled"),
                                                       "http://go.microsoft.com/fwlink/?LinkId=229323",
                                                       SR.GetString("Project_DownloadRuntimeLabel", "x86"),
                                                       null);
                    }
                    else
                    {
                        FwlinkMessageDlg.ShowFwlinkDlg(SR.GetString("Project_SilverlightRuntimeNotInstalled"),
                                                       "http://go.microsoft.com/fwlink/?LinkId=229324",
                                                       SR.GetString("Project_DownloadRuntimeLabel", "x64"),
                                                       null);
                    }
                }
                throw new COMException(SR.GetString("Project_UserCancel"), E_ABORT);
            }
        }

        /// <summary>
        /// Does not switch threads itself; RunStarted calls it already on the UI thread. Creation
        /// is cancelled unless the SDK library folder for the version contains System.Xml.Linq.dll,
        /// which serves as the probe for the client libraries.
        /// </summary>
        public static async System.Threading.Tasks.Task ValidateClientLibsInstalledAsync(string version)
        {
            // Same v prefix normalization as the install check, so 5.0 and v5.0 look up the same
            // library path.
            if (!version.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                version = "v" + version;
            }

            // If the client libraries are not found, don't let the user create the project.
            string path = SLPackage.GetSilverlightSDKLibraryPath(version);
            // A null or empty path short-circuits before Path.Combine and File.Exists are reached.
            if (string.IsNullOrEmpty(path) || !File.Exists(Path.Combine(path, "System.Xml.Linq.dll")))
            {
                await SLUtil.ShowMessageBoxAsync(SR.GetString("Project_SilverlightSDKLibsNotInstalled", version), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                throw new COMException(SR.GetString("Project_UserCancel"), E_ABORT);
            }
        }

        /// <summary>
        /// No per-file work is done; item filtering is left to ShouldAddProjectItem.
        /// </summary>
        void IWizard.BeforeOpeningFile(ProjectItem projectItem)
        {
        }

        /// <summary>
        /// Runs between RunStarted and RunFinished: caches the generated project and resolves its
        /// hierarchy from the solution by unique name, for the linking code to use later.
        /// </summary>
        void IWizard.ProjectFinishedGenerating(Project project)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(IWizard.ProjectFinishedGenerating));
            ThreadHelper.JoinableTaskFactory.Run(
                async () =>
                    {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        _project = project;

                        (await SLUtil.GetServiceAsync<
                             IVsSolution>(_serviceProvider)).GetProjectOfUniqueName(_project.UniqueName, out _silverHier);
                        // The wrapper later supplies the factory GUID for language lookup and
                        // receives the linked server project file.
                        _slProject = SLProject.GetProjectFromIVsHierarchy(_silverHier);
                    });
        }

        void IWizard.ProjectItemFinishedGenerating(ProjectItem projectItem)
        {
        }

        /// <summary>
        /// Creates or links the web project as _testPageOption says, then opens the SLPageToOpen
        /// item. Errors in the web step are shown in a message box and do not stop the file from
        /// opening.
        /// </summary>
        void IWizard.RunFinished()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(IWizard.RunFinished));
            ThreadHelper.JoinableTaskFactory.Run(
               async () =>
                   {
                       // Make sure that we switch to UI thread, since we may be calling services that require it.
                       await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                       if (_project != null)
                       {
                           switch (_testPageOption)
                           {
                               case SilverlightProjWizDlg.TestPageOption.AddNewWeb:
                                   try
                                   {
                                       // The Silverlight project's language selects the web
                                       // template entry whose ASP.NET language matches, ignoring
                                       // case; with no match, the first entry is used.
                                       InstalledSLProjectLangInfo prjLangInfo = await SLPackage.Package.GetSilverlightProjectLanguageInfoAsync(_slProject.BaseProjectFactoryGuid);
                                       var supportedDataEntry = _selectedWebData.Entries.Find(item => string.Compare(item.aspnetLanguage, prjLangInfo.aspnetLanguage, StringComparison.OrdinalIgnoreCase) == 0) ??
                                           _selectedWebData.Entries[0];

                                       // Two GetDirectoryName calls climb from the project file to
                                       // the folder holding the project folder, so
                                       // Sol\App\App.csproj gives Sol; combined with a web name
                                       // App.Web this yields Sol\App.Web, a sibling folder.
                                       string dirToPlaceWebSiteIn = Path.GetDirectoryName(Path.GetDirectoryName(_project.FileName));

                                       dirToPlaceWebSiteIn = Path.Combine(dirToPlaceWebSiteIn, _webName);

                                       try
                                       {
                                           // Appends a token override to the template path so the
                                           // web project keeps the template's original framework
                                           // version, as in
                                           // W.vstemplate|$targetframeworkversion$=4.0; a null
                                           // saved version formats as empty.
                                           string extendedPath = string.Format(supportedDataEntry.projectTemplatePath + "|$targetframeworkversion$={0}", _dotNetFrameworkVersion);
                                           _dte.Solution.AddFromTemplate(extendedPath, dirToPlaceWebSiteIn, _webName, false);
                                       }
                                       catch (COMException comExcep)
                                       {
                                           // revert to original behavior when Web App is already installed.
                                           if (comExcep.ErrorCode != E_ABORT &&
                                               VSConstants.OLE_E_PROMPTSAVECANCELLED != comExcep.ErrorCode &&
                                               unchecked((int)0x80041FFF) != comExcep.ErrorCode)
                                           {
                                               // Cancellation, the prompt-save-cancelled code and
                                               // the one other listed code are tolerated so the
                                               // project lookup below still runs; any other COM
                                               // error goes to the outer catch.
                                               throw;
                                           }
                                       }

                                       // The web project is found by folder and name rather than
                                       // from AddFromTemplate's return value, so the
                                       // tolerated-error path can still pick up a project in that
                                       // folder.
                                       Project webProject = await SLPackage.GetMatchingProjectAsync(
                                           _serviceProvider,
                                           dirToPlaceWebSiteIn,
                                           _webName);

                                       if (webProject != null)
                                       {
                                           // The new web project becomes the solution's startup
                                           // project before it is linked.
                                           _dte.Solution.SolutionBuild.StartupProjects = webProject.UniqueName;

                                           // now after created, extend referening ASP.NET Website to talk to Silverlight App.
                                           IVsHierarchy hier;
                                           (await SLUtil.GetServiceAsync<IVsSolution>(_serviceProvider)).GetProjectOfUniqueName(
                                               webProject.UniqueName,
                                               out hier);

                                           // Linking uses the flags that AddNewWeb forced on in
                                           // RunStarted.
                                           if (hier != null)
                                           {
                                               await LinkSilverlightProjectToWebAsync(
                                                   hier,
                                                   _enableSLDebugging,
                                                   _createTestPage,
                                                   _makeStartPage,
                                                   _useCfgSpecificFolders,
                                                   _enableServerProjectLink);
                                           }
                                       }
                                   }
                                   catch (Exception exception)
                                   {
                                       await SLUtil.ShowMessageBoxAsync(exception.Message);
                                   }

                                   break;

                               // _webHierToLinkTo came from the dialog; exceptions from linking
                               // are shown rather than rethrown, so the wizard still goes on to
                               // open the start file.
                               case SilverlightProjWizDlg.TestPageOption.LinkToExistingWeb:

                                    try
                                    {
                                        await LinkSilverlightProjectToWebAsync(
                                            _webHierToLinkTo,
                                            _enableSLDebugging,
                                            _createTestPage,
                                            _makeStartPage,
                                            _useCfgSpecificFolders,
                                            _enableServerProjectLink);
                                    }
                                    catch (Exception exception)
                                    {
                                        await SLUtil.ShowMessageBoxAsync(exception.Message);
                                    }

                                    break;
                           }
                       }

                       // Reached for every test page option, including DynamicTestPage, where no
                       // web step ran.
                       IVsUIShellOpenDocument uiShellOpenDocument = await SLUtil.GetServiceAsync<IVsUIShellOpenDocument>(_serviceProvider);
                       if (_project != null && uiShellOpenDocument != null && !string.IsNullOrEmpty(_fileToOpen))
                       {
                           // Looks up the item by the token's name among the project's top-level
                           // items.
                           ProjectItem projItem = _project.ProjectItems.Item(_fileToOpen);
                           if (projItem != null)
                           {
                               // Guid.Empty specifies the standard text editor.
                               Guid editorId = Guid.Empty;
                               IOleServiceProvider sp;
                               IVsUIHierarchy uiHierarchy;
                               uint docItemId;
                               IVsWindowFrame frame;
                               // get_FileNames(1) gives the item's first file path; the frame is
                               // shown only when the open succeeds and returns a frame.
                               if (NativeMethods.Succeeded(uiShellOpenDocument.OpenDocumentViaProject(projItem.get_FileNames((short)1), ref editorId, out sp, out uiHierarchy, out docItemId, out frame)) &&
                                   frame != null)
                               {
                                   frame.Show();
                               }
                           }
                       }
                   });
        }

        /// <summary>
        /// Every item in the template is added.
        /// </summary>
        bool IWizard.ShouldAddProjectItem(string filePath)
        {
            return true;
        }

        #endregion IWizard methods

        /// <summary>
        /// Only a web hierarchy that implements the Silverlight consumer interface is linked; any
        /// other web project is left untouched and no error is raised.
        /// </summary>
        private async System.Threading.Tasks.Task LinkSilverlightProjectToWebAsync(
            IVsHierarchy webHier,
            bool enableSilverlightDebugging,
            bool createTestPage,
            bool makeStartPage,
            bool useCfgSpecificFolders,
            bool enableServerProjectLink)
        {
            // Make sure that we switch to UI thread, since we may be calling services that require it.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            if (webHier is Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProjectConsumer)
            {
                // Captured before linking so its project file can be recorded as the linked server
                // project at the end.
                var hierarchyItem = new VsHierarchyItem(webHier);

                var solution = await SLUtil.GetServiceAsync<IVsSolution>(_serviceProvider);
                // The cast yields null when the generated hierarchy lacks the interface, and that
                // value is passed on unchanged to the link and test page calls.
                Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProject silverlightProject = _silverHier as Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProject;
                (webHier as Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProjectConsumer).LinkToSilverlightProject(
                    "ClientBin",
                    enableSilverlightDebugging,
                    useCfgSpecificFolders,
                    silverlightProject);

                // The test page targets the same ClientBin folder named in the link call, with the
                // page language taken from the project and defaulting to C# when unknown.
                if (createTestPage)
                {
                    var projLangInfo = await SLPackage.Package.GetSilverlightProjectLanguageInfoAsync(_slProject.BaseProjectFactoryGuid);
                    string languageValue
                        = (projLangInfo == null || string.IsNullOrEmpty(projLangInfo.aspnetLanguage)) ? "C#" : projLangInfo.aspnetLanguage;

                    await SLPackage.Package.AddTestPageToProjectAsync(
                        webHier,
                        "ClientBin",
                        languageValue,
                        silverlightProject,
                        makeStartPage,
                        useCfgSpecificFolders);
                }

                // The web project file is stored on the Silverlight project first and the
                // notification follows, so the notification sees the new link.
                if (enableServerProjectLink)
                {
                    _slProject.LinkedServerProject = hierarchyItem.ProjectFile;
                    await _slProject.RiaServicesLinkAddedAsync();
                }
            }
        }
    }
}
