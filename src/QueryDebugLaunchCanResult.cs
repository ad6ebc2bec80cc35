namespace Microsoft.VSPackageHelper
{
    /// <summary>
    /// The answer a project configuration gives to QueryDebugLaunch in pfCanLaunch.
    /// </summary>
    internal enum QueryDebugLaunchCanResult
    {
        CanNot = 0,
        Can = 1,
    }
}
