namespace Microsoft.VisualStudio.Silverlight
{
    using EnvDTE;
    /// <summary>
    /// ICodeElementFilter is used to filter a code element class
    /// </summary>
    internal interface ICodeElementFilter
    {
        /// <summary>
        /// bool returning if we are allowed to continue
        /// </summary>
        bool Continue { get; }
        /// <summary>
        /// Returns true of a code element passes
        /// </summary>
        bool MatchFilter(CodeElement codeElement);
        /// <summary>
        /// Method for returning addas state
        /// </summary>
        object AddAs(CodeElement codeElement);
    }
}
