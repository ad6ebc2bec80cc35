/*
 * Checks how the package starts and how its projects live. It registers its project factories, and
 * an opened project comes back as SLProject with an extender that exposes the project file's
 * properties. Changes made through the extender, and debug settings, must persist. Finalizing
 * objects on another thread must remove the project from the active list. It also covers loading
 * without the runtime and upgrading an old import.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void PackageRegistersItsThreeFactories()
        {
            using (var ide = new TestIde())
            {
                // FindPackage, given the package class's GUID, must return the same instance that
                // SLPackage.Package holds.
                Assert.Same(SLPackage.Package, ide.Ide.FindPackage(typeof(SLPackage).GUID));
                // ProjectFactories is keyed by factory GUID; the general factory and both language
                // factories must all be present.
                var types = ide.Ide.ProjectFactories.Select(f => f.Key).ToList();
                Assert.Contains(typeof(SLProjectFactory).GUID, types);
                Assert.Contains(typeof(CSSLProjectFactory).GUID, types);
                Assert.Contains(typeof(VBSLProjectFactory).GUID, types);
            }
        }

        [Fact]
        public void OpenFlavorsTheProjectAndItsPropertiesReadTheFile()
        {
            using (var ide = new TestIde())
            {
                var hierarchy = ide.Ide.OpenProject(ide.WriteProject());
                Assert.IsType<SLProject>(hierarchy);
                var extender = ide.Ide.ProjectExtender(hierarchy);
                // XapFilename is read through TypeDescriptor and must match the App.xap that
                // WriteProject wrote.
                Assert.Equal("App.xap", TypeDescriptor.GetProperties(extender)["XapFilename"].GetValue(extender));
            }
        }

        [Fact]
        public void PropertySetThroughTheExtenderLandsInTheProjectFile()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var hierarchy = ide.Ide.OpenProject(file);
                var extender = (SLProjectExtender)ide.Ide.ProjectExtender(hierarchy);
                // The extender takes the name without an extension and stores it with .xap
                // appended.
                extender.XapFilename = "Other";
                ide.Ide.Solution.SaveSolutionElement(0, hierarchy, 0);
                Assert.Contains("<XapFilename>Other.xap</XapFilename>", File.ReadAllText(file));

                // The IDE moves the project to version 3 before anything was built: there is no intermediate folder yet.
                Assert.Equal(VSConstants.S_OK, hierarchy.SetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID4.VSHPROPID_TargetFrameworkMoniker, "Silverlight,Version=v3.0"));
                // Setting the moniker on the root writes only its version part, v3.0, into
                // TargetFrameworkVersion.
                ide.Ide.Solution.SaveSolutionElement(0, hierarchy, 0);
                Assert.Contains("<TargetFrameworkVersion>v3.0</TargetFrameworkVersion>", File.ReadAllText(file));
            }
        }

        [Fact]
        public void AProjectItsExtenderAndItsSolutionEventsFinalizedOffTheUIThreadAreDisposedOnIt()
        {
            using (var ide = new TestIde())
            {
                var hierarchy = ide.Ide.OpenProject(ide.WriteProject());
                var project = (SLProject)hierarchy;
                // The garbage collector finalizes what nobody disposed on its own thread.
                foreach (object collected in new[] { ide.Ide.ProjectExtender(hierarchy), new ProjectSolutionEvents(project), project })
                    Task.Run(() => collected.GetType().GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(collected, null)).Wait();
                // Yielding inside JoinableTaskFactory.Run gives work queued for the UI thread a
                // chance to run before the active list is checked.
                ThreadHelper.JoinableTaskFactory.Run(async () => await Task.Yield());
                // Once its finalization has been handled, the project must no longer be among
                // GetActiveProjects.
                Assert.DoesNotContain(project, SLProject.GetActiveProjects().Cast<object>());
            }
        }

        [Fact]
        public void DebugSettingsSavedToTheUserFileLoadBack()
        {
            using (var first = new TestIde())
            {
                string file = first.WriteProject();
                var extender = (SLProjectExtender)first.Ide.ProjectExtender(first.Ide.OpenProject(file));
                extender.StartPageUrl = "Start.html";
                extender.StartCmdLineArguments = "-x";
                // The save is given a null hierarchy, and afterwards the settings file must exist
                // beside the project as file + .user.
                first.Ide.Solution.SaveSolutionElement(0, null, 0);
                Assert.True(File.Exists(file + ".user"));
                // The first IDE's folder survives until its using block ends, so the second IDE
                // can open the same project and read the values back from disk.
                first.Ide.Close();
                using (var second = new TestIde())
                {
                    extender = (SLProjectExtender)second.Ide.ProjectExtender(second.Ide.OpenProject(file));
                    Assert.Equal("Start.html", extender.StartPageUrl);
                    Assert.Equal("-x", extender.StartCmdLineArguments);
                }
            }
        }

        [Fact]
        public void WithoutTheRuntimeTheLinkDialogShowsAndTheLoadStops()
        {
            using (var ide = new TestIde(runtime: false))
            {
                // Without the runtime OpenProject returns null, and the log holds the link
                // dialog's text.
                Assert.Null(ide.Ide.OpenProject(ide.WriteProject()));
                Assert.Contains("go.example/fwlink", ide.Printed);
            }
        }

        [Fact]
        public void UpgradeRewritesAnOldImport()
        {
            using (var ide = new TestIde())
            {
                // Passing v4.0 puts a fixed version folder in the Import path in place of
                // $(SilverlightVersion); UpgradeProject must put the variable back and log the
                // upgrade.
                string file = ide.WriteProject(import: "v4.0");
                Assert.True(ide.Ide.UpgradeProject(file));
                string text = File.ReadAllText(file);
                Assert.Contains(@"Silverlight\$(SilverlightVersion)\Microsoft.Silverlight.CSharp.targets", text);
                Assert.Contains("upgrade log:", ide.Printed);
            }
        }
    }
}
