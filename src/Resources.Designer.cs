namespace Microsoft.VisualStudio.Silverlight {
    using System;
    using System.ComponentModel;
    
    
    internal sealed class SR {

        internal const string Install_VSNotInstalled = "Install_VSNotInstalled";
        internal const string Project_CantFindIexplore = "Project_CantFindIexplore";
        internal const string Project_BrowserNotLaunched = "Project_BrowserNotLaunched";
        internal const string Project_DebugPropertyTab = "Project_DebugPropertyTab";
        internal const string Project_BuildFailed_PreviewAnyway = "Project_BuildFailed_PreviewAnyway";
        internal const string Project_SaveBeforePreview = "Project_SaveBeforePreview";
        internal const string Project_InvalidStartURL = "Project_InvalidStartURL";
        internal const string Project_Caption_SelectStartPage = "Project_Caption_SelectStartPage";
        internal const string Project_Filter_Startpages = "Project_Filter_Startpages";
        internal const string Project_Filter_ManifestFiles = "Project_Filter_ManifestFiles";
        internal const string Project_Caption_SelectManifest = "Project_Caption_SelectManifest";
        internal const string Project_ExeNameAbsPathRequired = "Project_ExeNameAbsPathRequired";
        internal const string Project_InvalidExeName = "Project_InvalidExeName";
        internal const string Project_WorkDirAbsPathRequired = "Project_WorkDirAbsPathRequired";
        internal const string Project_InvalidWorkingDir = "Project_InvalidWorkingDir";
        internal const string Project_NothingToDebug = "Project_NothingToDebug";
        internal const string Project_MissingStartPage = "Project_MissingStartPage";
        internal const string Project_SilverlightPropertyTab = "Project_SilverlightPropertyTab";
        internal const string Project_MustSpecifyXapFilename = "Project_MustSpecifyXapFilename";
        internal const string Project_MustSpecifyManifest = "Project_MustSpecifyManifest";
        internal const string Project_StartupObjectNotSet = "Project_StartupObjectNotSet";
        internal const string Project_RootNamespace = "Project_RootNamespace";
        internal const string Project_Invalid_Zap_Filename = "Project_Invalid_Zap_Filename";
        internal const string Project_Invalid_ManifestFileTemplate = "Project_Invalid_ManifestFileTemplate";
        internal const string Project_SilverlightControlsNotInstalled = "Project_SilverlightControlsNotInstalled";
        internal const string Project_SelectFolderToCreateProject = "Project_SelectFolderToCreateProject";
        internal const string Project_ReplaceExistingTestPage = "Project_ReplaceExistingTestPage";
        internal const string Project_InvalidFolderName = "Project_InvalidFolderName";
        internal const string Project_InvalidProjectPath = "Project_InvalidProjectPath";
        internal const string Project_InvalidSilverlightVersion = "Project_InvalidSilverlightVersion";
        internal const string Project_InvalidLanguage = "Project_InvalidLanguage";
        internal const string Project_InvalidProjectName = "Project_InvalidProjectName";
        internal const string Project_Reference_NotSilverlight = "Project_Reference_NotSilverlight";
        internal const string Project_Reference_CannotFindRef = "Project_Reference_CannotFindRef";
        internal const string Project_InvalidWebName = "Project_InvalidWebName";
        internal const string Project_WebSite = "Project_WebSite";
        internal const string Project_WebApplication = "Project_WebApplication";
        internal const string Project_SilverlightRuntimeSDKNotInstalled = "Project_SilverlightRuntimeSDKNotInstalled";
        internal const string Project_SilverlightRuntimeSDKNotInstalled_Templ = "Project_SilverlightRuntimeSDKNotInstalled_Templ";
        internal const string Project_SilverlightRuntimeNotInstalled = "Project_SilverlightRuntimeNotInstalled";
        internal const string Project_SilverlightRuntimeNotInstalled_Templ = "Project_SilverlightRuntimeNotInstalled_Templ";
        internal const string Project_SilverlightSDKNotInstalled = "Project_SilverlightSDKNotInstalled";
        internal const string Project_SilverlightSDKNotInstalled_Templ = "Project_SilverlightSDKNotInstalled_Templ";
        internal const string Project_SilverlightSDKLibsNotInstalled = "Project_SilverlightSDKLibsNotInstalled";
        internal const string Project_UserCancel = "Project_UserCancel";
        internal const string Project_NoTestPage_SilverlightControlsNotInstalled = "Project_NoTestPage_SilverlightControlsNotInstalled";
        internal const string Project_AProjectWithThatNameExists = "Project_AProjectWithThatNameExists";
        internal const string Project_DirectoryNotEmpty = "Project_DirectoryNotEmpty";
        internal const string Project_AProjectAlreadyExists = "Project_AProjectAlreadyExists";
        internal const string Project_PromptForBeta1Upgrade = "Project_PromptForBeta1Upgrade";
        internal const string Project_UpgradeTargetFrameworkVersion = "Project_UpgradeTargetFrameworkVersion";
        internal const string Project_UpgradeImport = "Project_UpgradeImport";
        internal const string Project_UpgradeTargetFrameworkIdentifier = "Project_UpgradeTargetFrameworkIdentifier";
        internal const string Project_NoValidSelection = "Project_NoValidSelection";
        internal const string Project_DownloadRuntimeLabel = "Project_DownloadRuntimeLabel";
        internal const string Project_DownloadSDKLabel = "Project_DownloadSDKLabel";
        internal const string Project_NoAspNetIntegrationSet = "Project_NoAspNetIntegrationSet";
        internal const string Project_NewProject = "Project_NewProject";
        internal const string Project_HostInNewWebText = "Project_HostInNewWebText";
        internal const string Project_Filter_PngFiles = "Project_Filter_PngFiles";
        internal const string Project_Caption_SelectPngIcon = "Project_Caption_SelectPngIcon";
        internal const string Project_Invalid_OOBSettingsFilename = "Project_Invalid_OOBSettingsFilename";
        internal const string Project_NoSettingsFile = "Project_NoSettingsFile";
        internal const string Project_SettingsFileNotExist = "Project_SettingsFileNotExist";
        internal const string Project_MissingTitle = "Project_MissingTitle";
        internal const string Project_MissingShortcutName = "Project_MissingShortcutName";
        internal const string Project_MissingDescription = "Project_MissingDescription";
        internal const string Project_TitleTooLong = "Project_TitleTooLong";
        internal const string Project_ShortcutNameTooLong = "Project_ShortcutNameTooLong";
        internal const string Project_DescriptionTooLong = "Project_DescriptionTooLong";
        internal const string Project_IconPathsMustBeRelative = "Project_IconPathsMustBeRelative";
        internal const string Project_IconPathsMustBePng = "Project_IconPathsMustBePng";
        internal const string Project_IconPathInvalid = "Project_IconPathInvalid";
        internal const string Project_MustDisableTPE = "Project_MustDisableTPE";
        internal const string Project_CantCreateOOBFile = "Project_CantCreateOOBFile";
        internal const string Project_MustDisableOOB = "Project_MustDisableOOB";
        internal const string Project_DefaultOOBTitle = "Project_DefaultOOBTitle";
        internal const string Project_DefaultOOBShortName = "Project_DefaultOOBShortName";
        internal const string Project_DefaultOOBDescription = "Project_DefaultOOBDescription";
        internal const string Project_InvalidHeight = "Project_InvalidHeight";
        internal const string Project_InvalidWidth = "Project_InvalidWidth";
        internal const string Project_OfflineLauncherNotFound = "Project_OfflineLauncherNotFound";
        internal const string Project_OfflineApplicationNotFound = "Project_OfflineApplicationNotFound";
        internal const string Project_WebRefWarnOnDebugMsg = "Project_WebRefWarnOnDebugMsg";
        internal const string Project_RiaSvcsWarnOnDebugMsg = "Project_RiaSvcsWarnOnDebugMsg";
        internal const string Project_Filter_ExecutableFiles = "Project_Filter_ExecutableFiles";
        internal const string Project_InvalidTop = "Project_InvalidTop";
        internal const string Project_InvalidLeft = "Project_InvalidLeft";
        internal const string Project_VSPatchForSLNotInstalled_Templ = "Project_VSPatchForSLNotInstalled_Templ";
        internal const string Project_VSPatchForSLNotInstalled_Open = "Project_VSPatchForSLNotInstalled_Open";
        internal const string Project_DownloadVSPatchLabel = "Project_DownloadVSPatchLabel";
        internal const string Project_WindowStyleDefault = "Project_WindowStyleDefault";
        internal const string Project_WindowStyleNone = "Project_WindowStyleNone";
        internal const string Project_WindowStyleSingleBorderWindow = "Project_WindowStyleSingleBorderWindow";
        internal const string Project_WindowStyleBorderlessRoundCornersWindow = "Project_WindowStyleBorderlessRoundCornersWindow";
        internal const string Project_CannotGetUrlForXap = "Project_CannotGetUrlForXap";
        internal const string Project_OutOfBrowserApplication = "Project_OutOfBrowserApplication";
        internal const string Project_Invalid_InBrowserSettingsFilename = "Project_Invalid_InBrowserSettingsFilename";
        internal const string Project_CantCreateInBrowserFile = "Project_CantCreateInBrowserFile";
        internal const string Project_PropName_OpenedURL = "Project_PropName_OpenedURL";
        internal const string Project_PropDesc_OpenedURL = "Project_PropDesc_OpenedURL";
        internal const string Project_PropName_StartPageUrl = "Project_PropName_StartPageUrl";
        internal const string Project_PropDesc_StartPageUrl = "Project_PropDesc_StartPageUrl";
        internal const string Project_PropName_DebugStartAction = "Project_PropName_DebugStartAction";
        internal const string Project_PropDesc_DebugStartAction = "Project_PropDesc_DebugStartAction";
        internal const string Project_PropName_AspNetDebugging = "Project_PropName_AspNetDebugging";
        internal const string Project_PropDesc_AspNetDebugging = "Project_PropDesc_AspNetDebugging";
        internal const string Project_PropName_NativeDebugging = "Project_PropName_NativeDebugging";
        internal const string Project_PropDesc_NativeDebugging = "Project_PropDesc_NativeDebugging";
        internal const string Project_PropName_SQLDebugging = "Project_PropName_SQLDebugging";
        internal const string Project_PropDesc_SQLDebugging = "Project_PropDesc_SQLDebugging";
        internal const string Project_PropName_StartExternalProgram = "Project_PropName_StartExternalProgram";
        internal const string Project_PropDesc_StartExternalProgram = "Project_PropDesc_StartExternalProgram";
        internal const string Project_PropName_StartExternalUrl = "Project_PropName_StartExternalUrl";
        internal const string Project_PropDesc_StartExternalUrl = "Project_PropDesc_StartExternalUrl";
        internal const string Project_PropName_StartCmdLineArguments = "Project_PropName_StartCmdLineArguments";
        internal const string Project_PropDesc_StartCmdLineArguments = "Project_PropDesc_StartCmdLineArguments";
        internal const string Project_PropName_StartWorkingDirectory = "Project_PropName_StartWorkingDirectory";
        internal const string Project_PropDesc_StartWorkingDirectory = "Project_PropDesc_StartWorkingDirectory";
        internal const string Project_PropName_BrowseURL = "Project_PropName_BrowseURL";
        internal const string Project_PropDesc_BrowseURL = "Project_PropDesc_BrowseURL";
        internal const string Project_PropName_BuildManifest = "Project_PropName_BuildManifest";
        internal const string Project_PropDesc_BuildManifest = "Project_PropDesc_BuildManifest";
        internal const string Project_PropName_ManifestTemplate = "Project_PropName_ManifestTemplate";
        internal const string Project_PropDesc_ManifestTemplate = "Project_PropDesc_ManifestTemplate";
        internal const string Project_PropName_XapOutputs = "Project_PropName_XapOutputs";
        internal const string Project_PropDesc_XapOutputs = "Project_PropDesc_XapOutputs";
        internal const string Project_PropName_XapFilename = "Project_PropName_XapFilename";
        internal const string Project_PropDesc_XapFilename = "Project_PropDesc_XapFilename";
        internal const string Project_PropName_AppEntryObject = "Project_PropName_AppEntryObject";
        internal const string Project_PropDesc_AppEntryObject = "Project_PropDesc_AppEntryObject";
        internal const string Project_PropName_DeployAction = "Project_PropName_DeployAction";
        internal const string Project_PropDesc_DeployAction = "Project_PropDesc_DeployAction";
        internal const string Project_PropName_ExtensionURL = "Project_PropName_ExtensionURL";
        internal const string Project_PropDesc_ExtensionURL = "Project_PropDesc_ExtensionURL";
        internal const string Project_PropName_IsSilverlightApplication = "Project_PropName_IsSilverlightApplication";
        internal const string Project_PropDesc_IsSilverlightApplication = "Project_PropDesc_IsSilverlightApplication";
        internal const string Project_PropName_LinkedServerProject = "Project_PropName_LinkedServerProject";
        internal const string Project_PropDesc_LinkedServerProject = "Project_PropDesc_LinkedServerProject";
        internal const string Project_PropName_UsePlatformExtensions = "Project_PropName_UsePlatformExtensions";
        internal const string Project_PropDesc_UsePlatformExtensions = "Project_PropDesc_UsePlatformExtensions";
        internal const string Project_PropName_EnableOutOfBrowser = "Project_PropName_EnableOutOfBrowser";
        internal const string Project_PropDesc_EnableOutOfBrowser = "Project_PropDesc_EnableOutOfBrowser";
        internal const string Project_PropName_OutOfBrowserProjectToDebug = "Project_PropName_OutOfBrowserProjectToDebug";
        internal const string Project_PropDesc_OutOfBrowserProjectToDebug = "Project_PropDesc_OutOfBrowserProjectToDebug";
        internal const string Project_PropName_RequireInBrowserElevation = "Project_PropName_RequireInBrowserElevation";
        internal const string Project_PropDesc_RequireInBrowserElevation = "Project_PropDesc_RequireInBrowserElevation";
        internal const string Project_PropName_IsRFC3161TimestampUrl = "Project_PropName_IsRFC3161TimestampUrl";
        internal const string Project_PropDesc_IsRFC3161TimestampUrl = "Project_PropDesc_IsRFC3161TimestampUrl";
        internal const string PPG_NeutralLanguage_None = "PPG_NeutralLanguage_None";
        internal const string PPG_Property_AssemblyVersion = "PPG_Property_AssemblyVersion";
        internal const string PPG_Property_AssemblyFileVersion = "PPG_Property_AssemblyFileVersion";
        internal const string PPG_AssemblyInfo_BadWildcard = "PPG_AssemblyInfo_BadWildcard";
        internal const string PPG_AssemblyInfo_VersionOutOfRange_2Args = "PPG_AssemblyInfo_VersionOutOfRange_2Args";
        internal const string PPG_AssemblyInfo_InvalidVersion = "PPG_AssemblyInfo_InvalidVersion";
        internal const string PPG_Application_BadGuid = "PPG_Application_BadGuid";
        internal const string PPG_AssemblyInfo_Title = "PPG_AssemblyInfo_Title";
        internal const string Product_OfficalName = "Product_OfficalName";
        internal const string Product_Details = "Product_Details";
        internal const string Product_Details1 = "Product_Details1";
        internal const string Project_AddReferenceDialogTitle = "Project_AddReferenceDialogTitle";
        internal const string CodeGen_ProjectNotSupported = "CodeGen_ProjectNotSupported";
        internal const string CodeGen_ProjectNotSupported1 = "CodeGen_ProjectNotSupported1";
        internal const string Project_OutputGroupName = "Project_OutputGroupName";
        internal const string Project_OutputGroupDescription = "Project_OutputGroupDescription";
        internal const string Project_XBlendNotInstalled = "Project_XBlendNotInstalled";
        internal const string Project_InitFolderIsProjectRoot = "Project_InitFolderIsProjectRoot";
        internal const string Project_CantReference_NonSLProject = "Project_CantReference_NonSLProject";
        internal const string Project_CantReference_ByNonSLProject = "Project_CantReference_ByNonSLProject";
        internal const string Project_AppNotConfiguredForOOB = "Project_AppNotConfiguredForOOB";
        internal const string Project_SilverlightRuntimeNotInstalled_Open = "Project_SilverlightRuntimeNotInstalled_Open";
        internal const string PPG_Signing_KeyFileBrowse_Title = "PPG_Signing_KeyFileBrowse_Title";
        internal const string PPG_Signing_KeyFileBrowse_Filter = "PPG_Signing_KeyFileBrowse_Filter";
        internal const string PPG_Signing_KeyFileNew_Title = "PPG_Signing_KeyFileNew_Title";
        internal const string PPG_Signing_OldPassWrong = "PPG_Signing_OldPassWrong";
        internal const string PPG_Signing_OldPassEmpty = "PPG_Signing_OldPassEmpty";
        internal const string PPG_Signing_NewPassEmpty = "PPG_Signing_NewPassEmpty";
        internal const string PPG_Signing_NewPassMismatch = "PPG_Signing_NewPassMismatch";
        internal const string PPG_Signing_NewPassTooShort = "PPG_Signing_NewPassTooShort";
        internal const string PPG_Signing_BrowseCertTitle = "PPG_Signing_BrowseCertTitle";
        internal const string PPG_Signing_BrowseCertStorePrompt = "PPG_Signing_BrowseCertStorePrompt";
        internal const string PPG_Signing_BrowseCertFileFilter = "PPG_Signing_BrowseCertFileFilter";
        internal const string PPG_Signing_IssuedTo = "PPG_Signing_IssuedTo";
        internal const string PPG_Signing_IssuedBy = "PPG_Signing_IssuedBy";
        internal const string PPG_Signing_Purpose = "PPG_Signing_Purpose";
        internal const string PPG_Signing_ExpirationDate = "PPG_Signing_ExpirationDate";
        internal const string PPG_Signing_InvalidPassword = "PPG_Signing_InvalidPassword";
        internal const string PPG_Signing_InvalidPasswordTitle = "PPG_Signing_InvalidPasswordTitle";
        internal const string PPG_Signing_NoPrivateKey = "PPG_Signing_NoPrivateKey";
        internal const string PPG_Signing_NoPrivateKeyTitle = "PPG_Signing_NoPrivateKeyTitle";
        internal const string PPG_Signing_CertCreationError = "PPG_Signing_CertCreationError";
        internal const string PPG_Signing_AllPurposes = "PPG_Signing_AllPurposes";
        internal const string PPG_Signing_PasswordMismatch = "PPG_Signing_PasswordMismatch";
        internal const string PPG_Signing_NoPassword = "PPG_Signing_NoPassword";
        internal const string PPG_Signing_NoConfirm = "PPG_Signing_NoConfirm";
        internal const string PPG_Signing_NoData = "PPG_Signing_NoData";
        internal const string PPG_Signing_OpenExistingKeyPasswordTitle = "PPG_Signing_OpenExistingKeyPasswordTitle";
        internal const string PPG_Signing_OpenExistingKeyPasswordPrompt = "PPG_Signing_OpenExistingKeyPasswordPrompt";
        internal const string PPG_Signing_CreateNewKeyPasswordPrompt = "PPG_Signing_CreateNewKeyPasswordPrompt";
        internal const string PPG_Signing_ProjectAlreadyContainsFile = "PPG_Signing_ProjectAlreadyContainsFile";
        internal const string PPG_Signing_CouldNotImportFile = "PPG_Signing_CouldNotImportFile";
        internal const string PPG_Signing_KeyFileNameSuffix = "PPG_Signing_KeyFileNameSuffix";
        internal const string PPG_Signing_CertificateNotCodeSigning = "PPG_Signing_CertificateNotCodeSigning";
        internal const string PPG_SigningTitle = "PPG_SigningTitle";
        internal const string PPG_Signing_ResolveKeySource_InvalidKeyName = "PPG_Signing_ResolveKeySource_InvalidKeyName";
        internal const string PPG_Signing_Unable_To_Get_Checksum = "PPG_Signing_Unable_To_Get_Checksum";
        internal const string PPG_Signing_KeyFileNewText = "PPG_Signing_KeyFileNewText";
        internal const string PPG_Signing_KeyFileBrowseText = "PPG_Signing_KeyFileBrowseText";
        internal const string PPG_Signing_ErrorImportingKey = "PPG_Signing_ErrorImportingKey";
        internal const string PPG_Signing_SelectFile = "PPG_Signing_SelectFile";

        private static SR loader;

        private readonly global::System.Resources.ResourceManager resources;
        
        private static global::System.Globalization.CultureInfo Culture {
            get {
                return null;
            }
        }

        public static global::System.Resources.ResourceManager Resources {
            get {
                return GetLoader().resources;
            }
        }
        
        internal SR() {
            resources = new global::System.Resources.ResourceManager("SR", GetType().Assembly);
        }
        
        private static SR GetLoader() {
            if (loader == null) {
                SR temp = new SR();
                global::System.Threading.Interlocked.CompareExchange<SR>(ref loader, temp, null);
            }
            return loader;
        }

        public static string GetString(string name, params object[] args) {
            SR sr = GetLoader();
            if (sr == null) {
                return null;
            }
            string format = sr.resources.GetString(name, Culture);
            if (args != null && args.Length != 0) {
                for (int i = 0; i < args.Length; i++) {
                    string value = args[i] as string;
                    if (value != null && value.Length > 1024) {
                        args[i] = value.Substring(0, 1021) + "...";
                    }
                }
                return string.Format(global::System.Globalization.CultureInfo.CurrentCulture, format, args);
            }
            return format;
        }

        public static string GetString(string name) {
            SR sr = GetLoader();
            if (sr == null) {
                return null;
            }
            return sr.resources.GetString(name, Culture);
        }

        public static string GetString(string name, out bool usedFallback) {
            usedFallback = false;
            return GetString(name);
        }

        public static object GetObject(string name) {
            SR sr = GetLoader();
            if (sr == null) {
                return null;
            }
            return sr.resources.GetObject(name, Culture);
        }
    }

    [System.AttributeUsage(AttributeTargets.All)]
    internal sealed class SRDescriptionAttribute : DescriptionAttribute
    {
        private bool replaced;
 
        public override string Description { 
            get
            {
                if (!this.replaced)
                {
                    this.replaced = true;
                    this.DescriptionValue = SR.GetString(base.Description);
                }
                return base.Description;
            } 
        }

        public SRDescriptionAttribute(string description) : base(description)
        {
        }
    }

    [System.AttributeUsage(AttributeTargets.All)]
    internal sealed class SRCategoryAttribute : CategoryAttribute
    {
        public SRCategoryAttribute(string category)
            : base(category)
        {
        }
 
        protected override string GetLocalizedString(string value)
        {
            return SR.GetString(value);
        }
    }
}
