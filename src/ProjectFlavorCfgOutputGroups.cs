/*
 * Wraps some standard output groups of a flavored project configuration so that SLProject can
 * adjust their file lists. CustomizeOutputGroup reads the group's canonical name. For one of five
 * names, it hands back a VsOutputGroupWrapper built on the original group and the project. Any
 * other group is left alone.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class ProjectFlavorCfgOutputGroups : IVsProjectFlavorCfgOutputGroups
    {
        private readonly SLProject _project;

        public ProjectFlavorCfgOutputGroups(SLProject project)
        {
            _project = project;
        }

        #region IVsProjectFlavorCfgOutputGroups

        public int CustomizeOutputGroup(IVsOutputGroup pIn, out IVsOutputGroup pOut)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CustomizeOutputGroup");

            pOut = null;
            // A null input gives E_POINTER and a known group gives S_OK with the wrapper. An
            // unknown name or a failed name lookup gives E_NOTIMPL with pOut null, so the group
            // stays uncustomized.
            if (pIn == null)
            {
                return VSConstants.E_POINTER;
            }
            var hr = NativeMethods.E_NOTIMPL;
            if (NativeMethods.Succeeded(pIn.get_CanonicalName(out string canonicalName)))
            {
                if ((string.Compare(canonicalName, "Built", System.StringComparison.OrdinalIgnoreCase) == 0) ||
                    (string.Compare(canonicalName, "LocalizedResourceDlls", System.StringComparison.OrdinalIgnoreCase) == 0) ||
                    (string.Compare(canonicalName, "Symbols", System.StringComparison.OrdinalIgnoreCase) == 0) ||
                    (string.Compare(canonicalName, "Documentation", System.StringComparison.OrdinalIgnoreCase) == 0) ||
                    (string.Compare(canonicalName, "XmlSerializer", System.StringComparison.OrdinalIgnoreCase) == 0)
                    )
                {
                    // Customize these output groups since we need to update the file list
                    pOut = new VsOutputGroupWrapper(pIn, _project);
                    hr = NativeMethods.S_OK;
                }
            }
            return hr;
        }

        #endregion
    }
}
