/*
 * Lets the Visual Studio automation model attach extra property objects to the browse objects of
 * projects that SLProject handles, both for the project node and for its configurations.
 * RegisterExtenderProviderAsync registers this instance with DTE.ObjectExtenders under two
 * category IDs and keeps the returned cookies, which UnRegisterExtenderProviderAsync later uses to
 * undo the registration. When the environment asks, CanExtend and GetExtender match the extender
 * name and category ID, map the extendee to a hierarchy through GetHierarchyAndItemidFromExtendee,
 * resolve the SLProject and let it build the extender. All members except the two async entry
 * points must run on the UI thread.
 */
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class ProjectExtenderProvider : IExtenderProvider
    {
        /// <summary>
        /// The three category IDs are compared case-insensitively with the ones the environment
        /// passes in; the automation ID is matched in CanExtend and GetExtender but is never
        /// registered here.
        /// </summary>
        private readonly string _ProjectBrowseCATID;
        private readonly string _ProjectAutomationCATID;
        private readonly string _ProjectCfgBrowseCATID;
        /// <summary>
        /// Cookies returned by RegisterExtenderProvider; zero means not registered, which
        /// UnRegisterExtenderProviderAsync checks before unregistering.
        /// </summary>
        private int _cookie;
        private int _cfgCookie;

        public ProjectExtenderProvider(string projectBrowseCATID, string projectAutomationCATID, string projectCfgBrowseCATID)
        {
            _ProjectBrowseCATID = projectBrowseCATID;
            _ProjectAutomationCATID = projectAutomationCATID;
            _ProjectCfgBrowseCATID = projectCfgBrowseCATID;
        }

        #region IExtenderProvider Members

        public object GetExtender(string extenderCATID, string extenderName, object extendeeObject, IExtenderSite extenderSite, int cookie)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetExtender");
            // The project extender name is accepted for either the automation or the browse
            // category, and the configuration extender name only for the configuration browse
            // category; any other pair, or an extendee that resolves to no project, ends in null.
            if (StringComparer.OrdinalIgnoreCase.Compare(extenderName, SLProject.ProjectExtenderName) == 0 &&
                (StringComparer.OrdinalIgnoreCase.Compare(extenderCATID, _ProjectAutomationCATID) == 0
                || StringComparer.OrdinalIgnoreCase.Compare(extenderCATID, _ProjectBrowseCATID) == 0))
            {
                SLProject project = GetProjectFromExtendee(extendeeObject);
                if (project != null)
                {
                    return project.GetProjectExtender(extendeeObject, extenderSite, cookie);
                }
            }
            else if (StringComparer.OrdinalIgnoreCase.Compare(extenderName, SLProject.ProjectCfgExtenderName) == 0 &&
                StringComparer.OrdinalIgnoreCase.Compare(extenderCATID, _ProjectCfgBrowseCATID) == 0)
            {
                SLProject project = GetProjectFromExtendee(extendeeObject);
                if (project != null)
                {
                    return project.GetProjectCfgExtender(extendeeObject, extenderSite, cookie);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same name and category test as GetExtender, but only checks that the extendee
        /// resolves to an SLProject, without creating an extender.
        /// </summary>
        public bool CanExtend(string extenderCATID, string extenderName, object extendeeObject)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CanExtend");
            if (StringComparer.OrdinalIgnoreCase.Compare(extenderName, SLProject.ProjectExtenderName) == 0 &&
                (StringComparer.OrdinalIgnoreCase.Compare(extenderCATID, _ProjectAutomationCATID) == 0 ||
                StringComparer.OrdinalIgnoreCase.Compare(extenderCATID, _ProjectBrowseCATID) == 0))
            {
                if (GetProjectFromExtendee(extendeeObject) != null)
                {
                    return true;
                }
            }
            else if (StringComparer.OrdinalIgnoreCase.Compare(extenderName, SLProject.ProjectCfgExtenderName) == 0 &&
                StringComparer.OrdinalIgnoreCase.Compare(extenderCATID, _ProjectCfgBrowseCATID) == 0)
            {
                if (GetProjectFromExtendee(extendeeObject) != null)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        internal async Task<bool> RegisterExtenderProviderAsync(SLPackage package)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var dte = await package.GetServiceAsync<DTE>();
            if (dte != null)
            {
                _cookie = dte.ObjectExtenders.RegisterExtenderProvider(_ProjectBrowseCATID, SLProject.ProjectExtenderName, this, "");
                _cfgCookie = dte.ObjectExtenders.RegisterExtenderProvider(_ProjectCfgBrowseCATID, SLProject.ProjectCfgExtenderName, this, "");
            }

            // Success needs both cookies to be nonzero; if DTE is unavailable the cookies keep
            // their earlier values, so a first call returns false.
            return (_cookie != 0 && _cfgCookie != 0);
        }

        internal async Task UnRegisterExtenderProviderAsync(SLPackage package)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var dte = await package.GetServiceAsync<DTE>();
            if (dte != null)
            {
                if (_cookie != 0)
                {
                    dte.ObjectExtenders.UnregisterExtenderProvider(_cookie);
                    // Zeroing the cookie makes a second unregister call a no-op.
                    _cookie = 0;
                }

                if (_cfgCookie != 0)
                {
                    dte.ObjectExtenders.UnregisterExtenderProvider(_cfgCookie);
                    _cfgCookie = 0;
                }
            }
        }
        /// <summary>
        /// Returns null when the extendee is neither kind of browse object, when the lookup fails,
        /// or when the hierarchy is null; otherwise it returns whatever GetProjectFromIVsHierarchy
        /// gives, which may also be null.
        /// </summary>
        internal static SLProject GetProjectFromExtendee(object extendeeObject)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetProjectFromExtendee");
            SLProject project = null;
            IVsHierarchy hierarchy;
            uint id;

            if (NativeMethods.Succeeded(GetHierarchyAndItemidFromExtendee(extendeeObject, out hierarchy, out id)) && hierarchy != null)
            {
                project = SLProject.GetProjectFromIVsHierarchy(hierarchy);
            }

            return project;
        }

        /// <summary>
        /// Returns E_FAIL with a null hierarchy and VSITEMID_NIL when the object is neither an
        /// IVsBrowseObject nor an IVsCfgBrowseObject; an object that implements both is treated as
        /// an IVsBrowseObject.
        /// </summary>
        internal static int GetHierarchyAndItemidFromExtendee(object extendeeObject, out IVsHierarchy hierarchy, out uint itemid)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetHierarchyAndItemidFromExtendee");
            var hr = NativeMethods.E_FAIL;

            hierarchy = null;
            itemid = NativeMethods.VSITEMID_NIL;

            var bro = extendeeObject as IVsBrowseObject;
            if (bro != null)
            {
                hr = bro.GetProjectItem(out hierarchy, out itemid);
            }
            else
            {
                var cfgBro = extendeeObject as IVsCfgBrowseObject;
                if (cfgBro != null)
                {
                    hr = cfgBro.GetProjectItem(out hierarchy, out itemid);
                }
            }
            return hr;
        }
    }
}
