/*
 * Declares enums for a project's debug start action, the dispatch ids of its automation
 * properties, and its optional features.
 */
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Members have no explicit values, so they are 0, 1 and 2 in declaration order; reordering
    /// them changes their numbers.
    /// </summary>
    internal enum StartAction
    {
        DynamicPage,
        SpecificPage,
        OfflineApplication
    }

    /// <summary>
    /// The ids run without gaps from 1 to 22, so no property uses dispatch id 0.
    /// </summary>
    internal enum SilverlightProject_DispID
    {
        StartPageUrl = 1,
        DebugStartAction = 2,
        StartExternalProgram = 3,
        StartExternalUrl = 4,
        StartCmdLineArguments = 5,
        StartWorkingDirectory = 6,
        AspNetDebugging = 7,
        NativeDebugging = 8,
        SQLDebugging = 9,
        BrowseURL = 10,
        BuildManifest = 11,
        ManifestTemplate = 12,
        XapOutputs = 13,
        XapFilename = 14,
        AppEntryObject = 15,
        IsSilverlightApplication = 16,
        LinkedServerProject = 17,
        UsePlatformExtensions = 18,
        EnableOutOfBrowser = 19,
        OutOfBrowserProjectToDebug = 20,
        IsRFC3161TimestampUrl = 21,
        RequireInBrowserElevation = 22
    }

    /// <summary>
    /// This is the only public enum here; its members count up from RIAServices at 0 to
    /// InBrowserElevation at 6.
    /// </summary>
    public enum SLFeature
    {
        RIAServices,
        OutOfBrowser,
        PlatformExtensions,
        ElevatedOutOfBrowser,
        OOBEmulation,
        SignedXapFiles,
        InBrowserElevation
    }
}
