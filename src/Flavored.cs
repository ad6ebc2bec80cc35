/*
 * Exposes Silverlight project settings to Visual Studio's automation and property system through
 * COM-visible extender objects. SLProjectExtender forwards each property read and write to one
 * SLProject, and most of its Silverlight-category accessors must run on the UI thread. Both
 * extender classes register property names of the extended object as read-only.
 * SLProjectExtenderBase answers IFilterProperties queries from those name dictionaries. It also
 * keeps the extender site and cookie so that Dispose, called directly or scheduled by the
 * finalizer on the main thread, can tell the site the extender is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// AutoDual builds a dual class interface from the public members, so the order of these
    /// properties and their DispId values make up the COM contract; reordering or renumbering
    /// changes what existing automation clients bind to.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class SLProjectExtender : SLProjectExtenderBase
    {
        /// <summary>
        /// Every property below reads and writes through this project, so the extender holds no
        /// setting values of its own; it is set once in the constructor.
        /// </summary>
        private readonly SLProject _project;

        /// <summary>
        /// Browsable(false) keeps these properties out of the property grid while they stay
        /// reachable through automation; the debugging-category accessors make no UI-thread check,
        /// unlike most Silverlight-category ones further down.
        /// </summary>
        [LocDisplayName("StartPageUrl")]
        [LocDescription("StartPageUrl")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(1)]
        public string StartPageUrl
        {
            get
            {
                return _project.StartPageUrl;
            }
            set
            {
                _project.StartPageUrl = value;
            }
        }

        [LocDisplayName("DebugStartAction")]
        [LocDescription("DebugStartAction")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(2)]
        public int DebugStartAction
        {
            get
            {
                // StartAction is exposed to COM as a plain int, so the enum value is converted on
                // the way out.
                return (int)_project.DebugStartAction;
            }
            set
            {
                // The cast does not check the range, so an int that matches no StartAction member
                // is passed on to the project unchanged.
                _project.DebugStartAction = (StartAction)value;
            }
        }

        [LocDisplayName("StartExternalProgram")]
        [LocDescription("StartExternalProgram")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(3)]
        public string StartExternalProgram
        {
            get
            {
                return _project.StartExternalProgram;
            }
            set
            {
                _project.StartExternalProgram = value;
            }
        }

        [LocDisplayName("StartExternalUrl")]
        [LocDescription("StartExternalUrl")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(4)]
        public string StartExternalUrl
        {
            get
            {
                return _project.StartExternalUrl;
            }
            set
            {
                _project.StartExternalUrl = value;
            }
        }

        [LocDisplayName("StartCmdLineArguments")]
        [LocDescription("StartCmdLineArguments")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(5)]
        public string StartCmdLineArguments
        {
            get
            {
                return _project.StartCmdLineArguments;
            }
            set
            {
                _project.StartCmdLineArguments = value;
            }
        }

        [LocDisplayName("StartWorkingDirectory")]
        [LocDescription("StartWorkingDirectory")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(6)]
        public string StartWorkingDirectory
        {
            get
            {
                return _project.StartWorkingDirectory;
            }
            set
            {
                _project.StartWorkingDirectory = value;
            }
        }

        [LocDisplayName("AspNetDebugging")]
        [LocDescription("AspNetDebugging")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(7)]
        public bool AspNetDebugging
        {
            get
            {
                return _project.AspNetDebugging;
            }
            set
            {
                _project.AspNetDebugging = value;
            }
        }

        [LocDisplayName("NativeDebugging")]
        [LocDescription("NativeDebugging")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(8)]
        public bool NativeDebugging
        {
            get
            {
                return _project.NativeDebugging;
            }
            set
            {
                _project.NativeDebugging = value;
            }
        }

        [LocDisplayName("SQLDebugging")]
        [LocDescription("SQLDebugging")]
        [Category("Debugging")]
        [Browsable(false)]
        [DispId(9)]
        public bool SQLDebugging
        {
            get
            {
                return _project.SQLDebugging;
            }
            set
            {
                _project.SQLDebugging = value;
            }
        }

        [LocDisplayName("BrowseURL")]
        [LocDescription("BrowseURL")]
        [Category("Web")]
        [Browsable(false)]
        [DispId(10)]
        public string BrowseURL
        {
            // There is no setter, so automation clients can only read this value.
            get
            {
                // ThrowIfNotOnUIThread throws when called from a background thread and uses the
                // given name in its message; the same guard appears in the other
                // Silverlight-category accessors.
                ThreadHelper.ThrowIfNotOnUIThread(nameof(BrowseURL));
                return _project.BrowseUrl;
            }
        }
        [LocDisplayName("BuildManifest")]
        [LocDescription("BuildManifest")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(11)]
        public bool BuildManifest
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(BuildManifest));
                // The public name BuildManifest maps to the project's GenerateManifest, so
                // searching by one name will not find the other.
                return _project.GenerateManifest;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(BuildManifest));
                _project.GenerateManifest = value;
            }
        }

        [LocDisplayName("ManifestTemplate")]
        [LocDescription("ManifestTemplate")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(12)]
        public string ManifestTemplate
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(ManifestTemplate));
                // The public ManifestTemplate name maps to the project's ManifestFileTemplate.
                return _project.ManifestFileTemplate;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(ManifestTemplate));
                _project.ManifestFileTemplate = value;
            }
        }

        [LocDisplayName("XapOutputs")]
        [LocDescription("XapOutputs")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(13)]
        public bool XapOutputs
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(XapOutputs));
                return _project.XapOutputs;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(XapOutputs));
                _project.XapOutputs = value;
            }
        }

        [LocDisplayName("XapFilename")]
        [LocDescription("XapFilename")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(14)]
        public string XapFilename
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(XapFilename));
                return _project.XapFilename;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(XapFilename));
                _project.XapFilename = value;
            }
        }

        [LocDisplayName("AppEntryObject")]
        [LocDescription("AppEntryObject")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(15)]
        public string AppEntryObject
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(AppEntryObject));
                return _project.AppEntryObject;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(AppEntryObject));
                _project.AppEntryObject = value;
            }
        }

        [LocDisplayName("IsSilverlightApplication")]
        [LocDescription("IsSilverlightApplication")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(16)]
        public bool IsSilverlightApplication
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(IsSilverlightApplication));
                return _project.IsSilverlightApplication;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(IsSilverlightApplication));
                _project.IsSilverlightApplication = value;
            }
        }

        /// <summary>
        /// Unlike the plain forwarding properties, setting this one also notifies the project that
        /// RIA Services links were removed or added.
        /// </summary>
        [LocDisplayName("LinkedServerProject")]
        [LocDescription("LinkedServerProject")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(17)]
        public string LinkedServerProject
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(LinkedServerProject));
                return _project.LinkedServerProject;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(LinkedServerProject));
                // JoinableTaskFactory.Run blocks the calling UI thread until the async body
                // finishes, so the setter returns only after the link-removed and link-added calls
                // are done, without deadlocking on continuations that need the main thread.
                ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    // The only reason this is in an async function is wait for these references to be removed or added...
                    string oldValue = _project.LinkedServerProject;
                    // The comparison ignores case, so changing only the letter case of the linked
                    // project is a no-op. No references are removed or re-added in that case. Two
                    // nulls also compare equal and skip everything.
                    if (string.Compare(oldValue, value, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // The new value is stored before either callback runs, so both callbacks
                        // already see the updated link. The removal gets the old name passed in
                        // explicitly because the property no longer holds it.
                        _project.LinkedServerProject = value;
                        // When no project was linked before, nothing is removed. For example,
                        // going from "" to "Web" only stores the value and calls
                        // RiaServicesLinkAddedAsync. Going from null to "" passes the comparison,
                        // because null sorts before "", but both emptiness checks skip, so only
                        // the assignment happens.
                        if (!string.IsNullOrEmpty(oldValue))
                        {
                            await _project.RiaServicesLinkRemovedAsync(oldValue);
                        }
                        // Clearing the link to null or "" runs only the removal for the old name.
                        // Replacing one non-empty name with another first removes the old one and
                        // then adds the new one, in that order.
                        if (!string.IsNullOrEmpty(value))
                        {
                            await _project.RiaServicesLinkAddedAsync();
                        }
                    }
                });
            }
        }
        [LocDisplayName("UsePlatformExtensions")]
        [LocDescription("UsePlatformExtensions")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(18)]
        public bool UsePlatformExtensions
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(UsePlatformExtensions));
                return _project.UsePlatformExtensions;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(UsePlatformExtensions));
                _project.UsePlatformExtensions = value;
            }
        }

        [LocDisplayName("EnableOutOfBrowser")]
        [LocDescription("EnableOutOfBrowser")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(19)]
        public bool EnableOutOfBrowser
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(EnableOutOfBrowser));
                return _project.EnableOutOfBrowser;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(EnableOutOfBrowser));
                _project.EnableOutOfBrowser = value;
            }
        }

        [LocDisplayName("OutOfBrowserProjectToDebug")]
        [LocDescription("OutOfBrowserProjectToDebug")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(20)]
        public string OutOfBrowserProjectToDebug
        {
            get
            {
                // Like the debugging properties, this accessor makes no UI-thread check.
                return _project.OutOfBrowserProjectToDebug;
            }
            set
            {
                _project.OutOfBrowserProjectToDebug = value;
            }
        }

        [LocDisplayName("IsRFC3161TimestampUrl")]
        [LocDescription("IsRFC3161TimestampUrl")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(21)]
        public bool IsRFC3161TimestampUrl
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(IsRFC3161TimestampUrl));
                return _project.IsRFC3161TimestampUrl;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(IsRFC3161TimestampUrl));
                _project.IsRFC3161TimestampUrl = value;
            }
        }

        [LocDisplayName("RequireInBrowserElevation")]
        [LocDescription("RequireInBrowserElevation")]
        [Category("Silverlight")]
        [Browsable(false)]
        [DispId(22)]
        public bool RequireInBrowserElevation
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(RequireInBrowserElevation));
                return _project.RequireInBrowserElevation;
            }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(RequireInBrowserElevation));
                _project.RequireInBrowserElevation = value;
            }
        }

        /// <summary>
        /// The base constructor stores the site and cookie before the read-only names are added
        /// here. Dictionary.Add throws on a duplicate key, so each name may appear only once across
        /// this constructor and anything the base adds.
        /// </summary>
        internal SLProjectExtender(SLProject project, object ExtendeeObject, IExtenderSite ExtenderSite, int Cookie) :
            base(ExtenderSite, Cookie)
        {
            _project = project;

            // Only the keys matter because IsPropertyHidden tests with ContainsKey. Each listed
            // name is reported as vsFilterPropertiesSet, which leaves the property visible but
            // blocks setting it.
            _readOnlyProperties.Add("OutputType", null);
            _readOnlyProperties.Add("StartupObject", null);
            _readOnlyProperties.Add("ApplicationIcon", null);
            _readOnlyProperties.Add("TargetFrameworkMoniker", null);
            _readOnlyProperties.Add("TargetFramework", null);
        }
    }

    /// <summary>
    /// Configuration-level extender with no properties of its own. It only marks the
    /// build-configuration property names listed in its constructor as read-only.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class SLProjectCfgExtender : SLProjectExtenderBase
    {
        private readonly SLProject _project;

        internal SLProjectCfgExtender(SLProject project, object ExtendeeObject, IExtenderSite ExtenderSite, int Cookie) :
            base(ExtenderSite, Cookie)
        {
            _project = project;

            // These names are matched exactly and case-sensitively, so they must be spelled as the
            // extended configuration object spells them.
            _readOnlyProperties.Add("NoStdLib", null);
            _readOnlyProperties.Add("RegisterForComInterop", null);
            _readOnlyProperties.Add("GenerateSerializationAssemblies", null);
            _readOnlyProperties.Add("AllowUnsafeBlocks", null);
            _readOnlyProperties.Add("PlatformTarget", null);
        }
    }

    /// <summary>
    /// Shared base that answers property-filter queries and owns the site registration, which must
    /// be released on the UI thread.
    /// </summary>
    [ComVisible(true)]
    public class SLProjectExtenderBase : IFilterProperties
    {
        /// <summary>
        /// The site and cookie together identify this extender's registration. Dispose clears both,
        /// so a later Dispose finds a null site and makes no second NotifyDelete call.
        /// </summary>
        protected IExtenderSite _extenderSite;
        protected int _cookie;
        /// <summary>
        /// Both dictionaries use the default ordinal, case-sensitive string comparer, so
        /// "outputtype" would not match "OutputType". Only key presence is used; the stored values
        /// are ignored.
        /// </summary>
        protected Dictionary<String, object> _readOnlyProperties;
        protected Dictionary<String, object> _hiddenProperties;

        internal SLProjectExtenderBase(IExtenderSite ExtenderSite, int Cookie)
        {
            _extenderSite = ExtenderSite;
            _cookie = Cookie;

            _readOnlyProperties = new Dictionary<string, object>();
            _hiddenProperties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Finalizers run on the finalizer thread, while Dispose requires the UI thread. Dispose is
        /// therefore queued onto the main thread with RunAsync and not awaited. The lambda holds
        /// this, so the object stays reachable until that queued Dispose has run.
        /// </summary>
        ~SLProjectExtenderBase()
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                Dispose();
            });
        }

        internal virtual void Dispose()
        {
            // Throws when not on the UI thread. In that case the site is not notified, the fields
            // are not cleared and SuppressFinalize is not reached.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(Dispose));
            // Any exception from NotifyDelete is swallowed so that disposal, including disposal
            // queued by the finalizer, cannot fail.
            try
            {
                if (_extenderSite != null)
                {
                    _extenderSite.NotifyDelete(_cookie);
                }
            }
            catch
            {
                // Not sure if this throws for an invalid argument or wrong state of the IDE,
                // in either case, cannot do much here, ignore the exception
            }
            finally
            {
                // The finally block clears the site and cookie even when NotifyDelete threw, so a
                // failed notification is never retried.
                _extenderSite = null;
                _cookie = 0;
            }

            // Stops the finalizer from queuing another Dispose after an explicit one has already
            // released the registration.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Read-only names are checked first, so a name present in both dictionaries counts as
        /// read-only and returns vsFilterPropertiesSet, not vsFilterPropertiesAll. For example,
        /// "OutputType" on a project extender gives vsFilterPropertiesSet, and a name in neither
        /// dictionary gives vsFilterPropertiesNone.
        /// </summary>
        public vsFilterProperties IsPropertyHidden(string PropertyName)
        {
            if (_readOnlyProperties.ContainsKey(PropertyName))
            {
                return vsFilterProperties.vsFilterPropertiesSet;
            }
            if (_hiddenProperties.ContainsKey(PropertyName))
            {
                return vsFilterProperties.vsFilterPropertiesAll;
            }
            return vsFilterProperties.vsFilterPropertiesNone;
        }
    }

    internal partial class SLProject
        : FlavoredProjectBase,
            IVsProjectFlavorCfgProvider,
            IPersistXMLFragment,
            IVsSelectionEvents,
            IVsPersistHierarchyItem,
            IVsPrivateSLInterface,
            IVsHierarchyDropDataSource,
            IVsRunningDocTableEvents,
            IVsRunningDocTableEvents2,
            IVsRunningDocTableEvents3,
            IVsProjectUpgrade,
            IVsProject,
            IVsProject2,
            IVsProject3,
            Microsoft.VisualStudio.OLE.Interop.IPropertyNotifySink,
            IVsUpdateSolutionEvents2,
            IVsUpdateSolutionEvents,
            IVsFilterAddProjectItemDlg,
            IVsTrackProjectDocumentsEvents3,
            IVsCfgProviderEvents,
            IVsDebuggerEvents,
            IPersistFileFormat,
            Microsoft.VisualStudio.OLE.Interop.IPersist,
            IVsAsynchOpenFromSccProjectEvents,
            IVsProjectSpecialFiles,
            IInternalExtenderProvider,
            IVsProjectFlavorReferences,
            IVsComponentUser,
            IVbCompilerHost,
            IVsSilverlightProject,
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider,
            IVsProjectFlavorReferenceManager,
            IVsReferenceManagerUser
    {
    }
}
