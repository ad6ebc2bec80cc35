/*
 * Drives an SL project through the Ide class from IdeStandIn the way Solution Explorer would. Each
 * test opens a project written by TestIde.WriteProject and reaches its items by name through
 * FindItem. It then checks the effect in the saved project XML, in the hierarchy's parent
 * property, or in the text the IDE wrote to Printed. The project file is read only after
 * Solution.SaveSolutionElement has saved the project. Registry values under Ide.RegistryRoot set
 * template filtering and the root icon, and some tests change them before opening the project.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using IdeStandIn;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>Solution Explorer on an SL project: nesting of code-behind, the context-menu commands, the Add Item dialog, drag data.</summary>
    public class SolutionExplorerTests
    {
        /// <summary>
        /// Writes text to a file in folder and returns its full path, so the result can go straight
        /// to AddExistingItem.
        /// </summary>
        static string Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Runs in both orders: false adds the page and then its code-behind, true adds the
        /// code-behind first; the nesting must come out the same either way.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AddedCodeBehindNestsUnderItsPageWhicheverComesFirst(bool codeBehindFirst)
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                string page = Write(ide.Folder, "Page.xaml", "<UserControl/>");
                string code = Write(ide.Folder, "Page.xaml.cs", "partial class Page {}");
                ide.Ide.AddExistingItem(project, codeBehindFirst ? code : page);
                ide.Ide.AddExistingItem(project, codeBehindFirst ? page : code);
                // Saves the project so that the XML read below holds the added items.
                ide.Ide.Solution.SaveSolutionElement(0, project, 0);

                string xml = File.ReadAllText(file);
                // Carriage returns are stripped so the expected text, with \n and a six-space
                // indent, matches whatever line endings the project writer used.
                Assert.Contains("<Compile Include=\"Page.xaml.cs\">\n      <DependentUpon>Page.xaml</DependentUpon>", xml.Replace("\r", ""));
                // A .xaml file added this way becomes a Page item with the MSBuild:Compile
                // generator.
                Assert.Contains("<Page Include=\"Page.xaml\">\n      <Generator>MSBuild:Compile</Generator>", xml.Replace("\r", ""));
            }
        }

        [Fact]
        public void AddedImageBecomesAResource()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                // The file holds the plain text png, so only its name and extension distinguish
                // it; it must still be listed as a Resource item.
                ide.Ide.AddExistingItem(project, Write(ide.Folder, "Logo.png", "png"));
                ide.Ide.Solution.SaveSolutionElement(0, project, 0);
                Assert.Contains("<Resource Include=\"Logo.png\" />", File.ReadAllText(file));
            }
        }

        [Fact]
        public void RenamingAPageRenamesItsCodeBehind()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                // App.xaml comes from WriteProject with App.xaml.cs nested under it; renaming the
                // page must rename that file on disk and in its DependentUpon.
                Assert.Equal(VSConstants.S_OK, ide.Ide.Rename(project, ide.Ide.FindItem(project, "App.xaml"), "Main.xaml"));
                ide.Ide.Solution.SaveSolutionElement(0, project, 0);

                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), "Main.xaml.cs")));
                Assert.Contains("<Compile Include=\"Main.xaml.cs\">\n      <DependentUpon>Main.xaml</DependentUpon>", File.ReadAllText(file).Replace("\r", ""));
            }
        }

        [Fact]
        public void SaveAsTakesTheCodeBehindAlongAndNestingStillWorksAfterwards()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                string dir = Path.GetDirectoryName(file);
                var project = ide.Ide.OpenProject(file);
                // Save As writes Copy.xaml in the same folder, and the code-behind goes along as
                // Copy.xaml.cs with App.xaml.cs's text.
                Assert.Equal(VSConstants.S_OK, ide.Ide.SaveAs(project, ide.Ide.FindItem(project, "App.xaml"), Path.Combine(dir, "Copy.xaml")));

                Assert.Equal("class App {}", File.ReadAllText(Path.Combine(dir, "Copy.xaml.cs")));
                uint copy = ide.Ide.FindItem(project, "Copy.xaml");
                object parent;
                // VSHPROPID_Parent comes back as a boxed int; the unchecked cast to uint turns it
                // into an item id comparable with FindItem's result, even for ids above
                // int.MaxValue.
                project.GetProperty(ide.Ide.FindItem(project, "Copy.xaml.cs"), (int)__VSHPROPID.VSHPROPID_Parent, out parent);
                Assert.Equal(copy, unchecked((uint)(int)parent));

                // A page added after the Save As still gets its code-behind nested.
                ide.Ide.AddExistingItem(project, Write(ide.Folder, "Next.xaml", "<UserControl/>"));
                // The code-behind is added after its page, the same order as the false case of the
                // first theory.
                ide.Ide.AddExistingItem(project, Write(ide.Folder, "Next.xaml.cs", "partial class Next {}"));
                project.GetProperty(ide.Ide.FindItem(project, "Next.xaml.cs"), (int)__VSHPROPID.VSHPROPID_Parent, out parent);
                Assert.Equal(ide.Ide.FindItem(project, "Next.xaml"), unchecked((uint)(int)parent));
            }
        }

        [Fact]
        public void ViewCodeOnAPageOpensItsCodeBehind()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                // RunCommand takes the command's menu text; the only visible effect is the line
                // the IDE logs.
                Assert.True(ide.Ide.RunCommand(project, ide.Ide.FindItem(project, "App.xaml"), "View Code"));
                Assert.Contains("open " + Path.Combine(Path.GetDirectoryName(file), "App.xaml.cs") + " in the code view", ide.Printed);
            }
        }

        [Fact]
        public void ViewInBrowserBuildsAndShowsThePage()
        {
            using (var ide = new TestIde())
            {
                // The test page is listed as Content and is also written to disk beside the
                // project file.
                string file = ide.WriteProject(items: "<Content Include=\"AppTestPage.html\" />");
                Write(Path.GetDirectoryName(file), "AppTestPage.html", "<html/>");
                var project = ide.Ide.OpenProject(file);
                Assert.True(ide.Ide.RunCommand(project, ide.Ide.FindItem(project, "AppTestPage.html"), "View in Browser"));
                // The command must log a build of App.csproj and a browser line whose URL includes
                // /AppTestPage.html.
                Assert.Contains("build App.csproj", ide.Printed);
                Assert.Contains("browser: ", ide.Printed);
                Assert.Contains("/AppTestPage.html", ide.Printed);
            }
        }

        [Fact]
        public void OpenInBlendStartsTheDesignToolOnTheSavedProjectAndPage()
        {
            using (var ide = new TestIde())
            {
                // BlendInstall.Register returns the path of the log file that the registered tool
                // writes when it is started.
                string log = BlendInstall.Register(Path.Combine(ide.Folder, "blend"));
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                Assert.True(ide.Ide.RunCommand(project, ide.Ide.FindItem(project, "App.xaml"), "Open in Blend"));
                // The log can appear after the command has returned, so the test polls up to 100
                // times at 50 ms, about five seconds, before reading it.
                for (int i = 0; i < 100 && !File.Exists(log); i++)
                    Thread.Sleep(50);
                // The tool's arguments must be the full project file path followed by /file: and
                // the page name.
                Assert.Contains(file + " /file:App.xaml", File.ReadAllText(log));
            }
        }

        [Fact]
        public void TemplatesListedForAKindOfNodeAreFilteredOnThatKindOnly()
        {
            using (var ide = new TestIde())
            {
                // Registering Resource.vstemplate under the File filter key hides that template
                // for file nodes but not for the project root.
                using (var key = Registry.LocalMachine.CreateSubKey(Ide.RegistryRoot + @"\SilverlightProjects\FilteredItemTemplates\File"))
                    key.SetValue("Resource.vstemplate", "");
                var project = ide.Ide.OpenProject(ide.WriteProject());
                string template = Path.Combine(ide.Folder, "Templates", "Resource.vstemplate");
                Assert.False(ide.Ide.ShowsTemplate(project, ide.Ide.FindItem(project, "App.xaml"), template));
                Assert.True(ide.Ide.ShowsTemplate(project, VSConstants.VSITEMID_ROOT, template));
            }
        }

        [Fact]
        public void NewPageNameHasNoNumberUnlessTheNameIsTaken()
        {
            using (var ide = new TestIde())
            {
                var project = (IVsProject)ide.Ide.OpenProject(ide.WriteProject());
                string name;
                // Page.xaml is free, so no number is added; App.xaml already exists from
                // WriteProject, so the next free name is App1.xaml.
                project.GenerateUniqueItemName(VSConstants.VSITEMID_ROOT, ".xaml", "Page", out name);
                Assert.Equal("Page.xaml", name);
                project.GenerateUniqueItemName(VSConstants.VSITEMID_ROOT, ".xaml", "App", out name);
                Assert.Equal("App1.xaml", name);
            }
        }

        [Fact]
        public void DragDataCarriesTheItemsFileUrl()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                uint item = ide.Ide.FindItem(project, "App.xaml");
                ((MonitorSelection)ide.Ide.GetService(typeof(IVsMonitorSelection))).Select(project, item);
                uint effects;
                IDataObject data;
                IDropSource source;
                Assert.Equal(VSConstants.S_OK, ((IVsHierarchyDropDataSource)project).GetDropInfo(out effects, out data, out source));

                // Asks for the UniformResourceLocatorW clipboard format in an HGLOBAL, which holds
                // a UTF-16 string read with PtrToStringUni.
                var format = new[] { new FORMATETC { cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat("UniformResourceLocatorW").Id, tymed = (uint)TYMED.TYMED_HGLOBAL } };
                var medium = new STGMEDIUM[1];
                data.GetData(format, medium);
                Assert.Equal("file:///" + Path.Combine(Path.GetDirectoryName(file), "App.xaml"), Marshal.PtrToStringUni(medium[0].unionmember));
                // The test frees the returned HGLOBAL itself once the string has been read.
                Marshal.FreeHGlobal(medium[0].unionmember);
            }
        }

        // The base project's icon list holds three images (project, folder, file: indexes 0, 1, 2).
        const int BaseIcons = 3;

        [Fact]
        public void TheTreeShowsTheRootIconThenThePackagesFileTypeIconsAfterTheBaseImages()
        {
            using (var ide = new TestIde())
            {
                // Three item kinds: a page, a code file and a ClientConfig file; only the last one
                // gets an icon of its own from the package.
                string file = ide.WriteProject(items: "<Page Include=\"Board.xaml\" /><Compile Include=\"Scoring.cs\" /><None Include=\"ServiceReferences.ClientConfig\" />");
                ide.Ide.PrintTree(ide.Ide.OpenProject(file));

                string tree = ide.Printed.Replace("\r", "");
                // With a root icon registered, the root's index is BaseIcons, the first slot after
                // the base images, here 3.
                Assert.Contains("App icon " + BaseIcons + "\n", tree);
                // Page and Compile items keep the base file icon at index 2.
                Assert.Contains("Board.xaml [Page] icon 2\n", tree);
                Assert.Contains("Scoring.cs [Compile] icon 2\n", tree);
                // The config icon's index is BaseIcons + 1 + ConfigurationFile, because the
                // package's images start after the base ones and their first slot holds the root
                // icon.
                Assert.Contains("ServiceReferences.ClientConfig [None] icon " + (BaseIcons + 1 + (int)ImageListIndex.ConfigurationFile) + "\n", tree);
            }
        }

        [Fact]
        public void WithoutARootIconTheBaseDrawsTheRootAndThePackagesIconsFollowTheBaseImages()
        {
            using (var ide = new TestIde())
            {
                // The language names no root icon (the next TestIde registers it again).
                using (var key = Registry.LocalMachine.OpenSubKey(Ide.RegistryRoot + @"\Projects\{66E200F7-60E8-4616-90F5-E52B2F2F8298}\SilverlightProperties", true))
                    key.DeleteValue("RootIcon");
                // A .XAP file listed as Content gets the package's XAP icon.
                string file = ide.WriteProject(items: "<Content Include=\"Game.XAP\" />");
                ide.Ide.PrintTree(ide.Ide.OpenProject(file));

                string tree = ide.Printed.Replace("\r", "");
                // Without a root icon the root uses base index 0 and the package's list has no
                // root slot, so the XAP icon is at BaseIcons + XapFile, one lower than it would be
                // with a root icon.
                Assert.Contains("App icon 0\n", tree);
                Assert.Contains("Game.XAP [Content] icon " + (BaseIcons + (int)ImageListIndex.XapFile) + "\n", tree);
            }
        }
    }
}
