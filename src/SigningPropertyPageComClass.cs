using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// The COM class ID through which the development environment creates the signing page.
	/// </summary>
	[Guid("977A8870-F151-4487-931E-94770DFA5D09")]
	internal sealed class SigningPropertyPageComClass : Microsoft.VisualStudio.Editors.PropertyPages.VBPropPageBase
	{
		protected override string Title
		{
			get
			{
				return SR.GetString("PPG_SigningTitle");
			}
		}

		protected override System.Type ControlType
		{
			get
			{
				return typeof(Microsoft.VisualStudio.Silverlight.SigningPropertyPage);
			}
		}

        /// <summary>
        /// Returns a new page control each time it is called.
        /// </summary>
        protected override System.Windows.Forms.Control CreateControl()
        {
            return new Microsoft.VisualStudio.Silverlight.SigningPropertyPage();
        }
    }
}
