// The start: boots the IDE stand-in, installs and loads the package as the IDE would, and runs one user
// action given on the command line through the real classes. Each verb does the IDE's part only.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IdeStandIn;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example open|set|upgrade|page PROJECT [PROPERTY VALUE | debug|silverlight|signing]");
            return 2;
        }
        var ide = new Ide();
        RuntimeInstall.Register(Path.Combine(Path.GetTempPath(), "ide-stand-in-install"), Environment.GetEnvironmentVariable("IDESTANDIN_NO_RUNTIME") != "1");
        ide.RegisterPackage(typeof(SLPackage));
        ide.LoadPackage(typeof(SLPackage));
        try
        {
            return Run(ide, args[0], args[1], args.Skip(2).ToArray());
        }
        finally
        {
            ide.Close();
        }
    }

    static int Run(Ide ide, string verb, string project, string[] rest)
    {
        switch (verb)
        {
            case "open":
                var opened = ide.OpenProject(project);
                if (opened == null)
                    return 1;
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(ide.ProjectExtender(opened)))
                    Console.WriteLine("{0} = {1}", property.Name, property.GetValue(ide.ProjectExtender(opened)));
                return 0;
            case "set":
                var hierarchy = ide.OpenProject(project);
                var extender = ide.ProjectExtender(hierarchy);
                var setting = TypeDescriptor.GetProperties(extender)[rest[0]];
                setting.SetValue(extender, setting.Converter.ConvertFromInvariantString(rest[1]));
                ide.Solution.SaveSolutionElement(0, hierarchy, 0);
                Console.WriteLine("{0} = {1}", rest[0], setting.GetValue(extender));
                return 0;
            case "upgrade":
                return ide.UpgradeProject(project) ? 0 : 1;
            case "page":
                return ide.ShowPropertyPage(ide.OpenProject(project), rest[0]) ? 0 : 1;
        }
        Console.Error.WriteLine("unknown verb " + verb);
        return 2;
    }
}
