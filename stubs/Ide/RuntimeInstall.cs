// Stand-in for the SL runtime and SDK setup, which are installed outside this project: it registers a
// stand-in install on this machine (the registry keys that the package reads, pointing at a folder that it
// creates with the SDK's Silverlight.js, reference assemblies folder and client libraries folder, whose
// System.Xml.Linq.dll is an empty placeholder), the runtime's folder with its out-of-browser launcher
// sllauncher.exe (an empty placeholder: the debugger stand-in launches nothing) and the IDE's designer host for the
// version. With runtime false it removes the runtime's keys, as on a machine without the runtime.
using System.IO;
using Microsoft.Win32;

namespace IdeStandIn
{
    public static class RuntimeInstall
    {
        const string RuntimeKey = @"SOFTWARE\Microsoft\Silverlight";
        const string SdkKey = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight\v5.0";

        public static void Register(string folder, bool runtime)
        {
            string sdk = Path.Combine(folder, "SDK");
            Directory.CreateDirectory(Path.Combine(sdk, "Reference"));
            Directory.CreateDirectory(Path.Combine(sdk, "Libraries"));
            File.WriteAllText(Path.Combine(sdk, "Libraries", "System.Xml.Linq.dll"), "");
            File.WriteAllText(Path.Combine(sdk, "Silverlight.js"), "// Silverlight.js of the stand-in SDK\n");
            using (var key = Registry.LocalMachine.CreateSubKey(SdkKey + @"\Install Path"))
                key.SetValue("", sdk);
            using (var key = Registry.LocalMachine.CreateSubKey(SdkKey + @"\ReferenceAssemblies"))
                key.SetValue("", Path.Combine(sdk, "Reference"));
            using (var key = Registry.LocalMachine.CreateSubKey(SdkKey + @"\AssemblyFoldersEx\Silverlight SDK Client Libraries"))
                key.SetValue("", Path.Combine(sdk, "Libraries"));
            using (var key = Registry.LocalMachine.CreateSubKey(Ide.RegistryRoot + @"\DesignerPlatforms\Silverlight\v5.0"))
                key.SetValue("SilverlightHost", "IDE stand-in designer host");

            Registry.LocalMachine.DeleteSubKeyTree(RuntimeKey, false);
            if (runtime)
            {
                string installed = Path.Combine(folder, "Runtime");
                Directory.CreateDirectory(installed);
                File.WriteAllText(Path.Combine(installed, "sllauncher.exe"), "");
                using (var key = Registry.LocalMachine.CreateSubKey(RuntimeKey))
                {
                    key.SetValue("Version", "5.1.50918.0");
                    key.SetValue("InstallPath", installed);
                }
                Registry.LocalMachine.CreateSubKey(RuntimeKey + @"\Components\Debugging").Close();
            }
        }
    }
}
