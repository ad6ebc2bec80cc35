using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// Class which implements factory for CSharp silverlight projects.
	/// </summary>
	[Guid("66E200F7-60E8-4616-90F5-E52B2F2F8298")]
	internal class CSSLProjectFactory : SLProjectFactory
	{
		public CSSLProjectFactory(SLPackage package)
			: base(package)
		{
		}
	}
}
