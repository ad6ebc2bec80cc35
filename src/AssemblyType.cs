namespace Microsoft.VisualStudio.Silverlight
{
    
    
    /// <summary>
    /// This class determines information about the type of an assembly
    /// </summary>
    internal enum AssemblyType
    {
        
        /// <summary>
        /// Assembly is Silverlight
        /// </summary>
        Silverlight,
        
        /// <summary>
        /// Assembly is not silverlight
        /// </summary>
        NotSilverlight,
        
        /// <summary>
        /// Failed to find the assembly type
        /// </summary>
        DontKnow,
    }
}
