/*
 * Static helpers for a Visual Studio package. They show modal message boxes, look up shell
 * services, and create and site COM objects. They also query selection, shell, help, debugger and
 * locale state, do path and URL arithmetic, pack target-framework versions, copy files, find
 * special folders, and convert fonts and colors. The local GetServiceAsync helpers turn any
 * failure into null, so callers test results instead of catching exceptions. Overloads without a
 * provider argument use SLPackage.Package. Most methods that call shell interfaces switch to the
 * main thread first, and raw COM pointers are balanced with Release or CoTaskMemFree.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

using Assert = System.Diagnostics.Debug;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Keeps no mutable state; the only shared data is the public-key-token table read by
    /// IsSilverlightAssembly.
    /// </summary>
    internal static class SLUtil
    {
        #region MessageBox methods
        internal static async Task<DialogResult> ShowMessageBoxAsync(string messageText)
        {
            // Defaults to an OK button, a warning icon and the first button as default; the null
            // caption makes the full overload use the IDE application name.
            return await ShowMessageBoxAsync(messageText, MessageBoxButtons.OK, MessageBoxIcon.Warning, null, MessageBoxDefaultButton.Button1);
        }

        internal static async Task<DialogResult> ShowMessageBoxAsync(string messageText, MessageBoxButtons msgButtons)
        {
            // Same defaults as the single-argument overload, but with the caller's choice of
            // buttons.
            return await ShowMessageBoxAsync(messageText, msgButtons, MessageBoxIcon.Warning, null, MessageBoxDefaultButton.Button1);
        }

        internal static async Task<DialogResult> ShowMessageBoxAsync(string messageText, MessageBoxButtons msgButtons, MessageBoxIcon msgIcon)
        {
            return await ShowMessageBoxAsync(messageText, msgButtons, msgIcon, null, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Falls back to the IDE application name when the caption is null or empty. Right-align
        /// and right-to-left reading flags are added only when the current thread's UI culture
        /// reads right to left; otherwise no options are passed.
        /// </summary>
        internal static async Task<DialogResult> ShowMessageBoxAsync(string messageText, MessageBoxButtons msgButtons, MessageBoxIcon msgIcon, string strCaption, MessageBoxDefaultButton defButton)
        {
            await SLPackage.Package.GetServiceAsync<IVsUIShell>();
            if (string.IsNullOrEmpty(strCaption)) strCaption = await GetVSApplicationNameAsync();
            MessageBoxOptions options = 0;
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                // Note: Adding localization exceptions for these is 
                // due to localization team bug that 
                // would treat these as content
                options |= MessageBoxOptions.RightAlign;
                options |= MessageBoxOptions.RtlReading;
            }

            // The parent window is disposed as soon as the modal Show call returns, whichever
            // button closed the box.
            using (DialogParentWindow parent = new DialogParentWindow(IntPtr.Zero, true))
            {
                return MessageBox.Show(parent, messageText, strCaption, msgButtons, msgIcon, defButton, options);
            }
        }
        #endregion // MessageBox methods
        #region Dynamic Help
        /// <summary>
        /// Returns an empty string rather than null when the shell service can't be obtained,
        /// because name keeps its initial value and the null-conditional call is skipped.
        /// </summary>
        public async static Task<string> GetVSApplicationNameAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            string name = string.Empty;
            IVsUIShell shell = await SLPackage.Package.GetServiceAsync<IVsUIShell>();
            shell?.GetAppName(out name);
            return name;
        }
        #endregion // Dynamic Help 
        #region Helper functions
        /// <summary>
        /// A string the Guid constructor rejects leaves guid at Guid.Empty, which the check below
        /// treats as failure. The method then returns null instead of throwing; a null or empty
        /// string also returns null.
        /// </summary>
        public static async Task<InterfaceType> CreateInstanceAsync<InterfaceType>(IServiceProvider serviceProvider, string clsid) where InterfaceType : class
        {
            InterfaceType instance = null;
            Guid guid;
            if (!string.IsNullOrEmpty(clsid))
            {
                guid = Guid.Empty;
                try
                {
                    // The Guid constructor throws on malformed text, and the empty catch turns
                    // that into the Guid.Empty sentinel tested next.
                    guid = new Guid(clsid);
                }
                catch { }
                if (guid != Guid.Empty)
                {
                    return await CreateInstanceAsync<InterfaceType>(serviceProvider, guid);
                }
            }
            return instance;
        }
        
        /// <summary>
        /// Uses the package itself as the service provider.
        /// </summary>
        public static async Task<InterfaceType> CreateInstanceAsync<InterfaceType>(string clsid) where InterfaceType : class
        {
            return await CreateInstanceAsync<InterfaceType>(SLPackage.Package, clsid);
        }

        /// <summary>
        /// Creates an in-process COM object through the shell's local registry and returns it as
        /// InterfaceType. The result is null when the CLSID is Guid.Empty, the registry service is
        /// missing, creation throws, or the object doesn't implement InterfaceType.
        /// </summary>
        public static async Task<InterfaceType> CreateInstanceAsync<InterfaceType>(IServiceProvider serviceProvider, Guid clsid) where InterfaceType : class
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            InterfaceType instance = null;
            IntPtr instanceUnknown;
            if (clsid != Guid.Empty)
            {
                ILocalRegistry localRegistry = await GetServiceAsync<ILocalRegistry>(serviceProvider);
                if (localRegistry != null)
                {
                    instanceUnknown = IntPtr.Zero;
                    Guid iid = NativeMethods.IID_IUnknown; // use the GUID here instead of typeof(InterfaceType).GUID to avoid a type cast exception later
                    try
                    {
                        localRegistry.CreateInstance(clsid, null, ref iid,
                            (uint)Microsoft.VisualStudio.OLE.Interop.CLSCTX.CLSCTX_INPROC_SERVER,
                            out instanceUnknown);
                    }
                    catch { }
                    // Wrapping the pointer and releasing it sit in separate try blocks, so the
                    // reference from CreateInstance is dropped even when the wrapper or the cast
                    // fails.
                    if (instanceUnknown != IntPtr.Zero)
                    {
                        try
                        {
                            instance = Marshal.GetObjectForIUnknown(instanceUnknown) as InterfaceType;
                        }
                        catch { }
                        try
                        {
                            // The runtime wrapper keeps its own reference to the object, so the
                            // one handed back by CreateInstance is released here to keep the count
                            // balanced.
                            Marshal.Release(instanceUnknown);
                        }
                        catch { }
                    }
                }
            }
            return instance;
        }
        /// <summary>
        /// Creates the object and sites it on the OLE service provider obtained through
        /// serviceProvider. An object that lacks IObjectWithSite, or a provider that lacks the OLE
        /// interface, makes the method return null. Callers therefore get either a sited instance
        /// or nothing.
        /// </summary>
        public static async Task<InterfaceType> CreateSitedInstanceAsync<InterfaceType>(IServiceProvider serviceProvider, Guid clsid) where InterfaceType : class
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var instance = await CreateInstanceAsync<InterfaceType>(serviceProvider, clsid);
            if (instance != null)
            {
                // if CreateInstance succeeded, this should too...
                Microsoft.VisualStudio.OLE.Interop.IObjectWithSite objWithSite = instance as Microsoft.VisualStudio.OLE.Interop.IObjectWithSite;
                // The site is the OLE IServiceProvider fetched as a service, not the managed
                // provider object passed in.
                Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = await GetServiceAsync<Microsoft.VisualStudio.OLE.Interop.IServiceProvider>(serviceProvider);
                if (objWithSite != null && sp != null)
                {
                    objWithSite.SetSite(sp);
                    
                }
                else
                {
                    instance = default(InterfaceType);
                }
            }
            return instance;
        }
        public static async Task<InterfaceType> CreateSitedInstanceAsync<InterfaceType>(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, Guid clsid) where InterfaceType : class
        {
            // Wraps the OLE provider in the managed ServiceProvider adapter so the managed
            // overload does the work.
            return await CreateSitedInstanceAsync<InterfaceType>(new Microsoft.VisualStudio.Shell.ServiceProvider(serviceProvider), clsid);
        }
        public static async Task<InterfaceType> CreateSitedInstanceAsync<InterfaceType>(Guid clsid) where InterfaceType : class
        {
            return await CreateSitedInstanceAsync<InterfaceType>(SLPackage.Package, clsid);
        }
        /// <summary>
        /// Asks the global async service provider for the service keyed by InterfaceType itself and
        /// casts the result. A missing service, an object of the wrong type or any exception all
        /// yield null.
        /// </summary>
        public static async Task<InterfaceType> GetServiceAsync<InterfaceType>(IServiceProvider serviceProvider) where InterfaceType : class
        {
            var service = default(InterfaceType);
            try
            {
                var result = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(InterfaceType));
                service = result as InterfaceType;
                return service;
            }
            catch
            {
                return service;
            }
        }

        public static async Task<InterfaceType> GetServiceAsync<InterfaceType>(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider) where InterfaceType : class
        {
            // Adapts an OLE service provider to the managed overload through ServiceProvider.
            return await GetServiceAsync<InterfaceType>(new Microsoft.VisualStudio.Shell.ServiceProvider(serviceProvider));
        }

        public static async Task<InterfaceType> GetServiceAsync<InterfaceType>() where InterfaceType : class
        {
            return await GetServiceAsync<InterfaceType>(SLPackage.Package);
        }

        /// <summary>
        /// Gets the async provider that serviceProvider exposes under SAsyncServiceProvider,
        /// requests ServiceType from it, and keeps the result only if it also implements
        /// InterfaceType. For example, GetServiceAsync&lt;ILocalRegistry2, ILocalRegistry&gt;
        /// fetches the ILocalRegistry service and casts it to ILocalRegistry2. If no async provider
        /// is exposed, the resulting exception is caught like any other and null is returned.
        /// </summary>
        public static async Task<InterfaceType> GetServiceAsync<InterfaceType, ServiceType>(IServiceProvider serviceProvider) where InterfaceType : class where ServiceType : class
        {
            var service = default(InterfaceType);
            try
            {
                var result = await (serviceProvider.GetService(typeof(SAsyncServiceProvider)) as Microsoft.VisualStudio.Shell.IAsyncServiceProvider).GetServiceAsync(typeof(ServiceType));
                service = result as InterfaceType;
                return service;
            }
            catch
            {
                return service;
            }
        }

        public static async Task<InterfaceType> GetServiceAsync<InterfaceType, ServiceType>() where InterfaceType : class where ServiceType : class
        {
            return await GetServiceAsync<InterfaceType, ServiceType>(SLPackage.Package);
        }

        /// <summary>
        /// Returns the active hierarchy in the VS environment  
        /// </summary>
        public static async Task<IVsHierarchy> GetSelectedHierarchyAsync(IServiceProvider serviceProvider)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // Stays null when the provider or the selection service is missing, or when nothing
            // usable is selected.
            IVsHierarchy hierarchy = null;
            if (serviceProvider != null)
            {
                IVsMonitorSelection monitorSelection = await GetServiceAsync<IVsMonitorSelection>(serviceProvider);
                if (monitorSelection != null)
                {
                    IntPtr hierarchyPtr;
                    uint itemId;
                    IVsMultiItemSelect multiItemSelect;
                    IntPtr selectionContainerPtr;

                    // GetCurrentSelection returns counted COM pointers. The item id and
                    // multi-selection are not used, but the container pointer is still released to
                    // balance its reference.
                    monitorSelection.GetCurrentSelection(out hierarchyPtr, out itemId, out multiItemSelect, out selectionContainerPtr);
                    if (selectionContainerPtr != IntPtr.Zero)
                    {
                        Marshal.Release(selectionContainerPtr);
                    }
                    // Only a pointer that is neither zero nor one of the values -1 and -2 is
                    // converted to an object and released. The converted object is kept only if it
                    // implements IVsHierarchy.
                    if (hierarchyPtr != IntPtr.Zero && hierarchyPtr != (IntPtr)(-1) && hierarchyPtr != (IntPtr)(-2))
                    {
                        hierarchy = Marshal.GetObjectForIUnknown(hierarchyPtr) as IVsHierarchy;
                        Marshal.Release(hierarchyPtr);
                    }
                }
            }
            return hierarchy;
        }

        public static async Task<IVsHierarchy> GetSelectedHierarchyAsync(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider)
        {
            // Adapts an OLE service provider to the managed overload.
            return await GetSelectedHierarchyAsync(new Microsoft.VisualStudio.Shell.ServiceProvider(serviceProvider));
        }

        /// <summary>
        /// Retrieves the install directory
        /// </summary>
        public static async Task<string> GetInstallDirectoryAsync(IServiceProvider serviceProvider)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            string installDir = null;

            // The result is null if the shell service is unavailable or the property value is not
            // a string.
            IVsShell shell = await GetServiceAsync<IVsShell>(serviceProvider);
            if (shell != null)
            {
                object value;

                // Traditionally, this value had been l"InstallDir". However, that
                // location is also the place that devenv puts even more temporary
                // data like assemblies generated at runtime. We therefore need to 
                // ask shell for the InstallDirectory 
                shell.GetProperty((int)__VSSPROPID.VSSPROPID_InstallDirectory, out value);
                if (value != null)
                {
                    installDir = value as string;
                }
            }
            return installDir;
        }

        public static async Task<string> GetInstallDirectoryAsync()
        {
            return await GetInstallDirectoryAsync(SLPackage.Package);
        }

        /// <summary>
        /// Callback contract for WalkProjectItems. A negative return stops the whole walk, S_OK
        /// descends into the item's children, and any other non-negative value skips the children
        /// but continues with the siblings.
        /// </summary>
        internal delegate int ProcessProjectItem(ProjectItem curItem, object callerObject);

        /// <summary>
        /// Strips one trailing backslash, then climbs parent folders with Path.GetDirectoryName
        /// until one exists. For example, for C:\a\b\ where only C:\ exists, it tries C:\a\b, then
        /// C:\a, then C:\ and returns C:\. If the climb ends with a null or empty parent without a
        /// hit, the root of the original path is returned.
        /// </summary>
        public static string GetPartOfPathThatExists(string folderPath)
        {
            folderPath = StripTrailingBackSlash(folderPath);
            string originalPath = folderPath;
            do
            {
                if (Directory.Exists(folderPath))
                {
                    return folderPath;
                }
                folderPath = Path.GetDirectoryName(folderPath);
            }
            while (!string.IsNullOrEmpty(folderPath));
            return Directory.GetDirectoryRoot(originalPath);
        }

        /// <summary>
        /// Returns true if the path points to a Silverlight assembly.
        /// The actual version isn't checked at this stage - only, that
        /// the reference is to a mscorlib with the correct public key token
        /// </summary>
        private static readonly byte[] SLPublicKeyToken = { 0x7c, 0xec, 0x85, 0xd7, 0xbe, 0xa7, 0x79, 0x8e };
        /// <summary>
        /// Reads the file's metadata through a dispenser and decides in two stages. An assembly
        /// named mscorlib with an eight-byte token is judged on that token alone. Otherwise the
        /// first mscorlib reference with an eight-byte token decides: true on a match, false on a
        /// mismatch. A readable reference list with no such reference counts as true; a file whose
        /// scope can't be opened, or a missing reference list, gives false.
        /// </summary>
        public static bool IsSilverlightAssembly(string path)
        {
            AssemblyMetadataHelper.IMetaDataDispenserEx dispenser = AssemblyMetadataHelper.GetDispenser();
            AssemblyMetadataHelper.IMetaDataAssemblyImport pMDAssemblyImport = AssemblyMetadataHelper.OpenScope(dispenser, path);
            if (pMDAssemblyImport != null)
            {
                try
                {
                    //first check if it's an mscorlib with a SL public key token
                    AssemblyNameVersion assemblyDetails = AssemblyMetadataHelper.GetAssemblyNameVersion(pMDAssemblyImport);
                    if (assemblyDetails != null)
                    {
                        if (assemblyDetails.Name.Equals("mscorlib", StringComparison.OrdinalIgnoreCase))
                        {
                            if (assemblyDetails.PublicKeyToken != null && assemblyDetails.PublicKeyToken.Length == SLPublicKeyToken.Length)
                            {
                                // same ends true only if every one of the eight bytes matches,
                                // because the loop stops at the first difference.
                                bool same = true;
                                for (int i = 0; i < SLPublicKeyToken.Length; i++)
                                {
                                    same = SLPublicKeyToken[i] == assemblyDetails.PublicKeyToken[i];
                                    if (!same)
                                    {
                                        break;
                                    }
                                }
                                return same;
                            }
                        }
                    }

                    //Then check references
                    bool foundMscorlibReference = false;
                    // Reached when the assembly is not mscorlib, or is mscorlib but has no token
                    // of the right length to compare.
                    AssemblyNameVersion[] anvList = AssemblyMetadataHelper.GetAssemblyReferenceNameVersion(pMDAssemblyImport);
                    if (anvList != null)
                    {
                        foreach (AssemblyNameVersion anv in anvList)
                        {
                            if (anv.Name.Equals("mscorlib", StringComparison.OrdinalIgnoreCase))
                            {
                                if (anv.PublicKeyToken != null && anv.PublicKeyToken.Length == SLPublicKeyToken.Length)
                                {
                                    foundMscorlibReference = true;
                                    bool same = true;
                                    for (int i = 0; i < SLPublicKeyToken.Length; i++)
                                    {
                                        same = SLPublicKeyToken[i] == anv.PublicKeyToken[i];
                                        if (!same)
                                        {
                                            break;
                                        }
                                    }
                                    if (same)
                                    {
                                        return true;
                                    }
                                    // Only the first mscorlib reference with a correctly sized
                                    // token is examined. A mismatch leaves foundMscorlibReference
                                    // set, so the method falls through to return false.
                                    break;
                                }
                            }
                        }
                        if (!foundMscorlibReference)
                        {
                            return true; // it has no mscorlib reference, so likely silverlight
                        }
                    }
                }
                finally
                {
                    // This finally block runs only when the scope opened. It releases both the
                    // import and the dispenser on every return path inside the try.
                    if (pMDAssemblyImport != null)
                        AssemblyMetadataHelper.ReleaseAssemblyImport(pMDAssemblyImport);
                    if (dispenser != null)
                        AssemblyMetadataHelper.ReleaseDispenser(dispenser);
                }
            }
            // When the scope failed to open, the try block never ran, so the dispenser is released
            // here instead.
            if (pMDAssemblyImport == null && dispenser != null)
                AssemblyMetadataHelper.ReleaseDispenser(dispenser);
            return false;
        }

        /// <summary>
        /// Searches help for the topic as an ALink keyword. A missing help service or any exception
        /// thrown by the search is ignored, so the call never fails visibly.
        /// </summary>
        public static async Task ShowHelpTopicAsync(string helpTopic)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsHelpSystem hs = await SLPackage.Package.GetServiceAsync<IVsHelpSystem, SVsHelpService>();

            if (hs != null)
            {
                try
                {
                    hs.ALinkSearch(helpTopic, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception)
                {
                }
            }
        }

        public static async Task<bool> CanShowUIAsync()
        {
            // UI is allowed only outside automation calls and outside command-line mode. The
            // command-line check is skipped when the automation check already rules UI out.
            return !await IsInAutomationFunctionAsync() && !await IDEInCmdLineModeAsync();
        }

        public static async Task<bool> IsInAutomationFunctionAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            bool inAutomation = false;
            EnvDTE.IVsExtensibility extensibility = await SLPackage.Package.GetServiceAsync<EnvDTE.IVsExtensibility>();
            if (extensibility != null)
            {
                // The int result is treated as a flag, so any nonzero value means an automation
                // call is in progress.
                inAutomation = extensibility.IsInAutomationFunction() != 0;
            }
            return inAutomation;
        }

        public static async Task<bool> IDEInCmdLineModeAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            
            bool cmdlineMode = false;
            IVsShell shell = await SLPackage.Package.GetServiceAsync<IVsShell>();
            if (shell != null)
            {
                object value;

                shell.GetProperty((int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, out value);
                // Any value that is not a boolean, including null, leaves the default of false.
                if (value is bool)
                {
                    cmdlineMode = (bool)value;
                }
            }
            return cmdlineMode;
        }

        public static async Task<string> GetUILocaleAsync(IServiceProvider serviceProvider)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // This string is returned when the locale service is missing or GetUILocale fails.
            // Otherwise the LCID is formatted in decimal with the invariant culture, so the digits
            // don't depend on the user's culture.
            string pbstrLCID = "1033";
            IUIHostLocale2 locale = await GetServiceAsync<IUIHostLocale2, IUIHostLocale>(serviceProvider);
            if (locale != null)
            {
                uint dwLCID;
                if (NativeMethods.Succeeded(locale.GetUILocale(out dwLCID)))
                {
                    pbstrLCID = dwLCID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return pbstrLCID;
        }

        public static async Task<string> GetUILocaleAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return await GetUILocaleAsync(SLPackage.Package);
        }
        /// <summary>
        /// Reads the mode into a one-element array, as GetMode requires. With maskENC, the
        /// edit-and-continue bits are cleared so callers can compare against the plain mode values.
        /// Design mode is returned if the debugger service is missing or GetMode fails.
        /// </summary>
        public static async Task<DBGMODE> GetDebugModeAsync(bool maskENC)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            IVsDebugger dbg = await SLPackage.Package.GetServiceAsync<IVsDebugger>();
            if (dbg != null)
            {
                DBGMODE[] modes = new DBGMODE[1];
                if (NativeMethods.Succeeded(dbg.GetMode(modes)))
                {
                    if (maskENC)
                    {
                        return modes[0] & ~DBGMODE.DBGMODE_EncMask;
                    }
                    return modes[0];
                }
            }
            return DBGMODE.DBGMODE_Design;
        }

        public static async Task<string> GetRegistryRootAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            return await GetRegistryRootAsync(SLPackage.Package);
        }

        /// <summary>
        /// Appends exactly one '/' only when the string doesn't already end with one; null is
        /// returned unchanged.
        /// </summary>
        public static string EnsureTrailingSlash(string str)
        {
            if (str != null)
            {
                if (!str.EndsWith("/", StringComparison.Ordinal))
                    str += "/";
            }
            return str;
        }

        /// <summary>
        /// Appends exactly one backslash only when absent; null is returned unchanged.
        /// </summary>
        public static string EnsureTrailingBackSlash(string str)
        {
            if (str != null)
            {
                if (!str.EndsWith("\\", StringComparison.Ordinal))
                    str += "\\";
            }
            return str;
        }

        /// <summary>
        /// Removes at most one trailing '/', so "a//" becomes "a/"; null passes through.
        /// </summary>
        public static string StripTrailingSlash(string str)
        {
            if (str != null)
            {
                if (str.EndsWith("/", StringComparison.Ordinal))
                    str = str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Removes at most one trailing backslash, so "a\\" becomes "a\"; null passes through.
        /// </summary>
        public static string StripTrailingBackSlash(string str)
        {
            if (str != null)
            {
                if (str.EndsWith("\\", StringComparison.Ordinal))
                    str = str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Splits a URL into a server part & local part.
        /// 
        /// For example, given http://server/, this function returns 
        ///     strServer = http://server/
        ///     strWeb = "" (empty string)
        /// 
        /// Given http://server/webroot/suffix, this function returns
        ///     strServer = http://server/
        ///     strWeb = "webroot/suffix" (NOTE: no leading or trailing '/')
        /// </summary>
        /// <param name="pszUrl">[in] URL to split.</param>
        /// <param name="strServer">[out] Web Server Name.</param>
        /// <param name="strWeb">[out] Local path.</param>
        /// <returns>True if split is successful, false otherwise.</returns>
        public static bool SplitUrl(string pszUrl, out string strServer, out string strWeb)
        {
            strServer = null;
            strWeb = null;
            bool fsplit = false;

            int prefix = pszUrl.IndexOf("://", StringComparison.Ordinal);
            if (prefix >= 0)
            {
                prefix += 3;
                if (prefix < pszUrl.Length)
                {
                    prefix = pszUrl.IndexOf('/', prefix);
                    // IndexOf returns -1 on a miss, and any hit here lies past the scheme
                    // separator, so a positive index means a host was found.
                    if (prefix > 0)
                    {
                        strServer = pszUrl.Substring(0, prefix + 1);
                        if (pszUrl.Length - (prefix + 1) <= 0) // nothing but the server url e.g => http://dev.foo.bar/
                        {
                            strWeb = "";
                        }
                        else
                        {
                            strWeb = pszUrl.Substring(prefix + 1, pszUrl.Length - (prefix + 1)); // http://dev.foo.bar/SAMPLE --> SAMPLE
                        }
                        strWeb = StripTrailingSlash(strWeb);
                        fsplit = true;
                    }
                }
            }
            return fsplit;
        }

        /// <summary>
        /// Creates a relative path from one file or folder to another.
        /// Note: There's no validation done inside this function - caller must already have validated strings:
        /// "The method creates a relative path from one file or folder to another"
        /// </summary>
        /// <param name="fullPath">Contains the path that is to be made relative.
        /// The path can be either a file or a folder (which must end in a trailing backslash).
        /// The file or folder must exist.</param>
        /// <param name="basePath">Contains the path that defines the start of the relative path.
        /// The path must be a folder, which must end in a trailing backslash.
        /// The path must exist.</param>
        /// <returns>Relative path between the two given paths.
        /// If the paths don't share a common base, the function simply returns the original full path.</returns>
        public static string MakeRelativePath(string fullPath, string basePath)
        {
            // Uses the platform separator for both the trailing-separator check and the climb.
            // Lower-cased copies are compared ordinally, but the remainder is cut from the
            // original fullPath, so its casing is kept.
            string sep = Path.DirectorySeparatorChar.ToString();
            string path = basePath;
            string ret = null;

            // make sure the base path ends with a separator
            if (!path.EndsWith(sep, StringComparison.Ordinal))
                path += sep;

            string lowFullPath = fullPath.ToLowerInvariant();
            path = path.ToLowerInvariant();

            while (!string.IsNullOrEmpty(path))
            {

                // Each failed test drops one folder from the base and prepends another "..\". For
                // example, C:\a\b\c.txt against C:\a\d\ fails on c:\a\d\, then matches c:\a\ and
                // returns ..\b\c.txt. Identical paths give an empty string, because ret starts
                // null and null plus an empty remainder is empty.
                if (lowFullPath.StartsWith(path, StringComparison.Ordinal))
                {
                    // co-incidence pile the results
                    ret += fullPath.Remove(0, path.Length);

                    // fix up paths with resulting in just a trailing backslash
                    if (ret == sep)
                    {
                        ret = "";
                    }
                    return ret;
                }

                // Dropping the trailing separator first lets LastIndexOf find the parent's
                // separator. Cutting just after it keeps the parent with its own trailing
                // separator.
                path = path.Remove(path.Length - 1);
                int pos = path.LastIndexOf(sep, StringComparison.Ordinal);
                if (-1 != pos)
                {
                    path = path.Remove(pos + 1);
                    ret += "..";
                    ret += sep;
                }
                else
                {
                    // A base with no separator left means no shared root was found. For example,
                    // C:\x.txt against D:\y\ climbs to D:\, then to D:, and returns C:\x.txt
                    // unchanged.
                    return (fullPath); // no common base found
                }
            }
            return (fullPath); // no common base found
        }

        /// <summary>
        /// For URL's, make a relative path string from fullPath and basePath.
        /// MakeRelativePath already cares for everything that might go wrong, see it for details.  All
        /// MakeRelativeUrl does is normalize dir separator chars to forward slashes.
        /// </summary>
        /// <param name="fullPath">
        /// Contains the path that is to be made relative. 
        /// The path can be either a file or a folder (which must end in a trailing backslash).
        /// The file or folder must exist.</param>
        /// <param name="basePath">
        /// Contains the path that defines the start of the relative path. 
        /// The path must be a folder, which must end in a trailing backslash. 
        /// The path must exist.</param>
        /// <returns>Relative path between the two given paths.  Returns null if couldn't be made.</returns>
        public static string MakeRelativeUrl(string fullPath, string basePath)
        {
            string strRelativeUrl = null;
            // Only Path.DirectorySeparatorChar is swapped for '/'. An empty relative path, such as
            // for identical inputs, yields null rather than an empty string.
            string strRelativePath = MakeRelativePath(fullPath, basePath);

            if (!string.IsNullOrEmpty(strRelativePath))
            {
                strRelativeUrl = strRelativePath.Replace(Path.DirectorySeparatorChar, '/');
            }

            return strRelativeUrl;
        }

        /// <summary>
        /// Returns any last error string (empty if none)
        /// </summary>
        public static async Task<string> GetErrorInfoAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            string msg = null;
            IVsUIShell shell = await SLPackage.Package.GetServiceAsync<IVsUIShell>();
            // An unavailable shell and a null message both produce an empty string, so callers
            // never receive null.
            if (shell == null)
                return string.Empty;
            shell.GetErrorInfo(out msg);
            if (msg == null)
                msg = string.Empty;
            return msg;
        }

        public static async Task<bool> ProjectIsUnloadedAsync(IVsHierarchy pHier)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            IVsSolution solution = await SLPackage.Package.GetServiceAsync<IVsSolution>();
            Guid rguidProjectType = Guid.Empty;

            IEnumHierarchies enumHier;
            // Enumerates only the projects the solution lists as unloaded, fetching one hierarchy
            // per call. A match is by reference equality with the passed hierarchy.
            if (NativeMethods.Succeeded(solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_UNLOADEDINSOLUTION, ref rguidProjectType, out enumHier)))
            {
                IVsHierarchy[] hiers = new IVsHierarchy[1];
                uint celtFetched;
                // The loop ends on any result other than S_OK, or when no element was fetched.
                while (enumHier.Next(1, hiers, out celtFetched) == VSConstants.S_OK && celtFetched > 0)
                {
                    if (hiers[0] == pHier)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the IDE Project item collection and invokes a callback for each item
        /// </summary>
        /// <param name="projectItems">EnvDTE.ProjectItems object</param>
        /// <param name="callback">delegate to execute for each item</param>
        /// <param name="callerObject">object used by the caller to maintain state - it gets passed</param>
        /// <returns>0 on success</returns>
        public static int WalkProjectItems(ProjectItems projectItems, ProcessProjectItem callback, object callerObject)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(WalkProjectItems));
            // The returned code is the last callback or recursion result, so a negative value from
            // any depth ends every enclosing loop and propagates up. With no items, it stays S_OK.
            int ret = VSConstants.S_OK;

            int itemCount = projectItems.Count;
            // For collections returned from DTE get/item and count is base-1 indexed.
            for (int ix = 1; ix <= itemCount; ix++)
            {
                ProjectItem item = projectItems.Item(ix);
                ret = callback(item, callerObject);
                if (ret < 0)
                {
                    break;
                }
                else if (ret == VSConstants.S_OK)
                {
                    // Recurse
                    ProjectItems items = item.ProjectItems;
                    // Children are walked only when the item's collection exists and isn't empty.
                    if (items != null && items.Count > 0)
                    {
                        ret = WalkProjectItems(items, callback, callerObject);
                        if (ret < 0)
                        {
                            break;
                        }
                    }
                }
            }
            return ret;
        }
        public static async Task<string> GetRegistryRootAsync(IServiceProvider serviceProvider)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            string pbstrRoot = null;
            // Asks for the ILocalRegistry service and uses it as ILocalRegistry2; if either step
            // fails, the root stays null.
            ILocalRegistry2 localRegistry2 = await GetServiceAsync<ILocalRegistry2, ILocalRegistry>(serviceProvider);
            localRegistry2?.GetLocalRegistryRoot(out pbstrRoot);
            return pbstrRoot;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits in array order, so { 10, 255 } becomes
        /// "0aff". A null or empty array returns null, not an empty string.
        /// </summary>
        public static string ByteArrayToHexString(byte[] key)
        {
            string hexString = null;
            if (key != null && key.Length > 0)
            {
                StringBuilder sb = new StringBuilder(key.Length);
                for (int i = 0; i < key.Length; i++)
                {
                    byte b = key[i];
                    sb.Append(b.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                }
                hexString = sb.ToString();
            }

            return hexString;
        }

        #region TargetFrameworkVersion helper functions
        /// <summary>
        /// Packs the major number into the high 16 bits and ORs the minor into the low bits. The
        /// build, when present, goes into bits 8 to 15, so 4.0 gives 0x00040000 and 4.0.5 gives
        /// 0x00040500. The revision is dropped, and values round-trip through TFVtoVersion only
        /// while minor and build stay below 256.
        /// </summary>
        public static uint VersionToTFV(Version ver)
        {
            uint tfv;
            tfv = (uint)(ver.Major << 16);
            tfv |= (uint)ver.Minor;
            // support build numbers >= 0 for EmbeddedFramework builds
            if (ver.Build != -1)
            {
                tfv |= (uint)(ver.Build << 8);
            }
            return tfv;
        }

        public static Version TFVtoVersion(uint tfv)
        {
            // support build numbers >= 0 for EmbeddedFramework builds
            if (((tfv & 0x0000FF00) >> 8) != 0)
            {
                // Splits the packed value back apart: 0x00040500 gives major 4, minor 0, build 5.
                return new Version((int)((tfv & 0xFFFF0000) >> 16), (int)(tfv & 0x000000FF), (int)(tfv & 0x0000FF00) >> 8);
            }
            // Without a nonzero build byte, only major and minor are used, so 0x00040000 gives
            // 4.0; a packed build of 0 therefore reads back as no build.
            return new Version((int)((tfv & 0xFFFF0000) >> 16), (int)(tfv & 0x000000FF));
        }

        /// <summary>
        /// The revision is never printed, and the build appears only when set. For example, Version
        /// 4.0 with leadingVee gives "v4.0", and 4.0.5 without it gives "4.0.5".
        /// </summary>
        public static string TargetFrameworkVersionToString(Version targetFrameworkVersion, bool leadingVee)
        {
            if (leadingVee)
            {
                if (targetFrameworkVersion.Build != -1)
                {
                    return string.Format("v{0}.{1}.{2}", targetFrameworkVersion.Major, targetFrameworkVersion.Minor, targetFrameworkVersion.Build);
                }
                return string.Format("v{0}.{1}", targetFrameworkVersion.Major, targetFrameworkVersion.Minor);
            }
            else
            {
                if (targetFrameworkVersion.Build != -1)
                {
                    return string.Format("{0}.{1}.{2}", targetFrameworkVersion.Major, targetFrameworkVersion.Minor, targetFrameworkVersion.Build);
                }
                return string.Format("{0}.{1}", targetFrameworkVersion.Major, targetFrameworkVersion.Minor);
            }
        }

        // this code only supports x.x, x.x.x, and vx.x.x strings.
        public static uint StringToTargetFrameworkVersion(string strVersion)
        {
            // Strips one leading v or V and packs the value the same way as VersionToTFV, so
            // "v4.0.5" becomes 0x00040500. Null or empty input returns 0, and text the Version
            // constructor rejects, such as a lone "4", throws.
            uint val = 0;
            if (!string.IsNullOrEmpty(strVersion))
            {
                if ((strVersion[0] == 'v') || (strVersion[0] == 'V'))
                {
                    strVersion = strVersion.Substring(1);
                }
                Version ver = new Version(strVersion);
                val = (uint)(ver.Major << 16);
                val |= (uint)ver.Minor;
                // support build numbers >= 0 for EmbeddedFramework builds
                if (ver.Build != -1)
                {
                    val |= (uint)(ver.Build << 8);
                }
            }
            return val;
        }
        #endregion // TargetFrameworkVersion helper functions

        /// <summary>
        /// Skips the copy when the destination exists with a last-write time exactly equal to the
        /// source's. Otherwise it creates the destination folder if needed, overwrites the file,
        /// and resets its attributes to Normal so a read-only flag carried from the source doesn't
        /// stay on the copy.
        /// </summary>
        public static void CopyFileIfNeeded(string srcFile, string destFile)
        {
            if (File.Exists(destFile))
            {
                DateTime srcDt = File.GetLastWriteTime(srcFile);
                if (srcDt.CompareTo(File.GetLastWriteTime(destFile)) == 0)
                {
                    return;
                }
            }
            string dir = Path.GetDirectoryName(destFile);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The copy keeps the source's last-write time, which is what lets the next call with
            // an unchanged source return early.
            File.Copy(srcFile, destFile, true);
            File.SetAttributes(destFile, FileAttributes.Normal);
        }
        public static string GetLocalLowFolder()
        {
            // Runs the lookup only on OS major version 6 or later; earlier versions return null.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                // Known-folder identifier passed to SHGetKnownFolderPath as its sixteen raw bytes.
                Guid knownFolderId = new Guid(new byte[]
                {
                164,
                161,
                32,
                165,
                128,
                23,
                246,
                79,
                189,
                24,
                22,
                115,
                67,
                197,
                175,
                22
                });
                IntPtr pathPtr;
                // Success is judged by a non-zero output pointer. The string is copied into
                // managed memory before CoTaskMemFree releases the buffer the shell allocated.
                NativeMethods.SHGetKnownFolderPath(ref knownFolderId, 0, IntPtr.Zero, out pathPtr);
                if (pathPtr != IntPtr.Zero)
                {
                    string result = Marshal.PtrToStringUni(pathPtr);
                    NativeMethods.CoTaskMemFree(pathPtr);
                    return result;
                }
            }
            return null;
        }

        //**************************************************************************
        // Gets the 32 bit program files folder on a 64 bit system.
        //**************************************************************************
        public static string GetProgramFilesX86()
        {
            const int CSIDL_PROGRAM_FILESX86 = 0x002a;
            StringBuilder path = new StringBuilder(260);
            // A nonzero HRESULT falls back to the ProgramFiles special folder. The 260-character
            // buffer matches the MAX_PATH size that SHGetFolderPath writes into.
            if (NativeMethods.SHGetFolderPath(IntPtr.Zero, CSIDL_PROGRAM_FILESX86, IntPtr.Zero, 0, path) != 0)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            return path.ToString();
        }

        /// <summary>
        /// Copies the face name one UTF-16 unit at a time and negates lfHeight, so a height of -12
        /// yields a 12-pixel font. A weight above 400, such as 700, adds Bold, and any positive
        /// italic, underline or strike-out value adds that style. The character set is passed
        /// through unchanged.
        /// </summary>
        public static Font FontFromUIDLGLOGFONT(UIDLGLOGFONT logFont)
        {
            char[] face = new char[logFont.lfFaceName.Length];
            int ix = 0;
            foreach (ushort ch in logFont.lfFaceName)
            {
                face[ix++] = (char)ch;
            }

            string faceName = new string(face);
            float height = -logFont.lfHeight;
            FontStyle fs = FontStyle.Regular;
            if (logFont.lfItalic > 0)
                fs |= FontStyle.Italic;
            if (logFont.lfUnderline > 0)
                fs |= FontStyle.Underline;
            if (logFont.lfStrikeOut > 0)
                fs |= FontStyle.Strikeout;
            if (logFont.lfWeight > 400)
                fs |= FontStyle.Bold;
            GraphicsUnit unit = GraphicsUnit.Pixel;
            byte charSet = logFont.lfCharSet;

            return new Font(faceName, height, fs, unit, charSet);
        }
        /// <summary>
        /// Sets the dropdown width in a non-localization-breaking way.  We want to avoid using the
        /// hardcoded <0022> value used by other apps in favor of the actual width of the largest item in the combobox.
        /// </summary>
        /// <param name="cb">The combobox</param>
        public static void SetComboBoxDropdownWidth(ComboBox cb)
        {
            if (cb != null)
            {
                // The drop-down is never narrower than the control itself, even when every item is
                // shorter; a null combo box is ignored.
                cb.DropDownWidth = Math.Max(MeasureMaxTextWidth(cb, cb.Items), cb.Width);
            }
        }
        /// <summary>
        /// Measures each item with the control's font, treating null as empty and calling ToString
        /// on non-strings. Widths are truncated to whole pixels, an empty sequence gives 0, and the
        /// Graphics object is disposed before the method returns.
        /// </summary>
        public static int MeasureMaxTextWidth(Control ctrl, IEnumerable items)
        {
            using (Graphics g = ctrl.CreateGraphics())
            {
                int maxWidth = 0;

                foreach (object o in items)
                {
                    string s = o != null
                        ? (o is string s1 ? s1 : o.ToString())
                        : "";

                    int width = (int)g.MeasureString(s, ctrl.Font).Width;
                    maxWidth = Math.Max(maxWidth, width);
                }
                return maxWidth;
            }
        }
        /// <summary>
        /// Returns defaultColor when the shell isn't available, doesn't implement IVsUIShell2, or
        /// GetVSSysColorEx fails.
        /// </summary>
        public static async Task<Color> GetVSColorAsync(__VSSYSCOLOREX3 vsSysColorIndex, Color defaultColor)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            IVsUIShell2 shell2 = await SLPackage.Package.GetServiceAsync<IVsUIShell>() as IVsUIShell2;
            uint win32Color = 0;
            if (shell2 != null && NativeMethods.Succeeded(shell2.GetVSSysColorEx((int)vsSysColorIndex, out win32Color)))
            {
                // The color we get back has the wrong polarity so use ColorTranslator to get the correct one
                return ColorTranslator.FromWin32((int)win32Color);
            }
            return defaultColor;
        }
        #endregion
    }
}
