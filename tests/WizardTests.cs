/*
 * Runs the project and item templates and the SilverlightProjectSelector link dialog against a
 * TestIde. Project tests go through Solution.AddFromTemplate or Templates.NewProject and check the
 * files written, the link in the web project and the startup project. Item tests run
 * Templates.NewItem on an opened project. OpenWebProject writes a minimal web application project,
 * so the dialog and the application wizard have a web project to pick and link. The SDK-version
 * test adds registry keys and removes them again in its finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IdeStandIn;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Microsoft.VisualStudio.Web.Silverlight;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>The template wizards as the IDE runs them (through the template stand-in), and the link dialog.</summary>
    public class WizardTests
    {
        /// <summary>
        /// Path of the application project template for a language folder, C# by default.
        /// </summary>
        static string ApplicationTemplate(string language = "CSharp")
        {
            return Templates.ProjectTemplate(language, "SilverlightApplication.vstemplate");
        }

        /// <summary>A web application project of the stand-in, opened in the solution.</summary>
        static IVsHierarchy OpenWebProject(TestIde ide, string name)
        {
            // The web project gets its own subfolder of the test folder, named after it, and holds
            // only its type GUIDs and RootNamespace.
            string dir = Path.Combine(ide.Folder, name);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name + ".csproj");
            File.WriteAllText(file, @"<Project ToolsVersion=""4.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup>
    <ProjectTypeGuids>{349c5851-65df-11da-9384-00065b846f21};{fae04ec0-301f-11d3-bf4b-00c04f79efbc}</ProjectTypeGuids>
    <RootNamespace>" + name + @"</RootNamespace>
  </PropertyGroup>
</Project>");
            return ide.Ide.OpenProject(file);
        }

        [Fact]
        public void NewApplicationWithANewWebProjectWritesBothProjectsTheLinkAndTheTestPage()
        {
            using (var ide = new TestIde())
            {
                // The last argument true makes the add exclusive, with nothing else in the
                // solution, so the wizard creates its own Hello.Web project beside Hello.
                ide.Ide.Solution.AddFromTemplate(ApplicationTemplate("VisualBasic"), Path.Combine(ide.Folder, "Hello"), "Hello", true);

                string application = Path.Combine(ide.Folder, "Hello", "Hello.vbproj");
                string web = Path.Combine(ide.Folder, "Hello.Web", "Hello.Web.csproj");
                Assert.Contains("<TargetFrameworkVersion>v5.0</TargetFrameworkVersion>", File.ReadAllText(application));
                Assert.Contains("x:Class=\"Hello.MainPage\"", File.ReadAllText(Path.Combine(ide.Folder, "Hello", "MainPage.xaml")));
                string webText = File.ReadAllText(web);
                // The web project's SilverlightApplicationList entry ends with the relative path
                // to the application, the ClientBin folder and False.
                Assert.Contains("|..\\Hello\\Hello.vbproj|ClientBin|False</SilverlightApplicationList>", webText);
                Assert.Contains("<StartPageUrl>HelloTestPage.aspx</StartPageUrl>", webText);
                Assert.Contains("ClientBin/Hello.xap", File.ReadAllText(Path.Combine(ide.Folder, "Hello.Web", "HelloTestPage.html")));
                // The startup project must be the web project that hosts the test page.
                Assert.EndsWith("Hello.Web.csproj", (string)ide.Ide.Solution.StartupProjects);
                // The wizard ends by opening MainPage.xaml, which shows up in the log.
                Assert.Contains("open " + Path.Combine(ide.Folder, "Hello", "MainPage.xaml"), ide.Printed);
            }
        }

        [Fact]
        public void WithoutTheRuntimeTheWizardShowsTheDownloadLinksAndWritesNothing()
        {
            using (var ide = new TestIde(runtime: false))
            {
                // The add must fail with a COMException; unchecked turns the expected HRESULT into
                // the signed int that ErrorCode holds.
                var e = Assert.Throws<COMException>(() => ide.Ide.Solution.AddFromTemplate(ApplicationTemplate(), Path.Combine(ide.Folder, "Hello"), "Hello", true));
                Assert.Equal(unchecked((int)0x80004004), e.ErrorCode);
                Assert.Contains("go.microsoft.com/fwlink", ide.Printed);
                // Nothing is left behind: no project folder and no project in the solution.
                Assert.False(Directory.Exists(Path.Combine(ide.Folder, "Hello")));
                Assert.Empty(ide.Ide.Solution.Projects);
            }
        }

        [Fact]
        public void AddedToASolutionWithAWebProjectTheApplicationIsHostedThere()
        {
            using (var ide = new TestIde())
            {
                var site = OpenWebProject(ide, "Site");
                // Not exclusive: the project joins the open solution, so the dialog offers its web project (and picks it).
                ide.Ide.Solution.AddFromTemplate(ApplicationTemplate(), Path.Combine(ide.Folder, "App"), "App", false);

                // Links.Single requires exactly one link on the existing web project, and it must
                // name App.
                Assert.Contains("App", ((WebProject)ide.Ide.Solution.BaseOf(site)).Links.Single());
                // No App.Web project is created, and the test page is written into Site instead.
                Assert.False(Directory.Exists(Path.Combine(ide.Folder, "App.Web")));
                Assert.True(File.Exists(Path.Combine(ide.Folder, "Site", "AppTestPage.html")));
            }
        }

        [Fact]
        public void CustomControlAddsItsStyleToGenericXamlAndKeepsTheStylesThere()
        {
            using (var ide = new TestIde())
            {
                var project = ide.Ide.OpenProject(ide.WriteProject(properties: "<RootNamespace>App</RootNamespace>"));
                string template = @"Items\CSharp\CustomControl\CustomControl.vstemplate";
                // Two controls are added in turn, so the second must append its style to the
                // Generic.xaml that the first created.
                Templates.NewItem(ide.Ide, project, template, "First");
                Templates.NewItem(ide.Ide, project, template, "Second");

                string generic = File.ReadAllText(Path.Combine(ide.Folder, "App", "Themes", "Generic.xaml"));
                Assert.Contains("xmlns:local=\"clr-namespace:App\"", generic);
                // First's style must come before Second's, which shows the second add appended
                // rather than replaced or inserted earlier.
                Assert.True(generic.IndexOf("TargetType=\"local:First\"") < generic.IndexOf("TargetType=\"local:Second\""));
                // After both appends the document must still end with its closing
                // ResourceDictionary tag.
                Assert.EndsWith("</ResourceDictionary>", generic.Trim());
                Assert.Contains("public class Second : Control", File.ReadAllText(Path.Combine(ide.Folder, "App", "Second.cs")));
                // Generic.xaml must also be a node of the project, found through FindNode on the
                // base project.
                Assert.NotNull(ide.Ide.Solution.BaseOf(project).FindNode(Path.Combine(ide.Folder, "App", "Themes", "Generic.xaml")));
            }
        }

        [Fact]
        public void XamlPageGetsTheProjectsScriptNamespaceAndOpens()
        {
            using (var ide = new TestIde())
            {
                var project = ide.Ide.OpenProject(ide.WriteProject(properties: "<RootNamespace>Shop</RootNamespace>"));
                Templates.NewItem(ide.Ide, project, @"Items\XamlPage\XamlPage.vstemplate", "Scene");

                // The script object's name is RootNamespace Shop plus the item name Scene.
                Assert.Contains("Shop.Scene = {", File.ReadAllText(Path.Combine(ide.Folder, "App", "Scene.xaml.js")));
                Assert.Contains("open " + Path.Combine(ide.Folder, "App", "Scene.xaml"), ide.Printed);
            }
        }

        [Fact]
        public void ScriptWebGetsTheNewestRuntimesSilverlightJs()
        {
            using (var ide = new TestIde())
            {
                Templates.NewProject(ide.Ide, @"Web\SilverlightScriptWeb\SilverlightScriptWeb.vstemplate", Path.Combine(ide.Folder, "Script"), "Script", true);

                // Silverlight.js must be copied with the exact content of the file that the test
                // runtime install provides, and be listed as Content.
                Assert.Equal("// Silverlight.js of the stand-in SDK\n", File.ReadAllText(Path.Combine(ide.Folder, "Script", "Silverlight.js")));
                Assert.Contains("<Content Include=\"Silverlight.js\" />", File.ReadAllText(Path.Combine(ide.Folder, "Script", "Script.csproj")));
            }
        }

        [Fact]
        public void LinkDialogPicksTheApplicationOfTheSolutionAndTheWebProjectLinksIt()
        {
            using (var ide = new TestIde())
            {
                var application = ide.Ide.OpenProject(ide.WriteProject());
                var site = OpenWebProject(ide, "Site");
                // The selector is built for the Site project with ClientBin as the destination
                // folder.
                using (var selector = new SilverlightProjectSelector("ClientBin", site, null, "C#", false))
                {
                    // ShowDialog returns OK without user input; with one application in the
                    // solution, the dialog chooses Open existing and that project.
                    Assert.Equal(DialogResult.OK, selector.ShowDialog());
                    Assert.Equal(SilverlightProjectSelector.OpenOption.OpenExisting, selector.SelectedOption);
                    Assert.Same(application, selector.SelectedProject);
                    ((IVsSilverlightProjectConsumer)site).LinkToSilverlightProject(selector.DestinationFolder, selector.EnableDebugging, selector.ConfigSpecificFolders, (IVsSilverlightProject)selector.SelectedProject);
                }
                string url, projref;
                bool picked;
                ((IVsSilverlightProjectConsumer2)site).GetSilverlightOutputInfo(0, out url, out picked, out projref);
                Assert.Equal("ClientBin/App.xap", url);
            }
        }

        [Fact]
        public void BothDialogsPreselectTheNewestVersionThatTheIdeSupports()
        {
            const string sdkRoot = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight\";
            using (var ide = new TestIde())
            {
                // SDK 5.1 beside the stand-in's 5.0, and the IDE's designer host for 5.1 only.
                foreach (string key in new[] { "Install Path", "ReferenceAssemblies", @"AssemblyFoldersEx\Silverlight SDK Client Libraries" })
                    using (var sdk = Registry.LocalMachine.OpenSubKey(sdkRoot + @"v5.0\" + key))
                    using (var copy = Registry.LocalMachine.CreateSubKey(sdkRoot + @"v5.1\" + key))
                        copy.SetValue("", sdk.GetValue(""));
                // The designer host key is removed for 5.0 and created for 5.1, so 5.1 is the only
                // version the IDE supports.
                Registry.LocalMachine.DeleteSubKeyTree(Ide.RegistryRoot + @"\DesignerPlatforms\Silverlight\v5.0");
                using (var key = Registry.LocalMachine.CreateSubKey(Ide.RegistryRoot + @"\DesignerPlatforms\Silverlight\v5.1"))
                    key.SetValue("SilverlightHost", "IDE stand-in designer host");
                try
                {
                    using (var selector = new SilverlightProjectSelector("ClientBin", OpenWebProject(ide, "Site"), null, "C#", false))
                    {
                        Assert.Equal(DialogResult.OK, selector.ShowDialog());
                        // With SDKs 5.0 and 5.1 present, the newest version the IDE supports, 5.1,
                        // must be preselected.
                        Assert.Equal("Silverlight,Version=v5.1", selector.TargetFrameworkMoniker);
                    }
                    // The application wizard must pick the same version and write v5.1 into the
                    // new project.
                    ide.Ide.Solution.AddFromTemplate(ApplicationTemplate(), Path.Combine(ide.Folder, "Hello"), "Hello", true);
                    Assert.Contains("<TargetFrameworkVersion>v5.1</TargetFrameworkVersion>", File.ReadAllText(Path.Combine(ide.Folder, "Hello", "Hello.csproj")));
                }
                finally
                {
                    // The 5.1 keys are removed even when an assertion fails; false stops
                    // DeleteSubKeyTree from throwing if a key is already gone.
                    Registry.LocalMachine.DeleteSubKeyTree(sdkRoot + "v5.1", false);
                    Registry.LocalMachine.DeleteSubKeyTree(Ide.RegistryRoot + @"\DesignerPlatforms\Silverlight\v5.1", false);
                }
            }
        }

        [Fact]
        public void NewApplicationOfTheLinkDialogMustGoToAnEmptyFolderAndHaveAFreeName()
        {
            using (var ide = new TestIde())
            {
                ide.Ide.OpenProject(ide.WriteProject());
                // CanCreateProjectAsync throws when the name matches an open project; app is
                // rejected because App is open, so the comparison ignores case.
                string taken = Assert.ThrowsAny<Exception>(() => ThreadHelper.JoinableTaskFactory.Run(() => SilverlightProjectSelector.CanCreateProjectAsync(Path.Combine(ide.Folder, "New"), "app"))).Message;
                Assert.Equal(SR.GetString("Project_AProjectWithThatNameExists", "App"), taken);
                // A name that is free still fails when the folder already holds files, as the App
                // folder does with the opened project.
                string full = Assert.ThrowsAny<Exception>(() => ThreadHelper.JoinableTaskFactory.Run(() => SilverlightProjectSelector.CanCreateProjectAsync(Path.Combine(ide.Folder, "App"), "New"))).Message;
                Assert.Equal(SR.GetString("Project_DirectoryNotEmpty", Path.Combine(ide.Folder, "App")), full);
            }
        }
    }
}
