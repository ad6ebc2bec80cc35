/*
 * Holds the state and properties of a flavored Silverlight project layered over a base project,
 * reached through _innerVsHierarchy and the _inner* interface fields. Debug settings live in
 * fields, and each setter marks _UserFileIsDirty only when the value really changes. Build
 * settings are not cached: they are read and written as MSBuild properties through the base
 * project's IVsBuildPropertyStorage. Each build-setting setter first runs CheckoutProjectFileAsync
 * synchronously, and it marks _ProjectFileIsDirty only after an S_OK checkout and a successful
 * write. Path and CATID properties are derived from the root hierarchy item, and several of them
 * cache their first result. Nearly every member calls ThreadHelper.ThrowIfNotOnUIThread, so
 * callers must be on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Flavor;
using Microsoft.VisualStudio.Shell.Interop;
using NativeMethods = Microsoft.VisualStudio.Silverlight.NativeMethods;

#pragma warning disable 618
#pragma warning disable 414
#pragma warning disable 168
#pragma warning disable 67
#pragma warning disable 109
// do not complain about new keyword.
#pragma warning disable 108

namespace Microsoft.VisualStudio.Silverlight
{
    internal partial class SLProject :
        FlavoredProjectBase,
        Microsoft.VisualStudio.Shell.Interop.IVsProjectFlavorCfgProvider,   // do not confuse with internal interface IVsProjectFlavorCfgProvider
        Microsoft.VisualStudio.Shell.Interop.IPersistXMLFragment,
        Microsoft.VisualStudio.Shell.Interop.IVsSelectionEvents,
        Microsoft.VisualStudio.Shell.Interop.IVsPersistHierarchyItem,
        IVsPrivateSLInterface,
        Microsoft.VisualStudio.Shell.Interop.IVsHierarchyDropDataSource,
        Microsoft.VisualStudio.Shell.Interop.IVsRunningDocTableEvents,
        Microsoft.VisualStudio.Shell.Interop.IVsRunningDocTableEvents2,
        Microsoft.VisualStudio.Shell.Interop.IVsRunningDocTableEvents3,
        Microsoft.VisualStudio.Shell.Interop.IVsProjectUpgrade,
        Microsoft.VisualStudio.Shell.Interop.IVsProject,
        Microsoft.VisualStudio.Shell.Interop.IVsProject2,
        Microsoft.VisualStudio.Shell.Interop.IVsProject3,
        Microsoft.VisualStudio.OLE.Interop.IPropertyNotifySink,
        Microsoft.VisualStudio.Shell.Interop.IVsUpdateSolutionEvents2,
        Microsoft.VisualStudio.Shell.Interop.IVsUpdateSolutionEvents,
        Microsoft.VisualStudio.Shell.Interop.IVsFilterAddProjectItemDlg,
        Microsoft.VisualStudio.Shell.Interop.IVsTrackProjectDocumentsEvents3,
        Microsoft.VisualStudio.Shell.Interop.IVsCfgProviderEvents,
        Microsoft.VisualStudio.Shell.Interop.IVsDebuggerEvents,
        Microsoft.VisualStudio.Shell.Interop.IPersistFileFormat,
        Microsoft.VisualStudio.OLE.Interop.IPersist,
        Microsoft.VisualStudio.Shell.Interop.IVsAsynchOpenFromSccProjectEvents,
        Microsoft.VisualStudio.Shell.Interop.IVsProjectSpecialFiles,
        EnvDTE80.IInternalExtenderProvider,
        Microsoft.VisualStudio.Shell.Interop.IVsProjectFlavorReferences,
        Microsoft.VisualStudio.Shell.Interop.IVsComponentUser,
        IVbCompilerHost,
        Microsoft.VisualStudio.Web.Silverlight.IVsSilverlightProject,
        Microsoft.VisualStudio.OLE.Interop.IServiceProvider,
        Microsoft.VisualStudio.Shell.Interop.IVsProjectFlavorReferenceManager,
        Microsoft.VisualStudio.Shell.Interop.IVsReferenceManagerUser
    {
        #region Properties

        // Package and factory this project belongs to; GetPropertyPagesToRemoveAsync reads its
        // language settings through _factory.
        internal SLPackage _package;
        internal SLProjectFactory _factory;
        System.IServiceProvider _serviceProvider;
        // Every open project of this flavor; the UI context is on while the list is not empty.
        static System.Collections.ArrayList _ActiveProjects = new System.Collections.ArrayList();

        // Interfaces of the base project, of the same types this class implements itself.
        protected Microsoft.VisualStudio.Shell.Interop.IVsProjectFlavorCfgProvider _innerVsProjectFlavorCfgProvider;
        protected ProjectSolutionEvents _ProjectSolutionEvents;
        protected Microsoft.VisualStudio.Shell.Interop.IVsPersistHierarchyItem _innerVsPersistHierarchyItem;
        protected Microsoft.VisualStudio.Shell.Interop.IVsHierarchyDropDataSource _innerVsHierarchyDropDataSource;
        protected Microsoft.VisualStudio.OLE.Interop.IServiceProvider _innerVsHierarchySite;
        protected Microsoft.VisualStudio.Shell.Interop.IVsProject _innerVsProject;
        protected Microsoft.VisualStudio.Shell.Interop.IVsProject2 _innerVsProject2;
        protected Microsoft.VisualStudio.Shell.Interop.IVsProject3 _innerVsProject3;
        protected Microsoft.VisualStudio.Shell.Interop.IVsUpdateSolutionEvents _innerVsUpdateSolutionEvents;
        protected Microsoft.VisualStudio.Shell.Interop.IVsFilterAddProjectItemDlg _innerVsFilterAddProjectItemDlg;
        protected Microsoft.VisualStudio.Shell.Interop.IPersistFileFormat _innerIPersistFileFormat;
        protected Microsoft.VisualStudio.Shell.Interop.IVsAsynchOpenFromSccProjectEvents _innerIVsAsynchOpenFromSccProjectEvents;
        protected uint _cfgProviderEvents;

        Icon _rootIcon;
        IconManager _imageManager;
        // Parses the moniker with FrameworkName, so "Silverlight,Version=v5.0" gives Version 5.0.
        // An empty moniker makes the FrameworkName constructor throw ArgumentException.
        public System.Version TargetFrameworkVersion
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return new System.Runtime.Versioning.FrameworkName(TargetFrameworkMoniker).Version;
            }
        }
        // Any failed GetProperty call or non-string result gives an empty string, not null.
        public string TargetFrameworkMoniker
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                object moniker;
                if (NativeMethods.Succeeded(GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker, out moniker)))
                {
                    if (moniker is string)
                {
                        return (string)moniker;
                    }
                }
                return string.Empty;
            }
        }
        // Parses the moniker the same way as TargetFrameworkVersion, so it throws in the same
        // cases; SLUtil.TargetFrameworkVersionToString does the formatting.
        public string SilverlightVersion
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return SLUtil.TargetFrameworkVersionToString(new System.Runtime.Versioning.FrameworkName(TargetFrameworkMoniker).Version, true);
            }
        }

        Microsoft.VisualStudio.Shell.Interop.IVsReferenceManagerUser m_baseRefMgrUser = null;

        object _parentHierarchy;
        uint _dwMonSelCookie;
        // The last single selection seen (IUnknown pointer and item id); uint.MaxValue means none.
        IntPtr _lastSelectHier;
        uint _lastSelectItemid = uint.MaxValue;

        // project persisted user properties
        bool _UserFileIsDirty;
        // The debug prompts are shown until the user file turns them off.
        bool _showWebRefOnDebugPrompt = true;
        bool _showRiaSvcsOnDebugPrompt = true;
        // User-file settings start empty until the persisted fragment is loaded.
        string _startPageUrl = string.Empty;
        // Compares ordinally, so a change of case alone counts as a change and sets
        // _UserFileIsDirty. Assigning an equal value leaves the flag as it is.
        internal string StartPageUrl
        {
            get { return _startPageUrl; }
            set { if (String.Compare(_startPageUrl, value, StringComparison.Ordinal) != 0) { _startPageUrl = value; _UserFileIsDirty = true; } }
        }
        // Starts at the enum's zero value until it is set.
        StartAction _startAction;
        internal StartAction DebugStartAction
        {
            get { return _startAction; }
            set { if (value != _startAction) { _startAction = value; _UserFileIsDirty = true; } }
        }
        string _externalProgram = string.Empty;
        // An empty value clears the program without any check. A non-empty value must be rooted,
        // so "C:\Tools\app.exe" is accepted and "app.exe" throws. When the setter throws, the
        // field and the dirty flag stay unchanged.
        internal string StartExternalProgram
        {
            get { return _externalProgram; }
            set
            {
                if (String.Compare(_externalProgram, value, StringComparison.Ordinal) != 0)
                {
                    // Ensure we got a fully rooted program name
                    if (value.Length > 0)
                    {
                        try
                        {
                            if (!Path.IsPathRooted(value))
                            {
                                // This throws a plain Exception, not an ArgumentException, so the
                                // catch below lets it pass unchanged. Only an ArgumentException
                                // from the path check itself is rewrapped with its message.
                                throw new Exception(SR.GetString("Project_ExeNameAbsPathRequired"));
                            }
                        }
                        catch (ArgumentException ex)
                        { throw new Exception(SR.GetString("Project_InvalidExeName", ex.Message)); }
                    }

                    _externalProgram = value;
                    _UserFileIsDirty = true;
                }
            }
        }
        string _externalUrl = string.Empty;
        internal string StartExternalUrl
        {
            get { return _externalUrl; }
            set
            {
                if (String.Compare(_externalUrl, value, StringComparison.Ordinal) != 0)
                {
                    // Ensure we got a valid URL
                    if (value.Length > 0)
                    {
                        try
                        {
                            // Only whether the constructor throws matters; the Uri object is not
                            // kept.
                            Uri url = new Uri(value);
                        }
                        catch (Exception ex)
                        { throw new Exception(SR.GetString("Project_InvalidStartURL", ex.Message)); }
                    }

                    _externalUrl = value;
                    _UserFileIsDirty = true;
                }
            }
        }
        string _cmdLineArguments = string.Empty;
        internal string StartCmdLineArguments
        {
            get { return _cmdLineArguments; }
            set { if (String.Compare(_cmdLineArguments, value, StringComparison.Ordinal) != 0) { _cmdLineArguments = value; _UserFileIsDirty = true; } }
        }
        string _workingDirectory = string.Empty;
        // Uses the same rules as StartExternalProgram: empty clears the directory, a non-empty
        // value must be a rooted path, and the old value stays if the setter throws.
        internal string StartWorkingDirectory
        {
            get { return _workingDirectory; }
            set
            {
                if (String.Compare(_workingDirectory, value, StringComparison.Ordinal) != 0)
                {
                    // Ensure we got a fully rooted working directory
                    if (value.Length > 0)
                    {
                        try
                        {
                            if (!Path.IsPathRooted(value))
                            {
                                throw new Exception(SR.GetString("Project_WorkDirAbsPathRequired"));
                            }
                        }
                        catch (ArgumentException ex)
                        { throw new Exception(SR.GetString("Project_InvalidWorkingDir", ex.Message)); }
                    }

                    _workingDirectory = value;
                    _UserFileIsDirty = true;
                }
            }
        }
        string _outOfBrowserProjectToDebug = string.Empty;
        // Public and compared ordinally like the other user-file settings; a change marks
        // _UserFileIsDirty.
        public string OutOfBrowserProjectToDebug
        {
            get { return _outOfBrowserProjectToDebug; }
            set { if (string.Compare(_outOfBrowserProjectToDebug, value, StringComparison.Ordinal) != 0) { _outOfBrowserProjectToDebug = value; _UserFileIsDirty = true; } }
        }

        bool _AspNetDebugging;
        // The three debugger switches below only flip a field and mark the user file dirty when
        // the value differs.
        internal bool AspNetDebugging
        {
            get { return _AspNetDebugging; }
            set { if (value != _AspNetDebugging) { _AspNetDebugging = value; _UserFileIsDirty = true; } }
        }

        bool _NativeDebugging;
        internal bool NativeDebugging
        {
            get { return _NativeDebugging; }
            set { if (value != _NativeDebugging) { _NativeDebugging = value; _UserFileIsDirty = true; } }
        }

        bool _SQLDebugging;
        internal bool SQLDebugging
        {
            get { return _SQLDebugging; }
            set { if (value != _SQLDebugging) { _SQLDebugging = value; _UserFileIsDirty = true; } }
        }

        // project persisted building properties
        bool _ProjectFileIsDirty;
        // The project file must be checked out before any project-file property is written.
        internal bool XapOutputs
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildBoolProperty("XapOutputs"); }
            // The checkout runs before the comparison, so even an unchanged value triggers the
            // checkout attempt. Only an exact S_OK counts, so S_FALSE or a failed write leaves
            // _ProjectFileIsDirty unset.
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != XapOutputs && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("XapOutputs", value)))
                    _ProjectFileIsDirty = true;
            }
        }
        // Returns early when the value equals the stored name, and only then runs the checkout. A
        // file name is stored, not a path.
        internal string XapFilename
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildProperty("XapFilename"); }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                if (value == XapFilename)
                    return;

                // GetInvalidFileNameChars includes the directory separators, so "bin\App.xap" is
                // rejected here before any checkout.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new Exception(SR.GetString("Project_Invalid_Zap_Filename"));
                }

                string valueToUse = value;

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));
                if (hr == VSConstants.S_OK)
                {
                    // An empty value does not clear the property. It is replaced by a name derived
                    // from the output file, so the stored value can differ from the one assigned.
                    if (String.IsNullOrEmpty(valueToUse))
                    {
                        // default is based on output filename
                        valueToUse = OutputFilename;
                        // The replacement is case-sensitive, so "MyApp.dll" becomes "MyApp.xap"
                        // while "MyApp.DLL" stays unchanged.
                        valueToUse = valueToUse.Replace(".dll", ".xap");
                    }
                    else
                    {
                        // ensure filename ends in .xap to be nice
                        if (!valueToUse.EndsWith(".xap", StringComparison.OrdinalIgnoreCase))
                        {
                            // "MyApp" is stored as "MyApp.xap", while "MyApp.XAP" is kept as is
                            // because the suffix test ignores case.
                            valueToUse += ".xap";
                        }
                    }

                    // Update value if checkout succeeded
                    if (NativeMethods.Succeeded(SetMSBuildProperty("XapFilename", valueToUse)))
                        _ProjectFileIsDirty = true;
                }
            }
        }
        // Backed by GenerateSilverlightManifest and written in the same checkout-then-compare
        // order as XapOutputs.
        internal bool GenerateManifest
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildBoolProperty("GenerateSilverlightManifest"); }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != GenerateManifest && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("GenerateSilverlightManifest", value)))
                    _ProjectFileIsDirty = true;
            }
        }
        // Unlike XapFilename, this takes a path, so separators are allowed and only invalid path
        // characters and '*' are refused. An empty value is written as is.
        internal string ManifestFileTemplate
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildProperty("SilverlightManifestTemplate"); }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                if (value == ManifestFileTemplate)
                    return;

                // filename char check
                if (value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || value.Contains("*")) // '*' not caught by GetInvalidPathChars
                {
                    throw new Exception(SR.GetString("Project_Invalid_ManifestFileTemplate"));
                }

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (hr == VSConstants.S_OK && NativeMethods.Succeeded(SetMSBuildProperty("SilverlightManifestTemplate", value)))
                    _ProjectFileIsDirty = true;
            }
        }
        // Stored as "true"/"false" text; any other text in the file reads as false.
        internal bool IsRFC3161TimestampUrl
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildBoolProperty("IsRFC3161TimestampUrl"); }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != IsRFC3161TimestampUrl && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("IsRFC3161TimestampUrl", value)))
                    _ProjectFileIsDirty = true;
            }
        }
        // Compared with the string operator, which is ordinal and case-sensitive. A checkout is
        // attempted even when the value is unchanged.
        internal string AppEntryObject
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildProperty("SilverlightAppEntry"); }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != AppEntryObject && hr == VSConstants.S_OK &&
                    NativeMethods.Succeeded(SetMSBuildProperty("SilverlightAppEntry", value)))
                    _ProjectFileIsDirty = true;
            }
        }

        // Same checkout-then-compare order as the other boolean project-file properties.
        internal bool IsSilverlightApplication
        {
            get { ThreadHelper.ThrowIfNotOnUIThread(); return GetMSBuildBoolProperty("SilverlightApplication"); }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != IsSilverlightApplication && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("SilverlightApplication", value)))
                    _ProjectFileIsDirty = true;
            }
        }

        // derived project properties
        string _projectDirectory;
        // Read once from the root item and cached for the life of the object, so it is not
        // refreshed if the project is moved. The trailing backslash lets later Path.Combine calls
        // append names directly, for example "C:\Src\App" becomes "C:\Src\App\".
        internal string ProjectDirectory
        {
            get {
                ThreadHelper.ThrowIfNotOnUIThread();
                if (_projectDirectory == null)
                {
                    object value;
                    GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectDir, out value);
                    _projectDirectory = (string)value;
                    _projectDirectory = SLUtil.EnsureTrailingBackSlash(_projectDirectory);
                }
                return _projectDirectory;
            }
        }

        // Read from RootHierarchyItem on every call, not cached.
        public string ProjectName
        {
            get {
                ThreadHelper.ThrowIfNotOnUIThread();
                return RootHierarchyItem.ProjectName;
            }
        }

        // Resolves the active configuration's OutputPath against ProjectDirectory and normalizes
        // it, so "C:\Src\App\" plus "..\Out\Debug" gives "C:\Src\Out\Debug\". If the browse object
        // is not a ProjectProperties, the null from "as" throws inside the try, and the fallback
        // below is used.
        internal string OutputDirectory
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                try
                {
                    VsHierarchyItem item = new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, _innerVsHierarchy);
                    VSLangProj.ProjectProperties prjprops = item.BrowseObject as VSLangProj.ProjectProperties;
                    VSLangProj.ProjectConfigurationProperties activeCfgprop = prjprops.ActiveConfigurationSettings;
                    // append relative path to project directory
                    return SLUtil.EnsureTrailingBackSlash(Path.GetFullPath(Path.Combine(ProjectDirectory, activeCfgprop.OutputPath)));
                }
                catch { }

                // Any failure while reading the configuration gives ProjectDirectory followed by
                // "Bin\".
                return Path.Combine(ProjectDirectory, "Bin\\");
            }
        }

        // Resolved like OutputDirectory but from IntermediatePath. On failure it returns null
        // instead of a fallback, so callers must handle null.
        internal string IntermediatePath
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                try
                {
                    VsHierarchyItem item = new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, _innerVsHierarchy);
                    VSLangProj.ProjectProperties prjprops = item.BrowseObject as VSLangProj.ProjectProperties;
                    VSLangProj.ProjectConfigurationProperties activeCfgprop = prjprops.ActiveConfigurationSettings;
                    return SLUtil.EnsureTrailingBackSlash(Path.GetFullPath(Path.Combine(ProjectDirectory, activeCfgprop.IntermediatePath)));
                }
                catch { }
                return null;
            }
        }

        // Gives just the output file name, such as "MyApp.dll", or null on any failure;
        // XapFilename derives its default from this.
        internal string OutputFilename
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                try
                {
                    VsHierarchyItem item = new VsHierarchyItem((uint)VSConstants.VSITEMID.Root, _innerVsHierarchy);
                    return (item.BrowseObject as VSLangProj.ProjectProperties).OutputFileName;
                }
                catch { }

                return null;
            }
        }

        // The HRESULT of GetMkDocument is ignored, so a failure yields whatever the out parameter
        // holds.
        internal string ProjectFile
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                string bstrMkDocument;
                GetMkDocument((uint)VSConstants.VSITEMID.Root, out bstrMkDocument);
                return bstrMkDocument;
            }
        }

        string _projectBrowseCATID;
        // Cached only once a non-null CATID arrives, so a null result is queried again on the next
        // read.
        public string ProjectBrowseCATID
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                if (_projectBrowseCATID == null)
                {
                    object catid;
                    GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID2.VSHPROPID_BrowseObjectCATID, out catid);
                    if (catid != null)
            {
                        _projectBrowseCATID = (string)catid;
                    }
                }
                return _projectBrowseCATID;
            }
        }

        string _projectAutomationCATID;
        // Falls back to a fixed CATID string when the hierarchy supplies none, so after the first
        // read this is never null and never re-queried.
        public string ProjectAutomationCATID
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                if (_projectAutomationCATID == null)
                {
                    object catid;
                    GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID2.VSHPROPID_ExtObjectCATID, out catid);
                    if (catid != null)
                    {
                        _projectAutomationCATID = (string)catid;
                    }
                    else
                    {
                        _projectAutomationCATID = "{610D4614-D0D5-11D2-8599-006097C68E81}";
                    }
                }
                return _projectAutomationCATID;
            }
        }

        string _projectCfgBrowseObjCATID;
        // A missing CATID is cached as "", so unlike ProjectBrowseCATID it is not queried again.
        public string ProjectCfgBrowseObjCATID
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                if (_projectCfgBrowseObjCATID == null)
                {
                    object catid;
                    GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID2.VSHPROPID_CfgBrowseObjectCATID, out catid);
                    if (catid != null)
                    {
                        _projectCfgBrowseObjCATID = (string)catid;
                    }
                    else
                    {
                        _projectCfgBrowseObjCATID = "";
                    }
                }
                return _projectCfgBrowseObjCATID;
            }
        }

        string[] _propertyPagesToRemove;
        // Reads a semicolon-separated list from the factory's language settings and upper-cases it
        // invariantly, so "{ab};{cd}" becomes ["{AB}", "{CD}"]. A trailing semicolon leaves an
        // empty last entry. A null setting is not cached, so it is fetched again and the method
        // returns null.
        public async Task<string[]> GetPropertyPagesToRemoveAsync()
        {
            // Cache this.
            if (_propertyPagesToRemove == null)
            {
                string value = await _factory.GetLanguagePropertyStringAsync(BaseProjectFactoryGuid, "PropertyPagesToRemove");
                if (value != null)
                {
                    value = value.ToUpper(CultureInfo.InvariantCulture);
                    _propertyPagesToRemove = value.Split(';');
                }
            }
            return _propertyPagesToRemove;
        }

        string _silverlightPath;
        internal string BrowseUrl
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return "File:///" + ProjectDirectory.Replace('\\', '/');
            }
        }
        // With StartAction.SpecificPage, the project-relative start page is resolved to an item
        // and its full path is returned. The result is empty when no page is set or no item
        // matches. Any other action gives a file URL to the generated test page.
        internal string DebugUrl
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                string url = "";
                if (_startAction == StartAction.SpecificPage)
                {   // map the page URL to the build output folder
                    if (!string.IsNullOrEmpty(_startPageUrl))
                    {
                        VsHierarchyItem item = VsHierarchyItem.CreateFromProjRelativeUrl(_startPageUrl, this);
                        if (item != null)
                            url = item.FullPath();
                    }
                }
                else
                {   // open our test page in the build output folder
                    url = "file:///" + DynamicTestPagePath.Replace('\\', '/');
                }
                return url;
            }
        }

        // Combines OutputDirectory with the TestPageFileName property. If that property is empty,
        // Path.Combine returns the output directory itself.
        public string DynamicTestPagePath
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                // Only MSBuild supported!
                string testPage = GetMSBuildProperty("TestPageFileName");
                return Path.Combine(OutputDirectory, testPage);
            }
        }

        // A rooted path is first made relative to ProjectDirectory, and the comparison uses that
        // converted form, so assigning the current target as an absolute path writes nothing.
        public string LinkedServerProject
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return GetMSBuildProperty("LinkedServerProject");
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                // Convert to a relative path if needed.
                if (value.Length > 0 && Path.IsPathRooted(value))
                    value = SLUtil.MakeRelativePath(value, ProjectDirectory);

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (String.Compare(value, LinkedServerProject) != 0 && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildProperty("LinkedServerProject", value)))
                    _ProjectFileIsDirty = true;
            }
        }

        // Another boolean project-file property with the same checkout and dirty-flag rules.
        public bool UsePlatformExtensions
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return GetMSBuildBoolProperty("UsePlatformExtensions");  // Only MSBuild supported!
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != UsePlatformExtensions && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("UsePlatformExtensions", value)))
                    _ProjectFileIsDirty = true;
            }
        }

        /// <summary>
        /// Gets/sets the OOB enabled flag
        /// </summary>
        public bool EnableOutOfBrowser
        {
            // True only when the property text parses as a boolean true; a missing property means
            // out-of-browser is off.
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return GetMSBuildBoolProperty("EnableOutOfBrowser");
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != EnableOutOfBrowser && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("EnableOutOfBrowser", value)))
                    _ProjectFileIsDirty = true;
            }
        }

        /// <summary>
        /// Full path OOB Settings file.  May be empty, which means use default.
        /// </summary>
        public string OutOfBrowserFilename
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return GetMSBuildProperty("OutOfBrowserSettingsFile");
            }
            // An empty value is accepted and means the default file from
            // DefaultOutOfBrowserFilename. Relative paths are allowed and resolved later by
            // OutofBrowserSettingsFilepath. Invalid characters throw before any checkout.
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                string oldFilepath = this.OutOfBrowserFilename;
                if (value != oldFilepath)
                {
                    // filename char check
                    if (value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || value.Contains("*")) // '*' not caught by GetInvalidPathChars
                    {
                        throw new Exception(SR.GetString("Project_Invalid_OOBSettingsFilename"));
                    }

                    // force file open -> checkout
                    int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                    // Update value if checkout succeeded
                    if (hr == VSConstants.S_OK && NativeMethods.Succeeded(SetMSBuildProperty("OutOfBrowserSettingsFile", value)))
                        _ProjectFileIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Default OOB Settings file is different between CS and VB.
        /// </summary>
        public string DefaultOutOfBrowserFilename
        {
            // One project type GUID selects the "My Project" folder; every other project type gets
            // "Properties".
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return IsProjectType("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") ? @"My Project\OutOfBrowserSettings.xml" : @"Properties\OutOfBrowserSettings.xml";
            }
        }
        /// <summary>
        /// Full path to OOB Settings file (to be loaded by OutOfBrowserSettingsFile.Load)
        /// </summary>
        public string OutofBrowserSettingsFilepath
        {
            // For example, an empty property in "C:\Src\App\" resolves to
            // "C:\Src\App\Properties\OutOfBrowserSettings.xml". A rooted setting is returned as
            // is.
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                // Get the current default and make it rooted if is isn't already.
                string path = this.OutOfBrowserFilename;
                if (string.IsNullOrEmpty(path)) // Use project default from proj file
                {
                    path = this.DefaultOutOfBrowserFilename;
                }
                if (!Path.IsPathRooted(path))
                {
                    // filepath is project relative, so make it full path
                    return Path.Combine(this.ProjectDirectory, path);
                }
                else
                {
                    return path;
                }
            }
        }

        // Inverts the property, so a project without OutOfBrowserPlusAppCachingIsSupported treats
        // the combination as an error.
        public bool OutOfBrowserPlusAppCachingIsError
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return !GetMSBuildBoolProperty("OutOfBrowserPlusAppCachingIsSupported");
            }
        }

        // Loads the settings file on every read, and only when out-of-browser is enabled. A
        // missing or unreadable file is swallowed and counts as not elevated.
        public bool IsElevatedOutOfBrowserApp
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                if (EnableOutOfBrowser)
                {
                    OutOfBrowserSettingsFile settings = new OutOfBrowserSettingsFile();
                    try
                    {
                        settings.Load(this.OutofBrowserSettingsFilepath);
                        return settings.IsElevated;
                    }
                    catch
                    { //Swallow
                    }
                }
                return false;
            }
        }

        // Same checkout and dirty-flag rules as the other boolean project-file properties.
        public bool RequireInBrowserElevation
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return GetMSBuildBoolProperty("RequireInBrowserElevation");
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                // force file open -> checkout
                int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                // Update value if checkout succeeded
                if (value != RequireInBrowserElevation && hr == VSConstants.S_OK && 
                    NativeMethods.Succeeded(SetMSBuildBoolProperty("RequireInBrowserElevation", value)))
                    _ProjectFileIsDirty = true;
            }
        }

        /// <summary>
        /// Full path in-browser elevated Settings file.  May be empty, which means use default.
        /// </summary>
        public string InBrowserFilename
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return GetMSBuildProperty("InBrowserSettingsFile");
            }
            // Same rules as OutOfBrowserFilename: empty means the default, relative paths are
            // allowed, and invalid characters throw before the checkout.
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();

                string oldFilepath = this.InBrowserFilename;
                if (value != oldFilepath)
                {
                    // filename char check
                    if (value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || value.Contains("*")) // '*' not caught by GetInvalidPathChars
                    {
                        throw new Exception(SR.GetString("Project_Invalid_InBrowserSettingsFilename"));
                    }

                    // force file open -> checkout
                    int hr = ThreadHelper.JoinableTaskFactory.Run(async () => await CheckoutProjectFileAsync(false));

                    // Update value if checkout succeeded
                    if (hr == VSConstants.S_OK && NativeMethods.Succeeded(SetMSBuildProperty("InBrowserSettingsFile", value)))
                        _ProjectFileIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Default InBrowser Settings file is different between CS and VB.
        /// </summary>
        public string DefaultInBrowserFilename
        {
            // Uses the same project-type test as DefaultOutOfBrowserFilename to pick the folder.
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return IsProjectType("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") ? @"My Project\InBrowserSettings.xml" : @"Properties\InBrowserSettings.xml";
            }
        }
        #endregion

        #region MSBuild properties of the base project

        /// <summary>
        /// Reads a property of the project file through the base project. A property that cannot
        /// be read gives "", as MSBuild gives for an undefined property.
        /// </summary>
        internal string GetMSBuildProperty(string propertyName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            string value = null;
            // A missing IVsBuildPropertyStorage and a failed read both give "", so callers cannot
            // tell an absent property from an error. A null configuration name reads the
            // configuration-independent value.
            IVsBuildPropertyStorage storage = _innerVsHierarchy as IVsBuildPropertyStorage;
            if (storage == null || NativeMethods.Failed(storage.GetPropertyValue(propertyName, null, (uint)_PersistStorageType.PST_PROJECT_FILE, out value)))
                return string.Empty;
            return value ?? string.Empty;
        }

        /// <summary>
        /// True only for a value that reads as "true" (any case); a missing property is false.
        /// </summary>
        internal bool GetMSBuildBoolProperty(string propertyName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            bool value;
            // bool.TryParse accepts "True" or " true " but not "1" or "yes", which therefore read
            // as false.
            return bool.TryParse(GetMSBuildProperty(propertyName), out value) && value;
        }

        /// <summary>
        /// Writes a property into the project file through the base project; a null configName
        /// writes it for every configuration.
        /// </summary>
        internal int SetMSBuildProperty(string propertyName, string value, string configName = null)
        {
            // Returning E_NOINTERFACE instead of throwing makes the setters above skip their dirty
            // flag when the base project has no property storage.
            ThreadHelper.ThrowIfNotOnUIThread();
            IVsBuildPropertyStorage storage = _innerVsHierarchy as IVsBuildPropertyStorage;
            if (storage == null)
                return VSConstants.E_NOINTERFACE;
            return storage.SetPropertyValue(propertyName, configName, (uint)_PersistStorageType.PST_PROJECT_FILE, value);
        }

        internal int SetMSBuildBoolProperty(string propertyName, bool value, string configName = null)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Always writes the lowercase words, which GetMSBuildBoolProperty parses back.
            return SetMSBuildProperty(propertyName, value ? "true" : "false", configName);
        }

        #endregion

        string _baseProjectFactoryGuid;

        bool _disableReparenting;

        #region Extensibility Implementation

        private SLProjectExtender _ProjectExtender;
        // One configuration extender per key object, created alongside the project-level
        // _ProjectExtender.
        private Dictionary<object, SLProjectCfgExtender> _ProjectCfgExtenders;

        // The names under which ProjectExtenderProvider registers the project and configuration extenders.
        internal const string ProjectExtenderName = "SilverlightProjectExtender";
        internal const string ProjectCfgExtenderName = "SilverlightProjectCfgExtender";

        #endregion

        #region Project and Project Configuration EnvDTE.Extender Properties

        string[] _extensionsLooksLikeCodeBehindFile;
        string _defCodeFileExt;
        string _prjKind;

        #endregion

        #region IPropertyNotifySink impl

        private VSLangProj.ReferencesEvents _referenceEvents;

        #endregion

        #region IVsPromptPrj Implementation(for CoreReArch for Whidbey)

        private ServicesProxy.WcfSilverlightClientGenerationExtension _wcfSilverlightClientGenerationExtension;

        #endregion

        #region IVbCompilerHost Implementation

        private bool _inAddReference;

        #endregion

        #region Persisting properties

        // XML element names for persisting the user-file settings above; tagRootNode names the
        // enclosing element.
        const string tagRootNode = "SilverlightProjectProperties";
        const string tagStartPageUrl = "StartPageUrl";
        const string tagDebugCurrentPage = "DebugCurrentPage";     // backwards debug comptatibilty
        const string tagAspNetDebugging = "AspNetDebugging";
        const string tagNativeDebugging = "NativeDebugging";
        const string tagSQLDebugging = "SQLDebugging";
        const string tagOutOfBrowserProjectToDebug = "OutOfBrowserProjectToDebug";
        const string tagStartAction = "StartAction";
        const string tagExternalProgram = "ExternalProgram";
        const string tagExternalURL = "StartExternalURL";
        const string tagCmdLineArguments = "StartCmdLineArguments";
        const string tagWorkingDirectory = "StartWorkingDirectory";
        const string tagShowWebRefOnDebugPrompt = "ShowWebRefOnDebugPrompt";
        const string tagShowRiaSvcsOnDebugPrompt = "ShowRiaSvcsOnDebugPrompt";

        #endregion

        private IVsRunningDocumentTable _rdt;
        private uint _rdtEventsCookie;
        private uint _debuggerEventsCookie;
        private uint _solutionUpdateEventsCookie = 0;
        private ConnectionPointCookie _propertyEvents;
    }
}
