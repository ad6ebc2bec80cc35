/*
 * Shows the environment's project item picker for a hierarchy and returns the chosen item as an
 * application-relative URL.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class ProjectItemSelector
    {
        /// <summary>
        /// The private constructor leaves the static method as the only way to use the class.
        /// </summary>
        private ProjectItemSelector()
        {
        }

        /// <summary>
        /// Returns E_FAIL, a null URL and canceled false if the hierarchy is null, has no site, or
        /// the selector cannot be created; otherwise it returns the selector's own HRESULT.
        /// JoinableTaskFactory.Run blocks until the async creation finishes.
        /// </summary>
        public static int SelectItem(IVsHierarchy hierarchy, string filter, string title, string strRelUrlToSelect, out string appRelUrlOfSelectedItem, out bool canceled)
        {
            ThreadHelper.ThrowIfNotOnUIThread("SelectItem");
            appRelUrlOfSelectedItem = null;
            canceled = false;
            var hr = NativeMethods.E_FAIL;

            if (hierarchy != null)
            {
                hierarchy.GetSite(out IServiceProvider site);
                if (site != null)
                {
                    var itemSelector = ThreadHelper.JoinableTaskFactory.Run(async () => {
                        return await SLUtil.CreateSitedInstanceAsync<IProjectItemSelector>(site, typeof(ProjectItemSelector_Class).GUID);
                    });
                    if (itemSelector != null)
                    {
                        hr = itemSelector.SelectItem(hierarchy, NativeMethods.VSITEMID_NIL, filter, title, (uint)ProjectItemSelectorFlags.PISF_ReturnAppRelativeUrls, null, strRelUrlToSelect, null, out appRelUrlOfSelectedItem, out canceled);
                    }
                }
            }
            return hr;
        }
    }
}
