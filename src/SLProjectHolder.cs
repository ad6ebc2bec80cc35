/*
 * Wraps one SLProject in a holder that exposes it read-only.
 */
using EnvDTE80;

namespace Microsoft.VisualStudio.Silverlight {
	internal class SLProjectHolder {
		private readonly SLProject _project;
		public SLProject Project {
			get { return _project; }
		}

		public SLProjectHolder(SLProject project) {
			_project = project;
		}
	}
}
