/*
 * Tests the version and feature checks of SLPackage, and the file-kind and reference rules of
 * SLProject, against the test IDE. Some tests first write keys under HKLM and delete them in
 * finally. false is passed so that a key already gone does not throw. Async package calls are run
 * to completion through the Run helper so that a Fact can assert on their results.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Silverlight;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class PackageTests
    {
        // The test registry is shared by the tests of one run: keys that a test adds are removed again.
        const string SdkRoot = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight\";

        /// <summary>
        /// Blocks on the async call through the JoinableTaskFactory and returns its result.
        /// </summary>
        static T Run<T>(Func<System.Threading.Tasks.Task<T>> task)
        {
            return ThreadHelper.JoinableTaskFactory.Run(task);
        }

        [Fact]
        public void RuntimeVersionCountsWithOrWithoutVAndByMajorMinor()
        {
            using (new TestIde())
            {
                // The stand-in installs runtime 5.1.50918.0.
                Assert.True(SLPackage.IsSLRuntimeOrNewerInstalled("5.0"));
                // The leading v is optional. 5.0 and v5.1 are at or below the installed
                // 5.1.50918.0, while 5.2 and v6.0 lie above it.
                Assert.True(SLPackage.IsSLRuntimeOrNewerInstalled("v5.0"));
                Assert.True(SLPackage.IsSLRuntimeOrNewerInstalled("v5.1"));
                Assert.False(SLPackage.IsSLRuntimeOrNewerInstalled("5.2"));
                Assert.False(SLPackage.IsSLRuntimeOrNewerInstalled("v6.0"));
            }
        }

        [Fact]
        public void InstalledFrameworksAreTheSdkVersionsWhoseReferenceFolderExists()
        {
            using (var ide = new TestIde())
            {
                var package = SLPackage.Package;
                try
                {
                    // v4.0 points at a folder created here, so it counts as installed.
                    using (var key = Registry.LocalMachine.CreateSubKey(SdkRoot + @"v4.0\ReferenceAssemblies"))
                        key.SetValue("", Directory.CreateDirectory(Path.Combine(ide.Folder, "v4")).FullName);
                    // v3.0 points at a path that is never created, so it is left out.
                    using (var key = Registry.LocalMachine.CreateSubKey(SdkRoot + @"v3.0\ReferenceAssemblies"))
                        key.SetValue("", Path.Combine(ide.Folder, "missing"));
                    // Tools has no version and does not show up in the list.
                    Registry.LocalMachine.CreateSubKey(SdkRoot + "Tools").Close();

                    // The stand-in installs SDK v5.0 with the IDE's designer host for it.
                    var frameworks = Run(() => package.GetInstalledSLFrameworksAsync(true));
                    // The list goes 4.0, then 5.0, and only 5.0, which has a designer host, is
                    // SupportedByVs.
                    Assert.Equal(new[] { "4.0 False", "5.0 True" }, frameworks.Select(f => f.Version + " " + f.SupportedByVs));
                    // The newest framework is 5.0 although runtime 5.1 is installed, because
                    // frameworks come from the SDK keys; for the same reason v5.1 is false.
                    Assert.Equal(new Version(5, 0), Run(() => package.GetNewestInstalledSLFrameworkAsync()).Version);
                    Assert.True(Run(() => package.IsSLFrameworkOrNewerInstalledAsync("v4.0")));
                    Assert.True(Run(() => package.IsSLFrameworkOrNewerInstalledAsync("5.0")));
                    Assert.False(Run(() => package.IsSLFrameworkOrNewerInstalledAsync("v5.1")));
                }
                finally
                {
                    foreach (string key in new[] { "v4.0", "v3.0", "Tools" })
                        Registry.LocalMachine.DeleteSubKeyTree(SdkRoot + key, false);
                }
            }
        }

        [Fact]
        public void FeaturesStartAtTheirFirstVersionAndRiaServicesNeedTheirInstall()
        {
            using (new TestIde())
            {
                // Each feature starts at its first version: OutOfBrowser at 3.0,
                // ElevatedOutOfBrowser at 4.0 (also through the Version overload), and
                // InBrowserElevation at 5.0. SignedXapFiles is not yet there at 3.0.
                Assert.False(SLPackage.SLVersionSupportsFeature(SLFeature.OutOfBrowser, "v2.0"));
                Assert.True(SLPackage.SLVersionSupportsFeature(SLFeature.OutOfBrowser, "v3.0"));
                Assert.False(SLPackage.SLVersionSupportsFeature(SLFeature.SignedXapFiles, "3.0"));
                Assert.True(SLPackage.SLVersionSupportsFeature(SLFeature.ElevatedOutOfBrowser, new Version(4, 0)));
                Assert.False(SLPackage.SLVersionSupportsFeature(SLFeature.InBrowserElevation, "v4.0"));
                Assert.True(SLPackage.SLVersionSupportsFeature(SLFeature.InBrowserElevation, "v5.0"));
                // Without the install key, RIA Services are unsupported whatever the version.
                Assert.False(SLPackage.SLVersionSupportsFeature(SLFeature.RIAServices, "v4.0"));
                try
                {
                    // With the install key naming v4.0, only that version passes: v3.0 below it
                    // and v5.0 above it both fail.
                    using (var key = Registry.LocalMachine.CreateSubKey(Constants.RiaServicesInstallKey))
                        key.SetValue(Constants.RiaServicesSupportedSLVersionKey, "v4.0");
                    Assert.False(SLPackage.SLVersionSupportsFeature(SLFeature.RIAServices, "v3.0"));
                    Assert.True(SLPackage.SLVersionSupportsFeature(SLFeature.RIAServices, "v4.0"));
                    Assert.False(SLPackage.SLVersionSupportsFeature(SLFeature.RIAServices, "v5.0"));
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(Constants.RiaServicesInstallKey, false);
                }
            }
        }

        [Fact]
        public void FileKindsFollowTheExtensionInAnyCase()
        {
            using (var ide = new TestIde())
            {
                var project = (SLProject)ide.Ide.OpenProject(ide.WriteProject());
                // The extension counts in any case, and a path with a folder part is accepted.
                Assert.True(project.CanHaveCodeBehind("Views/Page.XAML"));
                Assert.True(project.NeedsXamlGenerator("Page.xaml"));
                // A code-behind file cannot have code-behind of its own.
                Assert.False(project.CanHaveCodeBehind("Page.xaml.cs"));
                // .html and .htm pages can be start pages and previews, while a XAML file cannot
                // be a start page.
                Assert.True(project.SupportsStartPage("Default.html"));
                Assert.True(project.SupportsPreview("Index.htm"));
                Assert.False(project.SupportsStartPage("Page.xaml"));
                // PNG maps to Resource and ClientConfig to Content. A .cs file and a name without
                // an extension both get null.
                Assert.Equal("Resource", project.GetDefaultItemType("Logo.PNG"));
                Assert.Equal("Content", project.GetDefaultItemType("ServiceReferences.ClientConfig"));
                Assert.Null(project.GetDefaultItemType("Code.cs"));
                Assert.Null(project.GetDefaultItemType("README"));
            }
        }

        [Fact]
        public void AReferenceToAnAssemblyThatReferencesTheDesktopMscorlibIsRemovedAgain()
        {
            using (var ide = new TestIde())
            {
                var root = new VsHierarchyItem(ide.Ide.OpenProject(ide.WriteProject()));
                // Tests.dll references the desktop mscorlib; xunit.assert.dll (netstandard) references none.
                root.References.Add(typeof(PackageTests).Assembly.Location);
                root.References.Add(typeof(Assert).Assembly.Location);
                // Of the two adds, only xunit.assert remains. The removed Tests.dll shows up in
                // the printed output.
                Assert.Equal(new[] { "xunit.assert" }, root.References.Cast<VSLangProj.Reference>().Select(r => r.Name));
                Assert.Contains("Tests.dll", ide.Printed);
            }
        }
    }
}
