/*
 * A COM-registered page shell for the Debug tab: it supplies the tab's localized title, reports
 * DebugPropertyPage as its control type and creates that control.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Silverlight
{
	[Guid("503DCF80-0135-420e-AC74-A17E64A1F9AF")]
	internal sealed class DebugPropertyPageComClass : Microsoft.VisualStudio.Editors.PropertyPages.VBPropPageBase 
	{
		protected override string Title
		{
			get
			{
				return SR.GetString("Project_DebugPropertyTab");
			}
		}

		protected override System.Type ControlType
		{
			get
			{
				return typeof(Microsoft.VisualStudio.Silverlight.DebugPropertyPage);
			}
		}

        /// <summary>
        /// Each call returns a new page instance.
        /// </summary>
        protected override System.Windows.Forms.Control CreateControl()
        {
            return new Microsoft.VisualStudio.Silverlight.DebugPropertyPage();
        }
    }
}
