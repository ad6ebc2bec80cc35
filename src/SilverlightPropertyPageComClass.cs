using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// The COM class ID through which the development environment creates the SL page.
	/// </summary>
	[Guid("0F270B1B-86A0-4F2F-A66F-0A15D2643152")]
	internal sealed class SilverlightPropertyPageComClass : Microsoft.VisualStudio.Editors.PropertyPages.VBPropPageBase
	{
		protected override string Title
		{
			get
			{
				return SR.GetString("Project_SilverlightPropertyTab");
			}
		}

		protected override System.Type ControlType
		{
			get
			{
				return typeof(Microsoft.VisualStudio.Silverlight.SilverlightPropertyPage);
			}
		}

        /// <summary>
        /// Returns a new page control each time it is called.
        /// </summary>
        protected override System.Windows.Forms.Control CreateControl()
        {
            return new Microsoft.VisualStudio.Silverlight.SilverlightPropertyPage();
        }
    }
}
