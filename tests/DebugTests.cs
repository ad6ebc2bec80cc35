/*
 * Checks how starting a Silverlight application project, with or without the debugger, becomes
 * launch requests. Each test opens a generated project in a fresh TestIde and asserts on the text
 * that the test IDE printed. Start options are set on the project's extender before StartDebugging
 * is called. Its true or false result is asserted together with the printed lines, because a true
 * result alone does not show that anything launched. Registry values that a test writes are
 * deleted in finally, since the registry outlives the TestIde.
 */
using System.IO;
using IdeStandIn;
using Microsoft.VisualStudio.Silverlight;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class DebugTests
    {
        /// <summary>Opens an SL application project, with one more item and its file where one is named; returns its extender.</summary>
        static SLProjectExtender Open(TestIde ide, string itemType = null, string name = null, string text = "")
        {
            // With no name the items string is empty. Otherwise it is one element: itemType
            // Content and name Start.html give <Content Include="Start.html" />.
            string file = ide.WriteProject(items: name == null ? "" : "<" + itemType + " Include=\"" + name + "\" />");
            if (name != null)
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), name), text);
            // The cast throws InvalidCastException if the extender for the opened hierarchy is not
            // an SLProjectExtender.
            return (SLProjectExtender)ide.Ide.ProjectExtender(ide.Ide.OpenProject(file));
        }

        [Fact]
        public void F5DebugsTheBrowserOnTheDynamicTestPage()
        {
            using (var ide = new TestIde())
            {
                ide.Ide.OpenProject(ide.WriteProject());
                // false starts with the debugger. The Ctrl+F5 test passes true and expects
                // DBGLAUNCH_NoDebug.
                Assert.True(ide.Ide.StartDebugging(false));
                Assert.Contains("debugger: debug DLO_UrlOnWeb file://", ide.Printed);
                Assert.Contains("/Bin/Debug/AppTestPage.html", ide.Printed);
                Assert.Contains("engines: Silverlight {032F4B8C-7045-4B24-ACCF-D08C9DA108FE}", ide.Printed);
            }
        }

        [Fact]
        public void CtrlF5RunsTheSpecificPageWithoutDebugging()
        {
            using (var ide = new TestIde())
            {
                var extender = Open(ide, "Content", "Start.html", "<html/>");
                // SpecificPage launches StartPageUrl, a path relative to the project. It must name
                // a file that exists, here the Start.html that Open wrote.
                extender.DebugStartAction = (int)StartAction.SpecificPage;
                extender.StartPageUrl = "Start.html";
                Assert.True(ide.Ide.StartDebugging(true));
                Assert.Contains("debugger: run without debugging DLO_UrlOnWeb file:///", ide.Printed);
                Assert.Contains("/Start.html", ide.Printed);
                Assert.Contains("DBGLAUNCH_NoDebug", ide.Printed);
            }
        }

        [Fact]
        public void AMissingStartPageIsReportedAndNothingLaunches()
        {
            using (var ide = new TestIde())
            {
                // Open without arguments adds no item, so Missing.html exists neither as an item
                // nor as a file.
                var extender = Open(ide);
                extender.DebugStartAction = (int)StartAction.SpecificPage;
                extender.StartPageUrl = "Missing.html";
                // A missing start page makes StartDebugging return false and shows an error
                // dialog, and no debugger line is printed after it.
                Assert.False(ide.Ide.StartDebugging(false));
                Assert.Contains("dialog [IDE stand-in] Exception : " + SR.GetString(SR.Project_MissingStartPage), ide.Printed);
                Assert.DoesNotContain("debugger:", ide.Printed);
            }
        }

        [Fact]
        public void TheOverrideProgramIsLaunchedInsteadOfTheBrowser()
        {
            using (var ide = new TestIde())
            {
                ide.Ide.OpenProject(ide.WriteProject());
                // The settings key sits under the IDE's registry root in HKCU. CreateSubKey opens
                // it if it already exists.
                string key = Ide.RegistryRoot + @"\SilverlightProjects";
                using (var settings = Registry.CurrentUser.CreateSubKey(key))
                {
                    // DebugExecutable replaces the browser with a DLO_CreateProcess launch of that
                    // program, and DebugCmdLine becomes its arguments.
                    settings.SetValue("DebugExecutable", "/opt/host/slhost");
                    settings.SetValue("DebugCmdLine", "-page App.xap");
                }
                try
                {
                    Assert.True(ide.Ide.StartDebugging(false));
                    Assert.Contains("debugger: debug DLO_CreateProcess /opt/host/slhost", ide.Printed);
                    Assert.Contains("arguments: -page App.xap", ide.Printed);
                }
                finally
                {
                    // Passing false means no exception if the key is already gone. Deleting it
                    // here keeps the override away from later tests.
                    Registry.CurrentUser.DeleteSubKeyTree(key, false);
                }
            }
        }

        [Fact]
        public void OutOfBrowserNeedsTheSettingAndThenLaunchesTheRuntimesLauncher()
        {
            using (var ide = new TestIde())
            {
                var extender = Open(ide);
                // OfflineApplication fails while out-of-browser is off, and the message names the
                // project App.
                extender.DebugStartAction = (int)StartAction.OfflineApplication;
                Assert.False(ide.Ide.StartDebugging(false));
                Assert.Contains(SR.GetString(SR.Project_AppNotConfiguredForOOB, "App"), ide.Printed);

                // No launcher in the Program Files folder that the shell names: the runtime's own is taken.
                extender.EnableOutOfBrowser = true;
                // The project named here is the one whose XAP, under App/Bin/Debug, goes into the
                // launcher's /origin argument.
                extender.OutOfBrowserProjectToDebug = "App";
                Assert.True(ide.Ide.StartDebugging(false));
                // The expected launcher is the one under install/Runtime in the test folder.
                string launcher = Path.Combine(ide.Folder, "install", "Runtime", "sllauncher.exe");
                Assert.Contains("debugger: debug DLO_CreateProcess " + launcher, ide.Printed);
                Assert.Contains("/origin:\"file:///" + Path.Combine(ide.Folder, "App", "Bin", "Debug", "App.xap") + "\" debug", ide.Printed);
            }
        }

        [Fact]
        public void DecliningTheServiceReferencePromptLaunchesNothing()
        {
            using (var ide = new TestIde())
            {
                // A ServiceReferences.ClientConfig item in the project makes starting ask about
                // the service references first.
                Open(ide, "None", "ServiceReferences.ClientConfig", "<configuration/>");
                // Answering No stops the launch, yet StartDebugging still returns true.
                Dialogs.Answer = "No";
                Assert.True(ide.Ide.StartDebugging(false));
                Assert.Contains(SR.GetString(SR.Project_WebRefWarnOnDebugMsg, "App"), ide.Printed);
                Assert.DoesNotContain("debugger:", ide.Printed);
            }
        }

        [Fact]
        public void BuildIsUpToDateOnlyWhileTheXapIsNotOlderThanTheAssembly()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                // Bin/Debug beside the project file is the output folder where the flavor looks
                // for App.dll and App.xap.
                string output = Path.Combine(Path.GetDirectoryName(file), "Bin", "Debug");
                Directory.CreateDirectory(output);
                File.WriteAllText(Path.Combine(output, "App.dll"), "");
                File.WriteAllText(Path.Combine(output, "App.xap"), "");
                // The DLL is stamped one minute ahead and the XAP two minutes ahead, so the XAP is
                // the newer file.
                File.SetLastWriteTimeUtc(Path.Combine(output, "App.dll"), System.DateTime.UtcNow.AddMinutes(1));
                File.SetLastWriteTimeUtc(Path.Combine(output, "App.xap"), System.DateTime.UtcNow.AddMinutes(2));
                var hierarchy = ide.Ide.OpenProject(file);
                ide.Ide.Solution.BuildProject("Debug", "App.csproj", true);
                // LastBuildInfo 0 goes with the printed "is up to date"; below, 1 goes with "needs
                // a build".
                Assert.Equal(0, ide.Ide.Solution.LastBuildInfo);
                Assert.Contains("is up to date", ide.Printed);
                Assert.Contains("build target MarkupCompilePass1", ide.Printed);
                Assert.Contains("App.xap", ide.Printed);

                // The base project's check still passes; the flavor's sees the XAP older than the assembly.
                File.SetLastWriteTimeUtc(Path.Combine(output, "App.dll"), System.DateTime.UtcNow.AddMinutes(3));
                // With the DLL now at +3 minutes and the XAP at +2, the XAP is older, so the same
                // call reports that a build is needed.
                ide.Ide.Solution.BuildProject("Debug", "App.csproj", true);
                Assert.Equal(1, ide.Ide.Solution.LastBuildInfo);
                Assert.Contains("needs a build", ide.Printed);
            }
        }
    }
}
