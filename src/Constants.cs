/*
 * Shared constants: help topic keywords, registry key paths and value names, project-file property
 * and item names, default file names and GUID strings. Several registry paths are built by
 * concatenating SDKRootRegKey, so they inherit its {0} placeholder and must go through
 * string.Format before they name a real key.
 */
namespace Microsoft.VisualStudio.Silverlight
{
	internal static class Constants
	{
		// Helptopic keywords used in OnHelp
		public const string HelpTopic_DebugPropertyPage = "SilverlightProjects.DebugPropertyPage";
		public const string HelpTopic_SilverlightPropertyPage = "SilverlightProjects.SilverlightPropertyPage";
		public const string HelpTopic_LinkToSilverlightDialog = "SilverlightProjects.LinkToSilverlightDialog";
		public const string HelpTopic_SilverlightProjectWizard = "SilverlightProjects.SilverlightProjectWizard";
		public const string HelpTopic_WebRefWarnOnDebugDlg = "SilverlightProjects.WebRefWarnOnDebugDlg";
		public const string HelpTopic_PatchNotInstalledDlg = "SilverlightProjects.PatchNotInstalledDlg";
		public const string HelpTopic_SilverlightClasslibProjectWizard = "SilverlightProjects.SilverlightClasslibProjectWizard";
		public const string HelpTopic_SDKNotInstalledDlg = "SilverlightProjects.SL2SDKNotInstalled";
		public const string HelpTopic_OutOfBrowserSettingsDlg = "SilverlightProjects.OutOfBrowserSettingsDlg";
        public const string HelpTopic_RiaSvcsWarnOnDebugDlg = "SilverlightProjects.RiaSvcsWarnOnDebugDlg";
        public const string HelpTopic_VBProjPropSigning = "vb.ProjectPropertiesSigning";
		public const string HelpTopic_VBProjPropXBAPAllowPartiallyTrustedCallers = "System.Security.AllowPartiallyTrustedCallersAttribute";
		public const string HelpTopic_VBProjPropSigningNewCertDialog = "vb.ProjectPropertiesSigning.PfxPasswordDialog";
		public const string HelpTopic_VBProjPropSigningPasswordNeededDialog = "vb.ProjectPropertiesSigning.PasswordNeededDialog";
		/// <summary>
		/// These keywords are handed to the help call, as ChangePasswordDialog does with
		/// HelpTopic_VBProjPropSigningChangePasswordDialog through SLUtil.ShowHelpTopicAsync.
		/// </summary>
		public const string HelpTopic_VBProjPropSigningChangePasswordDialog = "vb.ProjectPropertiesSigning.ChangePasswordDialog";

		// Constants that reference actions defined in Microsoft.VisualStudio.Package
		public const string VS_OUTPUTGROUP_CNAME_SGenFiles = "XmlSerializer";

		// SL Launcher executable name
		public const string SLLauncherExe = "sllauncher.exe";

		/// <summary>
		/// The higher 16 bits hold the first digit of each name and the lower 16 bits the second.
		/// For example, 0x30005 &gt;&gt; 16 is 3 and 0x30005 &amp; 0xFFFF is 5, so numeric order
		/// runs Unknown &lt; 20 &lt; 30 &lt; 35.
		/// </summary>
		public const uint TargetFrameworkVersion_Unknown = 0x00000;
		public const uint TargetFrameworkVersion_20 = 0x20000;
		public const uint TargetFrameworkVersion_30 = 0x30000;
		public const uint TargetFrameworkVersion_35 = 0x30005;

		// Value for project file item's custom tool property
		public const string BuildActionPage = "Page";
		public const string BuildActionApp = "ApplicationDefinition";
		public const string BuildActionEmbeddedResource = "EmbeddedResource";
		public const string BuildActionResource = "Resource";
		public const string BuildActionNone = "None";
        public const string BuildActionContent = "Content";
		/// <summary>
		/// The trailing separator lets a file name be appended directly.
		/// </summary>
		public const string DefaultOutputPath = "Bin\\";
		public const string AppManifestFilename = "AppManifest.xaml";
		/// <summary>
		/// These are two distinct custom tool values, so a comparison against one does not match
		/// the other.
		/// </summary>
		public const string XamlCustomTool_Orcas = "MSBuild:MarkupCompilePass1";
		public const string XamlCustomTool = "MSBuild:Compile";


		// Cached reference path roots
		public const string SDKRootRegKey = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight\{0}";
		/// <summary>
		/// Formatting with CurrentSLVersion "5" gives SOFTWARE\Microsoft\Microsoft
		/// SDKs\Silverlight\5\Install Path. The same {0} must be filled for
		/// SDKAssemblyFoldersExRegKey and SDKRuntimeInstallPathRegKey.
		/// </summary>
		public const string SDKInstallPathRegKey = SDKRootRegKey + @"\Install Path";
		/// <summary>
		/// This path has no placeholder and is a complete key as written.
		/// </summary>
		public const string ServerControlsInstallRegKey = @"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx\Silverlight 2.0 ASP.NET";
		public const string SDKAssemblyFoldersExRegKey = SDKRootRegKey + @"\AssemblyFoldersEx";
		/// <summary>
		/// These two are subkey names, not full paths, and the 2.0 one is a separate name from
		/// SDKLibrariesRegKey.
		/// </summary>
		public const string SDKLibrariesRegKey20 = "Silverlight 2.0 Libraries";
		public const string SDKLibrariesRegKey = "Silverlight SDK Client Libraries";
		public const string ASPNETServerControlFilename = "System.Web.Silverlight.dll";

		public const string SDKRuntimeInstallPathRegKey = SDKRootRegKey + @"\ReferenceAssemblies";

		// RIA Services install key
		public const string RiaServicesInstallKey = @"Software\Microsoft\WCFRIAServices\v1.0";

		/// <summary>
		/// This is a value name inside RiaServicesInstallKey, not a key path.
		/// </summary>
		public const string RiaServicesSupportedSLVersionKey = "SupportedSilverlightVersion";

		// SL runtime install key
		public const string SLRuntimeRegKey = @"SOFTWARE\Microsoft\Silverlight";
		/// <summary>
		/// This is built from SLRuntimeRegKey, which has no placeholder, so it needs no formatting.
		/// </summary>
		public const string SLDeveloperRuntimeRegKey = SLRuntimeRegKey + @"\Components\Debugging";

		// MEF component of VS, info is in the registry
		public const string SilverlightHostRegKey = @"\DesignerPlatforms\Silverlight";
		/// <summary>
		/// SilverlightHostRegKey starts with a backslash, so it is meant to be appended to another
		/// key path. This constant is a value name within that key.
		/// </summary>
		public const string SilverlightHostRegKeyValue = "SilverlightHost";

		// Common silverlight project properties
		public const string ProjFileProperty_XapOutputs = "XapOutputs";
		/// <summary>
		/// The string values, not the constant names, are the property names stored in the project
		/// file.
		/// </summary>
		public const string ProjFileProperty_XapFilename = "XapFilename";
		public const string ProjFileProperty_GenerateSLManifest = "GenerateSilverlightManifest";
		public const string ProjFileProperty_SLManifestTemplate = "SilverlightManifestTemplate";
		public const string ProjFileProperty_SLAppEntryObject = "SilverlightAppEntry";
		public const string ProjFileProperty_TestPageFileName = "TestPageFileName";
		public const string ProjFileProperty_CreateTestPage = "CreateTestPage";
		public const string ProjFileProperty_SLExtensionURL = "SLExtensionURL";
		public const string ProjFileProperty_SLApplication = "SilverlightApplication";
		public const string ProjFileProperty_ThrowErrorsInValidation = "ThrowErrorsInValidation";
		public const string ProjFileProperty_ValidateXaml = "ValidateXaml";
		public const string ProjFileProperty_LinkedServerProject = "LinkedServerProject";
		public const string ProjFileProperty_UsePlatformExtensions = "UsePlatformExtensions";
		public const string ProjFileProperty_EnableOutOfBrowser = "EnableOutOfBrowser";
		public const string ProjFileProperty_OutOfBrowserSettingsFile = "OutOfBrowserSettingsFile";
		public const string ProjFileProperty_OutOfBrowserPlusAppCachingIsSupported = "OutOfBrowserPlusAppCachingIsSupported";
		public const string ProjFileProperty_RequireInBrowserElevation = "RequireInBrowserElevation";
		public const string ProjFileProperty_InBrowserSettingsFile = "InBrowserSettingsFile";
		public const string ProjFileProperty_SignManifests = "SignManifests";
		public const string ProjFileProperty_IsRFC3161TimestampUrl = "IsRFC3161TimestampUrl";

		/// <summary>
		/// Both defaults are bare file names with no folder part.
		/// </summary>
		public const string DefaultOutOfBrowserSettingsFile = "OutOfBrowserSettings.xml";
		public const string DefaultInBrowserSettingsFile = "InBrowserSettings.xml";
		public const string vbPrjguid = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";

		// Expression Blend Registry keys and values
		public const string ExpressionBlendRegkey = @"Software\Microsoft\Expression\Blend\VS";
		public const string BlendLaunchPathValue = "BlendLaunchPath";
		/// <summary>
		/// The paths are wrapped in quotes so that spaces survive. Formatting with {0} = tool path
		/// and {1} = file gives "tool path" /file:"file".
		/// </summary>
		public const string BlendCmdLineFormat = "\"{0}\" /file:\"{1}\"";
		
		//XML editor GUID
		public const string XMLEditor_GUID = "{fa3cd31e-987b-443a-9b81-186104e8dac1}";
        /// <summary>
        /// The GUID strings keep their braces, so any text compared against them must use the same
        /// braced form.
        /// </summary>
        public const string RiaServicesExtensionObjectGuid = "{7F6D881B-9604-47ca-952B-BEA23358E614}";

        /// <summary>
        /// This is held as a string so it can fill the {0} of the SDKRootRegKey-based paths
        /// directly.
        /// </summary>
        public const string CurrentSLVersion = "5";

        public const string x86DRTFWLink = "http://go.example/fwlink/?LinkId=229323";
        public const string x64DRTFWLink = "http://go.example/fwlink/?LinkId=229324";
        public const string SDKFWLink = "http://go.example/fwlink/?LinkId=229326";
    }
}
