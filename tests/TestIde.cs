/*
 * Gives each test an Ide with the SL package registered and loaded, working in a temporary folder
 * of its own that Dispose deletes. The constructor registers the runtime install, or its absence,
 * before the package is registered and loaded. Everything the IDE logs goes to a StringWriter that
 * Printed reads. WriteProject lays down a C# application project with App.xaml and its nested
 * code-behind for the tests to open and change. Test parallelization is turned off for the
 * assembly, since all tests share one registry folder and the process environment.
 */
using System;
using System.IO;
using IdeStandIn;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The IDE stand-in with the package installed and loaded, in a folder and registry of the test's own.</summary>
    public sealed class TestIde : IDisposable
    {
        /// <summary>
        /// A GUID in N format, 32 hex digits without dashes, makes each instance's folder name
        /// unique.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sl-tests-" + Guid.NewGuid().ToString("N"));
        public readonly Ide Ide;

        public TestIde(bool runtime = true)
        {
            Directory.CreateDirectory(Folder);
            // Mono takes the registry's folder once per process: the tests share one, and each seeds its keys.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "sl-tests-registry"));
            Ide = new Ide { Log = new StringWriter() };
            // runtime is passed through so that a test can start the IDE as though no runtime were
            // installed.
            RuntimeInstall.Register(Path.Combine(Folder, "install"), runtime);
            Ide.RegisterPackage(typeof(SLPackage));
            Ide.LoadPackage(typeof(SLPackage));
        }

        /// <summary>
        /// Returns the whole log so far, so a test sees every line written since the constructor.
        /// </summary>
        public string Printed { get { return Ide.Log.ToString(); } }

        /// <summary>Writes an SL application project (App.xaml with its code-behind) and extra project file lines.</summary>
        public string WriteProject(string name = "App", string properties = "", string items = "", string import = "$(SilverlightVersion)")
        {
            // The project gets a subfolder named after it, and name also sets the project file
            // name, AssemblyName, XapFilename, entry point and test page name.
            string dir = Path.Combine(Folder, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "App.xaml"), "<Application/>");
            File.WriteAllText(Path.Combine(dir, "App.xaml.cs"), "class App {}");
            string file = Path.Combine(dir, name + ".csproj");
            // properties goes at the end of the first PropertyGroup and items after the
            // App.xaml.cs entry; import replaces the version folder of the targets path, for
            // example v4.0 for an old project.
            File.WriteAllText(file, @"<Project ToolsVersion=""4.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup>
    <Configuration Condition="" '$(Configuration)' == '' "">Debug</Configuration>
    <Platform Condition="" '$(Platform)' == '' "">AnyCPU</Platform>
    <ProjectTypeGuids>{A1591282-1198-4647-A2B1-27E5FF5F6F3B};{fae04ec0-301f-11d3-bf4b-00c04f79efbc}</ProjectTypeGuids>
    <AssemblyName>" + name + @"</AssemblyName>
    <TargetFrameworkIdentifier>Silverlight</TargetFrameworkIdentifier>
    <TargetFrameworkVersion>v5.0</TargetFrameworkVersion>
    <SilverlightVersion>$(TargetFrameworkVersion)</SilverlightVersion>
    <SilverlightApplication>true</SilverlightApplication>
    <XapOutputs>true</XapOutputs>
    <XapFilename>" + name + @".xap</XapFilename>
    <SilverlightAppEntry>" + name + @".App</SilverlightAppEntry>
    <TestPageFileName>" + name + @"TestPage.html</TestPageFileName>
    <CreateTestPage>true</CreateTestPage>" + properties + @"
  </PropertyGroup>
  <PropertyGroup Condition="" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' "">
    <OutputPath>Bin\Debug</OutputPath>
  </PropertyGroup>
  <ItemGroup>
    <Page Include=""App.xaml"" />
    <Compile Include=""App.xaml.cs""><DependentUpon>App.xaml</DependentUpon></Compile>" + items + @"
  </ItemGroup>
  <Import Project=""$(MSBuildExtensionsPath32)\Microsoft\Silverlight\" + import + @"\Microsoft.Silverlight.CSharp.targets"" />
</Project>");
            return file;
        }

        public void Dispose()
        {
            // Close comes before the delete so the IDE has finished with the files in Folder.
            Ide.Close();
            Directory.Delete(Folder, true);
        }
    }
}
