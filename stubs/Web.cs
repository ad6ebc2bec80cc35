// Stand-in for the IDE's SDK: the web project types (Microsoft.VisualStudio.Web.*) that src/ uses.
// A web project that hosts SL applications implements the consumer interfaces.
namespace Microsoft.VisualStudio.Web.Silverlight
{
    /// <summary>Implemented by an SL application project; web projects are linked to it.</summary>
    public interface IVsSilverlightProject
    {
    }

    /// <summary>A web project that can host the output of SL application projects.</summary>
    public interface IVsSilverlightProjectConsumer
    {
        int LinkToSilverlightProject(string strDestinationFolder, bool enableSilverlightDebugging, bool useCfgSpecificFolders, IVsSilverlightProject pSilverlightProject);
    }

    /// <summary>Lists the SL outputs (XAP URLs) that a web project hosts.</summary>
    public interface IVsSilverlightProjectConsumer2
    {
        int CountOfSilverlightOutputs(out uint pcOutputs);
        int GetSilverlightOutputInfo(uint index, out string pbstrSilverlightOutputUrl, out bool pfLaunchPickedOnce, out string pbstrGuidProjRef);
    }
}


