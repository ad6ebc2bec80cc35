// Stand-in for the IDE's item picker (IProjectItemSelector, created by the class ID of ProjectItemSelector_Class):
// instead of showing the project's items it picks the item that the setting IDESTANDIN_PICK_ITEM names (a path
// relative to the project folder); with the setting unset the user cancels. It prints what it was asked.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface IProjectItemSelector
    {
        /// <summary>
        /// Lets the user pick an item of the hierarchy. grfFlags 0 asks for an application-relative URL ("~/dir/page.html").
        /// </summary>
        int SelectItem(IVsHierarchy pHier, uint itemid, string pszFilter, string pszTitle, uint grfFlags,
            string pszDocumentUrl, string pszRelUrlToSelect, string pszUrlBase, out string pbstrSelectedUrl, out bool pfCanceled);
    }

    [Guid("3D350329-E4BC-4505-ACD8-EDF08AB9972C")]
    public class ProjectItemSelector_Class : IProjectItemSelector, IObjectWithSite
    {
        public const string PickItemSetting = "IDESTANDIN_PICK_ITEM";

        public void SetSite(object pUnkSite)
        {
        }

        /// <summary>
        /// Picks the project item that the setting names. An item that the project does not hold is refused
        /// (E_FAIL, cancelled), as the picker only offers the project's items.
        /// </summary>
        public int SelectItem(IVsHierarchy pHier, uint itemid, string pszFilter, string pszTitle, uint grfFlags,
            string pszDocumentUrl, string pszRelUrlToSelect, string pszUrlBase, out string pbstrSelectedUrl, out bool pfCanceled)
        {
            pbstrSelectedUrl = null;
            string pick = Environment.GetEnvironmentVariable(PickItemSetting);
            Console.WriteLine("item picker: {0} [{1}], current \"{2}\": {3}", pszTitle, pszFilter, pszRelUrlToSelect,
                string.IsNullOrEmpty(pick) ? "cancelled" : "picks \"" + pick + "\"");
            pfCanceled = string.IsNullOrEmpty(pick);
            if (pfCanceled)
                return VSConstants.S_OK;

            object projectDir;
            uint pickedId;
            string relative = pick.Replace('\\', '/').TrimStart('/');
            if (pHier.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectDir, out projectDir) < 0
                || pHier.ParseCanonicalName(Path.GetFullPath(Path.Combine((string)projectDir, relative.Replace('/', Path.DirectorySeparatorChar))), out pickedId) < 0)
            {
                Console.WriteLine("item picker: the project has no item \"{0}\"", pick);
                pfCanceled = true;
                return VSConstants.E_FAIL;
            }
            // Only application-relative URLs are asked for (grfFlags 0).
            pbstrSelectedUrl = "~/" + relative;
            return VSConstants.S_OK;
        }
    }
}
