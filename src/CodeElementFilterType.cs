/*
 * Matches only public classes that derive from the given full type name and returns the matched
 * element itself. Continue stays true, so the search goes on after a match.
 */
using EnvDTE;

namespace Microsoft.VisualStudio.Silverlight
{
	internal class CodeElementFilterType : ICodeElementFilter
	{
		readonly string _fullTypeName;

		public virtual bool Continue => true;

		internal CodeElementFilterType(string fullTypeName)
		{
			_fullTypeName = fullTypeName;
		}

		public virtual bool MatchFilter(CodeElement codeElement)
		{
			Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread(nameof(MatchFilter));
			// Non-class elements return false here, before the casts to CodeClass and CodeType are
			// reached.
			if (codeElement.Kind == vsCMElement.vsCMElementClass
                && ((CodeClass)codeElement).Access == vsCMAccess.vsCMAccessPublic)
			{
				return ((CodeType)codeElement)?.get_IsDerivedFrom(_fullTypeName) ?? false;
			}

			return false;
		}

		public virtual object AddAs(CodeElement codeElement)
		{
			return codeElement;
		}
	}
}
