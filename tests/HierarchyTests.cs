/*
 * Exercises VsHierarchyItem and the helpers around it on projects opened in a TestIde: depth-first
 * walks, project-relative paths and URLs, the enumeration of a project's open documents, and the
 * clipboard formats that MultiURLDataObject offers. Every project comes from the same WriteProject
 * helper, so the expected walk orders and paths can be written out in full. The drag-data test
 * needs no project, only the TestIde's environment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IdeStandIn;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Xunit;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

namespace Tests
{
    public class HierarchyTests
    {
        /// <summary>An application with App.xaml at the top and a page with its code-behind in the folder Views.</summary>
        static string WriteProject(TestIde ide, string name = "App")
        {
            // Only the Views items are listed here. App.xaml and App.xaml.cs, which the walk also
            // finds, come with the test project itself. DependentUpon puts Page.xaml.cs under
            // Page.xaml in the tree.
            return ide.WriteProject(name, items: @"
    <Page Include=""Views\Page.xaml"" />
    <Compile Include=""Views\Page.xaml.cs""><DependentUpon>Page.xaml</DependentUpon></Compile>");
        }

        [Fact]
        public void WalkGoesDepthFirstSkipsWhatTheCallbackSkipsAndStopsOnFailure()
        {
            using (var ide = new TestIde())
            {
                var root = new VsHierarchyItem(ide.Ide.OpenProject(WriteProject(ide)));
                var seen = new List<string>();
                // Each call clears seen, then walks with the given answer for every item and
                // records its depth and path. The last argument 0 is the depth of the first level;
                // with false as the first argument the root itself is not recorded.
                Func<Func<VsHierarchyItem, int>, int> walk = answer =>
                {
                    seen.Clear();
                    return root.WalkDepthFirst(false, (VsHierarchyItem item, object depth, out object childDepth) =>
                    {
                        seen.Add(depth + " " + item.PathInHierarchy);
                        // childDepth is handed down as the depth of this item's children, one more
                        // than its own.
                        childDepth = (int)depth + 1;
                        return answer(item);
                    }, 0);
                };

                // With S_OK everywhere the whole tree is visited: App.xaml.cs one level under
                // App.xaml, and Page.xaml.cs two levels under Views.
                Assert.Equal(VSConstants.S_OK, walk(item => VSConstants.S_OK));
                Assert.Equal(new[] { "0 App.xaml", "1 App.xaml.cs", "0 Views", "1 " + Path.Combine("Views", "Page.xaml"),
                    "2 " + Path.Combine("Views", "Page.xaml.cs") }, seen);

                // S_FALSE skips only the children of the item that returned it. Views is recorded,
                // nothing under it is, and the walk goes on with the items that follow.
                walk(item => item.IsFolder ? VSConstants.S_FALSE : VSConstants.S_OK);
                Assert.Equal(new[] { "0 App.xaml", "1 App.xaml.cs", "0 Views" }, seen);

                // A failing code ends the whole walk at once and is returned. Failing on App.xaml
                // leaves its child and Views unvisited, and failing on App.xaml.cs stops the walk
                // before Views.
                Assert.Equal(VSConstants.E_FAIL, walk(item => item.Name == "App.xaml" ? VSConstants.E_FAIL : VSConstants.S_OK));
                Assert.Equal(new[] { "0 App.xaml" }, seen);
                Assert.Equal(VSConstants.E_FAIL, walk(item => item.Name == "App.xaml.cs" ? VSConstants.E_FAIL : VSConstants.S_OK));
                Assert.Equal(new[] { "0 App.xaml", "1 App.xaml.cs" }, seen);
            }
        }

        [Fact]
        public void ItemPathAndUrlAreRelativeToTheProjectFolderAndLeadBackToTheItem()
        {
            using (var ide = new TestIde())
            {
                var project = (SLProject)ide.Ide.OpenProject(WriteProject(ide));
                // The URL uses forward slashes. ProjRelativePath gives the platform separator, and
                // Name is the last segment.
                var item = VsHierarchyItem.CreateFromProjRelativeUrl("Views/Page.xaml.cs", project);
                Assert.Equal("Page.xaml.cs", item.Name);
                Assert.Equal(Path.Combine("Views", "Page.xaml.cs"), item.ProjRelativePath());
                Assert.Equal("Views/Page.xaml.cs", item.ProjRelativeUrl());
                // The project root's own relative URL is the empty string.
                Assert.Equal("", new VsHierarchyItem(project).ProjRelativeUrl());
                // A URL with no item behind it gives null instead of throwing.
                Assert.Null(VsHierarchyItem.CreateFromProjRelativeUrl("Views/Missing.xaml", project));
            }
        }

        [Fact]
        public void OpenDocumentsOfTheProjectComeOneByOneThenNull()
        {
            using (var ide = new TestIde())
            {
                var project = (SLProject)ide.Ide.OpenProject(WriteProject(ide));
                // A second project with the same layout, so its App.xaml has the same relative
                // path but a different full path.
                var other = (SLProject)ide.Ide.OpenProject(WriteProject(ide, "Other"));
                var rdt = (RunningDocumentTable)ide.Ide.GetService(typeof(IVsRunningDocumentTable));
                // Each document is recorded by its full path, together with the hierarchy and item
                // id that own it.
                Action<VsHierarchyItem, IVsHierarchy> register = (item, hierarchy) => rdt.Register(item.FullPath(), hierarchy, item.VsItemID);
                register(VsHierarchyItem.CreateFromProjRelativeUrl("App.xaml", project), project);
                // This App.xaml belongs to Other and must not be returned for project.
                register(VsHierarchyItem.CreateFromProjRelativeUrl("App.xaml", other), other);
                // A document that the base project opened itself belongs to the project too.
                register(VsHierarchyItem.CreateFromProjRelativeUrl("Views/Page.xaml", project), ide.Ide.Solution.BaseOf(project));

                // Each NextAsync is run to completion on the JoinableTaskFactory. App.xaml comes
                // first, then Views/Page.xaml, and Other's document is skipped.
                var documents = new OpenProjectDocumentEnum(project);
                Func<VsHierarchyItem> next = () => ThreadHelper.JoinableTaskFactory.Run(() => documents.NextAsync());
                Assert.Equal(Path.Combine(ide.Folder, "App", "App.xaml"), next().FullPath());
                Assert.Equal(Path.Combine(ide.Folder, "App", "Views", "Page.xaml"), next().FullPath());
                Assert.Null(next());
                // Once the documents run out, each further call still returns null.
                Assert.Null(next());
            }
        }

        [Fact]
        public void DragDataGivesTheItemsUrlsInEachUrlAndTextFormat()
        {
            using (new TestIde())
            {
                string[] urls = { "file:///p/App.xaml", "file:///p/Views/Page.xaml" };
                // The wrapped MergedDataObject holds no objects, so every format read below is
                // built from the URLs, the first URL and the title App.xaml given here.
                IDataObject data = new MultiURLDataObject(new MergedDataObject(new IDataObject[0]), urls, urls[0], "App.xaml");
                var offered = new List<int>();
                IEnumFORMATETC formats;
                // The offered formats are fetched one at a time, and the loop ends when Next stops
                // returning S_OK or fetches none.
                data.EnumFormatEtc((uint)DATADIR.DATADIR_GET, out formats);
                var format = new FORMATETC[1];
                var fetched = new uint[1];
                while (formats.Next(1, format, fetched) == VSConstants.S_OK && fetched[0] == 1)
                    offered.Add(format[0].cfFormat);

                // Each format: its name, whether it is UTF-16, and the zero-terminated strings it holds.
                Func<string, bool, int, string[]> get = (name, unicode, count) =>
                {
                    // DataFormats.GetFormat gives the clipboard id for a format name. lindex -1
                    // asks for all of the data, in an HGLOBAL.
                    var request = new[] { new FORMATETC { cfFormat = (ushort)DataFormats.GetFormat(name).Id, tymed = (uint)TYMED.TYMED_HGLOBAL, lindex = -1 } };
                    // The requested id must be one that EnumFormatEtc reported, so offering and
                    // delivering are checked together.
                    Assert.Contains((int)request[0].cfFormat, offered);
                    var medium = new STGMEDIUM[1];
                    data.GetData(request, medium);
                    var strings = new string[count];
                    IntPtr at = medium[0].unionmember;
                    // The strings lie back to back, each ending in a zero. The pointer skips the
                    // text and its terminator, two bytes per character in UTF-16 and one in ANSI:
                    // App.xaml, 8 characters, moves 18 bytes in UTF-16.
                    for (int i = 0; i < count; i++)
                    {
                        strings[i] = unicode ? Marshal.PtrToStringUni(at) : Marshal.PtrToStringAnsi(at);
                        at += (strings[i].Length + 1) * (unicode ? 2 : 1);
                    }
                    // Once GetData returns, the HGLOBAL belongs to the caller, so the test frees
                    // it.
                    Marshal.FreeHGlobal(medium[0].unionmember);
                    return strings;
                };
                // UniformResourceLocator holds only the first URL, in ANSI.
                // UniformResourceLocator2W adds the title after it.
                Assert.Equal(new[] { urls[0] }, get("UniformResourceLocator", false, 1));
                Assert.Equal(new[] { urls[0], "App.xaml" }, get("UniformResourceLocator2W", true, 2));
                // MultiURL lists every URL and ends with an empty string.
                Assert.Equal(new[] { urls[0], urls[1], "" }, get("MultiURL", true, 3));
                // Both text formats join the URLs with CRLF, as UTF-16 and as ANSI.
                Assert.Equal(new[] { urls[0] + "\r\n" + urls[1] }, get(DataFormats.UnicodeText, true, 1));
                Assert.Equal(new[] { urls[0] + "\r\n" + urls[1] }, get(DataFormats.Text, false, 1));
            }
        }
    }
}
