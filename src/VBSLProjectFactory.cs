/*
 * Passes the package to SLProjectFactory and adds nothing else; its Guid attribute gives it a
 * fixed COM class identity.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Silverlight
{
    [Guid("D236E6CA-A73B-4ede-86F5-9BC20A84EF90")]
    internal class VBSLProjectFactory : SLProjectFactory
    {
        #region Constructor

        public VBSLProjectFactory(SLPackage package)
            : base(package)
        {
        }

        #endregion
    }
}
