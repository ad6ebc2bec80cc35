using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Walks the running document table and hands out, one by one, the open documents that
    /// belong to one project.
    /// </summary>
    internal class OpenProjectDocumentEnum
    {
        private readonly SLProject _project;
        private IVsRunningDocumentTable _rdt;
        private IEnumRunningDocuments _documents;
        private bool _started;

        public OpenProjectDocumentEnum(SLProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The next open document of the project, or null when there are no more.
        /// </summary>
        public async Task<VsHierarchyItem> NextAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (!_started)
            {
                _started = true;
                _rdt = await _project.GetServiceAsync<IVsRunningDocumentTable>();
                if (_rdt == null || NativeMethods.Failed(_rdt.GetRunningDocumentsEnum(out _documents)))
                {
                    _documents = null;
                }
            }
            if (_documents == null)
            {
                return null;
            }

            uint[] cookies = new uint[1];
            while (_documents.Next(1, cookies, out uint fetched) == VSConstants.S_OK && fetched == 1)
            {
                IVsHierarchy hierarchy = null;
                uint itemid = VSConstants.VSITEMID_NIL;
                IntPtr docData = IntPtr.Zero;
                try
                {
                    _rdt.GetDocumentInfo(cookies[0], out uint flags, out uint readLocks, out uint editLocks,
                                         out string moniker, out hierarchy, out itemid, out docData);
                }
                finally
                {
                    if (docData != IntPtr.Zero)
                    {
                        Marshal.Release(docData);
                    }
                }
                // A document belongs to the project whether it was registered by the project or by
                // its base project.
                if (hierarchy != null && itemid != VSConstants.VSITEMID_NIL &&
                    (SLProject.GetProjectFromIVsHierarchy(hierarchy) == _project || hierarchy == _project.RootHierarchyItem.Hierarchy))
                {
                    return new VsHierarchyItem(itemid, hierarchy);
                }
            }
            _documents = null;
            return null;
        }
    }
}
