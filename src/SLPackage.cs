using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;
using Microsoft.Win32;
using Task = System.Threading.Tasks.Task;
using Tasks = System.Threading.Tasks;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// The package that the IDE loads. It registers the three project factories and keeps the
    /// answers about the installed runtime, SDK and tools, read from the registry keys of
    /// Constants. The registration attributes are written under the IDE's registry root when the
    /// package is installed; SLProjectFactory.GetLanguage*Async read them back.
    /// </summary>
    [Guid(PackageGuidString)]
    [ProvideDebugEngine("Silverlight", "{032F4B8C-7045-4B24-ACCF-D08C9DA108FE}")]
    // The language GUIDs are written in the braced lower-case form of SLProject.BaseProjectFactoryGuid,
    // because that string is the value name looked up under LanguageTemplates.
    [ProvideLanguageTemplates("{A1591282-1198-4647-A2B1-27E5FF5F6F3B}", "{fae04ec0-301f-11d3-bf4b-00c04f79efbc}", "{66E200F7-60E8-4616-90F5-E52B2F2F8298}",
        "Silverlight C# Project", "CSharp", CSharpPackageGuidString, "Silverlight", "C#", ".cs", "SilverlightApplication.vstemplate", "C#",
        BasePropertyPagesToRemove, "1", @"CSharp\Silverlight")]
    [ProvideLanguageTemplates("{A1591282-1198-4647-A2B1-27E5FF5F6F3B}", "{f184b08f-c81c-45f6-a57f-5abd9991f28f}", "{D236E6CA-A73B-4ede-86F5-9BC20A84EF90}",
        "Silverlight VB Project", "VisualBasic", VBPackageGuidString, "Silverlight", "VB", ".vb", "SilverlightApplication.vstemplate", "Visual Basic",
        BasePropertyPagesToRemove, "1", @"VisualBasic\Silverlight")]
    public sealed class SLPackage : AsyncPackage
    {
        public const string PackageGuidString = "0F8F3B61-3B4F-4E62-9F19-1E5C3A8D2C47";

        /// <summary>
        /// The packages of the base C# and VB projects; their resources hold the root icons.
        /// </summary>
        internal const string CSharpPackageGuidString = "{4A0B1C52-5E3D-4C7A-8F61-2B9D0E7C1A34}";
        internal const string VBPackageGuidString = "{7C2E4D93-1F6A-4B8E-9D05-3A7F2C6B8E51}";

        /// <summary>
        /// The base project's Debug page, which the flavor's own Debug page replaces.
        /// </summary>
        internal const string BasePropertyPagesToRemove = "{6185191F-1008-4FB2-A715-3A4E4F27E610}";

        // Value names under Constants.SLRuntimeRegKey.
        private const string RuntimeVersionValue = "Version";
        private const string RuntimeInstallPathValue = "InstallPath";

        // Keys under <registry root>\SilverlightProjects in HKLM that list the Add Item filters and
        // the web project types that can host an application.
        private const string PackageSettingsKey = "\\SilverlightProjects";
        private const string FilteredItemTemplateDirsKey = "FilteredItemTemplateDirs";
        private const string FilteredItemTemplatesKey = "FilteredItemTemplates";
        private const string SupportedWebProjectsKey = "SupportedWebProjects";

        private const string IEAppPathRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE";

        /// <summary>
        /// What the project does with a file, by extension.
        /// </summary>
        private static readonly Dictionary<string, ExtInfo> _extensionInfos = new Dictionary<string, ExtInfo>(StringComparer.OrdinalIgnoreCase)
        {
            { ".xaml", ExtInfo.CanHaveCodeBehind | ExtInfo.SupportsDesigner | ExtInfo.SupportsMarkup | ExtInfo.NeedsXamlGenerator |
                       ExtInfo.SupportsExpressionBlend | ExtInfo.WithoutNumericalSuffix },
            { ".htm", ExtInfo.SupportsPreview | ExtInfo.SupportsStartPage },
            { ".html", ExtInfo.SupportsPreview | ExtInfo.SupportsStartPage },
            { ".png", ExtInfo.NeedToBeMarkedResource },
            { ".jpg", ExtInfo.NeedToBeMarkedResource },
            { ".jpeg", ExtInfo.NeedToBeMarkedResource },
            { ".ClientConfig", ExtInfo.NeedToBeMarkedContent },
        };

        private SLProjectFactory _factory;
        private ProjectExtenderProvider _extenderProvider;

        /// <summary>
        /// The loaded package; null until the IDE has initialized it.
        /// </summary>
        public static SLPackage Package { get; private set; }

        #region Loading and services

        /// <summary>
        /// Publishes the package and registers the three project factories.
        /// </summary>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            await base.InitializeAsync(cancellationToken, progress);
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            Package = this;
            _factory = new SLProjectFactory(this);
            RegisterProjectFactory(_factory);
            RegisterProjectFactory(new CSSLProjectFactory(this));
            RegisterProjectFactory(new VBSLProjectFactory(this));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_extenderProvider != null)
                {
                    ThreadHelper.JoinableTaskFactory.Run(async () => await _extenderProvider.UnRegisterExtenderProviderAsync(this));
                    _extenderProvider = null;
                }
                if (Package == this)
                {
                    Package = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the service registered as T, or null.
        /// </summary>
        internal async Tasks.Task<T> GetServiceAsync<T>() where T : class
        {
            return await GetServiceAsync(typeof(T)) as T;
        }

        /// <summary>
        /// Returns the service registered as TService, as TInterface, or null.
        /// </summary>
        internal async Tasks.Task<TInterface> GetServiceAsync<TInterface, TService>() where TInterface : class where TService : class
        {
            return await GetServiceAsync(typeof(TService)) as TInterface;
        }

        /// <summary>
        /// The IDE's registry root (under HKLM for installed data, HKCU for user settings).
        /// </summary>
        internal async Tasks.Task<string> GetRegistryRootAsync()
        {
            return await SLUtil.GetRegistryRootAsync(this);
        }

        /// <summary>
        /// The IDE's name, as its messages show it.
        /// </summary>
        internal async Tasks.Task<string> GetProductNameAsync()
        {
            return await SLUtil.GetVSApplicationNameAsync();
        }

        /// <summary>
        /// Creates and registers the provider of the project and configuration extenders the first
        /// time a project asks; it is unregistered when the package is disposed. A failed
        /// registration is tried again by the next project.
        /// </summary>
        internal async Task RegisterAutomationExtenderAsync(string browseCATID, string automationCATID, string cfgBrowseCATID)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (_extenderProvider == null)
            {
                var provider = new ProjectExtenderProvider(browseCATID, automationCATID, cfgBrowseCATID);
                if (await provider.RegisterExtenderProviderAsync(this))
                {
                    _extenderProvider = provider;
                }
            }
        }

        #endregion

        #region Installed runtime, SDK and tools

        /// <summary>
        /// Reads "5.0", "v5.0" or "5.0.3" as a version.
        /// </summary>
        private static Version ParseSLVersion(string version)
        {
            return SLUtil.TFVtoVersion(SLUtil.StringToTargetFrameworkVersion(version));
        }

        /// <summary>
        /// The SDK registry key of a version: Constants.SDKRootRegKey and the keys derived from it
        /// take the version as "v5.0".
        /// </summary>
        private static string SDKRegKey(string format, string version)
        {
            return string.Format(CultureInfo.InvariantCulture, format, SLUtil.TargetFrameworkVersionToString(ParseSLVersion(version), true));
        }

        /// <summary>
        /// The default value of an HKLM key, or null.
        /// </summary>
        private static string ReadDefaultValue(string keyName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, false))
            {
                return key?.GetValue(null) as string;
            }
        }

        /// <summary>
        /// The installed runtime's version (value "Version" of Constants.SLRuntimeRegKey), or null.
        /// </summary>
        private static Version GetInstalledRuntimeVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.SLRuntimeRegKey, false))
            {
                string version = key?.GetValue(RuntimeVersionValue) as string;
                Version result;
                return Version.TryParse(version, out result) ? result : null;
            }
        }

        /// <summary>
        /// True when the installed runtime is the given version or newer (major and minor compared).
        /// </summary>
        internal static bool IsSLRuntimeOrNewerInstalled(string version)
        {
            Version installed = GetInstalledRuntimeVersion();
            return installed != null && new Version(installed.Major, installed.Minor).CompareTo(ParseSLVersion(version)) >= 0;
        }

        /// <summary>
        /// True when the runtime's debugging component (Constants.SLDeveloperRuntimeRegKey) is
        /// installed.
        /// </summary>
        internal static bool IsSilverlightDeveloperRuntimeInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.SLDeveloperRuntimeRegKey, false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The runtime's install folder (value "InstallPath" of Constants.SLRuntimeRegKey), or the
        /// empty string; is64BitOS tells the caller which Program Files the runtime went to.
        /// </summary>
        internal static string GetSilverlightRuntimeInstallLocation(out bool is64BitOS)
        {
            is64BitOS = Environment.Is64BitOperatingSystem;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.SLRuntimeRegKey, false))
            {
                return key?.GetValue(RuntimeInstallPathValue) as string ?? string.Empty;
            }
        }

        /// <summary>
        /// The folder of the reference assemblies that projects of this version compile against:
        /// the SDK's (default value of Constants.SDKRuntimeInstallPathRegKey), or, when no SDK of this
        /// version is installed, the runtime's own folder, and then isRedist is true.
        /// </summary>
        internal static string GetSilverlightRuntimeSDKInstallLocation(string version, out bool isRedist)
        {
            string path = ReadDefaultValue(SDKRegKey(Constants.SDKRuntimeInstallPathRegKey, version));
            isRedist = string.IsNullOrEmpty(path);
            if (isRedist)
            {
                path = GetSilverlightRuntimeInstallLocation(out bool is64BitOS);
            }
            return path;
        }

        /// <summary>
        /// The folder of the SDK's client libraries of this version (the AssemblyFoldersEx entry of
        /// the SDK), or null.
        /// </summary>
        internal static string GetSilverlightSDKLibraryPath(string version)
        {
            string libraries = ParseSLVersion(version).Major == 2 ? Constants.SDKLibrariesRegKey20 : Constants.SDKLibrariesRegKey;
            return ReadDefaultValue(SDKRegKey(Constants.SDKAssemblyFoldersExRegKey, version) + "\\" + libraries);
        }

        /// <summary>
        /// The SDK's Silverlight.js of this framework (in the folder of Constants.SDKInstallPathRegKey),
        /// or null when there is no framework or no SDK folder.
        /// </summary>
        internal static string GetSilverlightJSFilePath(SilverlightFrameworkInfo framework)
        {
            if (framework == null)
            {
                return null;
            }
            string installPath = ReadDefaultValue(SDKRegKey(Constants.SDKInstallPathRegKey, framework.Version.ToString()));
            return string.IsNullOrEmpty(installPath) ? null : Path.Combine(installPath, "Silverlight.js");
        }

        /// <summary>
        /// True when the IDE has the tools for this version: a designer host is registered for it
        /// under the IDE's registry root (value Constants.SilverlightHostRegKeyValue of
        /// Constants.SilverlightHostRegKey\v5.0).
        /// </summary>
        internal static async Tasks.Task<bool> VSSupportsSLVersionAsync(string version)
        {
            string regRoot = await SLUtil.GetRegistryRootAsync();
            if (string.IsNullOrEmpty(regRoot))
            {
                return false;
            }
            string keyName = regRoot + Constants.SilverlightHostRegKey + "\\" + SLUtil.TargetFrameworkVersionToString(ParseSLVersion(version), true);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, false))
            {
                return !string.IsNullOrEmpty(key?.GetValue(Constants.SilverlightHostRegKeyValue) as string);
            }
        }

        /// <summary>
        /// The installed frameworks, oldest first: each version key under the SDK root whose
        /// reference assemblies folder exists. SupportedByVs is filled only with checkVsSupport.
        /// </summary>
        internal async Tasks.Task<IList<SilverlightFrameworkInfo>> GetInstalledSLFrameworksAsync(bool checkVsSupport)
        {
            var frameworks = new List<SilverlightFrameworkInfo>();
            string[] versionKeys;
            using (RegistryKey sdkRoot = Registry.LocalMachine.OpenSubKey(string.Format(CultureInfo.InvariantCulture, Constants.SDKRootRegKey, string.Empty).TrimEnd('\\'), false))
            {
                versionKeys = sdkRoot?.GetSubKeyNames() ?? new string[0];
            }
            foreach (string versionKey in versionKeys)
            {
                Version version;
                if (!versionKey.StartsWith("v", StringComparison.OrdinalIgnoreCase) || !Version.TryParse(versionKey.Substring(1), out version))
                {
                    continue;
                }
                string referenceAssemblies = ReadDefaultValue(SDKRegKey(Constants.SDKRuntimeInstallPathRegKey, versionKey));
                if (string.IsNullOrEmpty(referenceAssemblies) || !Directory.Exists(referenceAssemblies))
                {
                    continue;
                }
                bool supported = checkVsSupport && await VSSupportsSLVersionAsync(versionKey);
                frameworks.Add(new SilverlightFrameworkInfo(version, supported));
            }
            frameworks.Sort((a, b) => a.Version.CompareTo(b.Version));
            return frameworks;
        }

        /// <summary>
        /// The newest installed framework, or null.
        /// </summary>
        internal async Tasks.Task<SilverlightFrameworkInfo> GetNewestInstalledSLFrameworkAsync()
        {
            return (await GetInstalledSLFrameworksAsync(false)).LastOrDefault();
        }

        /// <summary>
        /// True when a framework of this version or newer is installed.
        /// </summary>
        internal async Tasks.Task<bool> IsSLFrameworkOrNewerInstalledAsync(string version)
        {
            Version wanted = ParseSLVersion(version);
            return (await GetInstalledSLFrameworksAsync(false)).Any(fx => fx.Version.CompareTo(wanted) >= 0);
        }

        /// <summary>
        /// True when RIA Services are installed (Constants.RiaServicesInstallKey).
        /// </summary>
        internal static bool RiaServicesIsInstalled
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.RiaServicesInstallKey, false))
                {
                    return key != null;
                }
            }
        }

        internal static bool SLVersionSupportsFeature(SLFeature feature, string version)
        {
            return SLVersionSupportsFeature(feature, ParseSLVersion(version));
        }

        /// <summary>
        /// The first runtime version of each feature. RIA Services need version 4 and the RIA
        /// Services install, and go up to the version that install names as supported.
        /// </summary>
        internal static bool SLVersionSupportsFeature(SLFeature feature, Version version)
        {
            switch (feature)
            {
                case SLFeature.RIAServices:
                    if (version.Major < 4)
                    {
                        return false;
                    }
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.RiaServicesInstallKey, false))
                    {
                        if (key == null)
                        {
                            return false;
                        }
                        string supported = key.GetValue(Constants.RiaServicesSupportedSLVersionKey) as string;
                        return string.IsNullOrEmpty(supported) || ParseSLVersion(supported).CompareTo(version) >= 0;
                    }
                case SLFeature.OutOfBrowser:
                case SLFeature.PlatformExtensions:
                case SLFeature.OOBEmulation:
                    return version.Major >= 3;
                case SLFeature.ElevatedOutOfBrowser:
                case SLFeature.SignedXapFiles:
                    return version.Major >= 4;
                case SLFeature.InBrowserElevation:
                    return version.Major >= 5;
            }
            return false;
        }

        /// <summary>
        /// True when the installed runtime's launcher can emulate an out-of-browser install.
        /// </summary>
        internal static bool SLVersionSupportsOOBEmulation()
        {
            Version installed = GetInstalledRuntimeVersion();
            return installed != null && SLVersionSupportsFeature(SLFeature.OOBEmulation, installed);
        }

        /// <summary>
        /// The launch path of the design tool (Constants.ExpressionBlendRegkey), or null.
        /// </summary>
        private static string GetBlendLaunchPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.ExpressionBlendRegkey, false))
            {
                return key?.GetValue(Constants.BlendLaunchPathValue) as string;
            }
        }

        internal bool ExpressionBlendIsInstalled()
        {
            string launchPath = GetBlendLaunchPath();
            return !string.IsNullOrEmpty(launchPath) && File.Exists(launchPath);
        }

        /// <summary>
        /// Starts the design tool on the project with the page open (Constants.BlendCmdLineFormat),
        /// or says that it is not installed.
        /// </summary>
        internal void OpenPageInExpressionBlend(string projectFile, string pageRelativePath)
        {
            if (!ExpressionBlendIsInstalled())
            {
                ThreadHelper.JoinableTaskFactory.Run(async () => await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_XBlendNotInstalled)));
                return;
            }
            Process.Start(GetBlendLaunchPath(), string.Format(CultureInfo.InvariantCulture, Constants.BlendCmdLineFormat, projectFile, pageRelativePath));
        }

        /// <summary>
        /// The browser's path from the App Paths entry of iexplore.exe, or null.
        /// </summary>
        internal string GetIEPath()
        {
            return ReadDefaultValue(IEAppPathRegKey);
        }

        #endregion

        #region Projects, files and templates

        /// <summary>
        /// What the project does with a file of this name or extension.
        /// </summary>
        internal ExtInfo GetExtensionInfo(string filename)
        {
            ExtInfo info;
            return _extensionInfos.TryGetValue(Path.GetExtension(filename) ?? string.Empty, out info) ? info : ExtInfo.None;
        }

        /// <summary>
        /// The last part of a Windows or Unix path.
        /// </summary>
        private static string LastPathPart(string path)
        {
            path = path.TrimEnd('\\', '/');
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// True when the HKLM key &lt;registry root&gt;\SilverlightProjects\subKey has a value named
        /// name (case ignored).
        /// </summary>
        private async Tasks.Task<bool> PackageListContainsAsync(string subKey, string name)
        {
            string regRoot = await GetRegistryRootAsync();
            if (string.IsNullOrEmpty(regRoot))
            {
                return false;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regRoot + PackageSettingsKey + "\\" + subKey, false))
            {
                return key != null && key.GetValueNames().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// True when the Add Item dialog must hide this template folder: its name is listed under
        /// SilverlightProjects\FilteredItemTemplateDirs.
        /// </summary>
        internal async Tasks.Task<bool> ItemTemplateDirNeedsFilteringAsync(string templateDir)
        {
            return await PackageListContainsAsync(FilteredItemTemplateDirsKey, LastPathPart(templateDir));
        }

        /// <summary>
        /// True when the Add Item dialog must hide this template for the selected node: its file
        /// name is listed under SilverlightProjects\FilteredItemTemplates\Project, \Folder or \File,
        /// after the kind of the node.
        /// </summary>
        internal async Tasks.Task<bool> ItemTemplateNeedsFilteringAsync(VsHierarchyItem selectedItem, string templateFile)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            string nodeKind = selectedItem.IsRootNode() ? "Project" : selectedItem.IsFolder ? "Folder" : "File";
            return await PackageListContainsAsync(FilteredItemTemplatesKey + "\\" + nodeKind, LastPathPart(templateFile));
        }

        /// <summary>
        /// The web project types that can host an application, by SortIndex: one subkey each under
        /// SilverlightProjects\SupportedWebProjects, with the shown name as default value, the
        /// DWORDs SortIndex and SupportsAspNetIntegration, and one subkey per language holding
        /// ProjectTemplatePath and AspNetLanguage.
        /// </summary>
        internal async Tasks.Task<List<SupportedWebData>> GetSupportedWebInfoAsync()
        {
            var webTypes = new List<SupportedWebData>();
            string regRoot = await GetRegistryRootAsync();
            if (string.IsNullOrEmpty(regRoot))
            {
                return webTypes;
            }
            using (RegistryKey webTypesKey = Registry.LocalMachine.OpenSubKey(regRoot + PackageSettingsKey + "\\" + SupportedWebProjectsKey, false))
            {
                if (webTypesKey == null)
                {
                    return webTypes;
                }
                foreach (string webTypeName in webTypesKey.GetSubKeyNames())
                {
                    using (RegistryKey webTypeKey = webTypesKey.OpenSubKey(webTypeName, false))
                    {
                        var webType = new SupportedWebData(
                            webTypeKey.GetValue(null) as string ?? webTypeName,
                            (uint)Convert.ToInt32(webTypeKey.GetValue("SortIndex", 0), CultureInfo.InvariantCulture),
                            Convert.ToInt32(webTypeKey.GetValue("SupportsAspNetIntegration", 0), CultureInfo.InvariantCulture) != 0);
                        foreach (string entryName in webTypeKey.GetSubKeyNames())
                        {
                            using (RegistryKey entryKey = webTypeKey.OpenSubKey(entryName, false))
                            {
                                webType.Entries.Add(new SupportedWebDataEntry
                                {
                                    projectTemplatePath = entryKey.GetValue("ProjectTemplatePath") as string,
                                    aspnetLanguage = entryKey.GetValue("AspNetLanguage") as string
                                });
                            }
                        }
                        webTypes.Add(webType);
                    }
                }
            }
            webTypes.Sort(SupportedWebData.CompareBySortIndex);
            return webTypes;
        }

        /// <summary>
        /// The languages registered by ProvideLanguageTemplates, keyed by their base project factory
        /// GUID (case ignored).
        /// </summary>
        internal async Tasks.Task<Dictionary<string, InstalledSLProjectLangInfo>> GetAllSLProjectLanguageInfosAsync()
        {
            var infos = new Dictionary<string, InstalledSLProjectLangInfo>(StringComparer.OrdinalIgnoreCase);
            string regRoot = await GetRegistryRootAsync();
            if (string.IsNullOrEmpty(regRoot))
            {
                return infos;
            }
            string[] baseProjectFactoryGuids;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regRoot + "\\Projects\\" + typeof(SLProjectFactory).GUID.ToString("B") + "\\LanguageTemplates", false))
            {
                baseProjectFactoryGuids = key?.GetValueNames() ?? new string[0];
            }
            foreach (string baseGuid in baseProjectFactoryGuids.Where(g => !string.IsNullOrEmpty(g)))
            {
                infos[baseGuid] = new InstalledSLProjectLangInfo
                {
                    languageTemplateGuid = (await _factory.GetLanguageTemplateGuidAsync(baseGuid)).ToString("B"),
                    defaultProjectTemplatePath = await _factory.GetLanguagePropertyStringAsync(baseGuid, "DefaultProjectTemplate"),
                    languageDisplayString = await _factory.GetLanguagePropertyStringAsync(baseGuid, "LanguageDisplayString"),
                    aspnetLanguage = await _factory.GetLanguagePropertyStringAsync(baseGuid, "AspNetLanguage")
                };
            }
            return infos;
        }

        /// <summary>
        /// The registered language whose ASP.NET language is lang (case ignored), or null.
        /// </summary>
        internal async Tasks.Task<InstalledSLProjectLangInfo> GetSLProjectLanguageInfoForLangAsync(string lang)
        {
            return (await GetAllSLProjectLanguageInfosAsync()).Values
                .FirstOrDefault(info => string.Equals(info.aspnetLanguage, lang, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The registered language of this base project factory, or null.
        /// </summary>
        internal async Tasks.Task<InstalledSLProjectLangInfo> GetSilverlightProjectLanguageInfoAsync(string baseProjectFactoryGuid)
        {
            InstalledSLProjectLangInfo info;
            return (await GetAllSLProjectLanguageInfosAsync()).TryGetValue(baseProjectFactoryGuid ?? string.Empty, out info) ? info : null;
        }

        /// <summary>
        /// What a web project offers to an application: aspNetEnabled when it can host the
        /// application and its test page, aspNetRiaEnabled when it supports ASP.NET integration
        /// (the RIA Services link). The two flags describe the caller's case; the answer depends on
        /// the web project only.
        /// </summary>
        internal static void GetProjectAspNetIntegrationSupport(IVsHierarchy webHierarchy, bool deployable, bool newWeb, out bool aspNetEnabled, out bool aspNetRiaEnabled)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            aspNetEnabled = webHierarchy is IVsSilverlightProjectConsumer;
            aspNetRiaEnabled = false;
            object supports;
            if (webHierarchy != null &&
                NativeMethods.Succeeded(webHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID4.VSHPROPID_SupportsAspNetIntegration, out supports)) &&
                supports is bool)
            {
                aspNetRiaEnabled = (bool)supports;
            }
        }

        /// <summary>
        /// The project of the solution named projectName whose folder is projectFolder (case
        /// ignored), or null.
        /// </summary>
        internal static async Tasks.Task<Project> GetMatchingProjectAsync(System.IServiceProvider serviceProvider, string projectFolder, string projectName)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsSolution solution = await SLUtil.GetServiceAsync<IVsSolution>(serviceProvider);
            if (solution == null)
            {
                return null;
            }
            Guid nilGuid = Guid.Empty;
            IEnumHierarchies enumHierarchies;
            solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref nilGuid, out enumHierarchies);
            if (enumHierarchies == null)
            {
                return null;
            }
            string wantedFolder = SLUtil.StripTrailingBackSlash(projectFolder);
            IVsHierarchy[] hierarchies = new IVsHierarchy[1];
            uint fetched;
            while (enumHierarchies.Next(1, hierarchies, out fetched) == VSConstants.S_OK && fetched == 1)
            {
                Project project = new VsHierarchyItem(hierarchies[0]).Project;
                if (project != null &&
                    string.Equals(project.Name, projectName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Path.GetDirectoryName(project.FullName), wantedFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return project;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the file to the folder's items; with copyFileToFolder a copy is put in the folder
        /// first.
        /// </summary>
        internal async Tasks.Task<ProjectItem> AddFileToFolderAsync(ProjectItems folderItems, string filePath, bool copyFileToFolder)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return copyFileToFolder ? folderItems.AddFromFileCopy(filePath) : folderItems.AddFromFile(filePath);
        }

        /// <summary>
        /// Writes the test pages of the application (&lt;Project&gt;TestPage.aspx in the ASP.NET
        /// language and &lt;Project&gt;TestPage.html) into the web project's folder, pointing at the
        /// XAP in xapFolder (in the active configuration's subfolder with useCfgSpecificFolders),
        /// adds them to the web project, and makes the .aspx page its start page if asked. An
        /// existing page is replaced only if the user agrees.
        /// </summary>
        internal async Task AddTestPageToProjectAsync(IVsHierarchy webHierarchy, string xapFolder, string aspNetLanguage, IVsSilverlightProject silverlightProject,
            bool makeStartPage, bool useCfgSpecificFolders)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            SLProject slProject = SLProject.GetProjectFromIVsHierarchy(silverlightProject as IVsHierarchy);
            if (slProject == null)
            {
                return;
            }
            string xapUrl = xapFolder + "/";
            if (useCfgSpecificFolders)
            {
                DTE dte = await GetServiceAsync<DTE>();
                xapUrl += dte.Solution.SolutionBuild.ActiveConfiguration.Name + "/";
            }
            xapUrl += slProject.XapFilename;

            var webItem = new VsHierarchyItem(webHierarchy);
            Project webProject = webItem.Project;
            string webFolder = Path.GetDirectoryName(webProject.FullName);
            string pageName = slProject.ProjectName + "TestPage";
            string body = string.Format(CultureInfo.InvariantCulture,
                "<body>\r\n" +
                "    <div id=\"silverlightControlHost\" style=\"height:100%\">\r\n" +
                "        <object data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"100%\" height=\"100%\">\r\n" +
                "            <param name=\"source\" value=\"{0}\"/>\r\n" +
                "        </object>\r\n" +
                "    </div>\r\n" +
                "</body>\r\n", xapUrl);
            string head = "<head>\r\n    <title>" + slProject.ProjectName + "</title>\r\n</head>\r\n";

            var pages = new[]
            {
                new { File = pageName + ".aspx", Text = "<%@ Page Language=\"" + aspNetLanguage + "\" AutoEventWireup=\"true\" %>\r\n\r\n<!DOCTYPE html>\r\n<html>\r\n" + head + body + "</html>\r\n" },
                new { File = pageName + ".html", Text = "<!DOCTYPE html>\r\n<html>\r\n" + head + body + "</html>\r\n" },
            };
            foreach (var page in pages)
            {
                string path = Path.Combine(webFolder, page.File);
                bool exists = File.Exists(path);
                if (exists && await SLUtil.ShowMessageBoxAsync(SR.GetString(SR.Project_ReplaceExistingTestPage, page.File), MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    continue;
                }
                File.WriteAllText(path, page.Text, Encoding.UTF8);
                if (!exists)
                {
                    webItem.ProjectItems().AddFromFile(path);
                }
            }

            if (makeStartPage)
            {
                webProject.Properties.Item("StartPageUrl").Value = pages[0].File;
            }
        }

        #endregion
    }
}
