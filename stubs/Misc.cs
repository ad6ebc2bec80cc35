// Stand-in for the IDE's SDK: the types of its smaller namespaces that src/ uses
// (Microsoft.VisualStudio.Designer.Interfaces, ServicesProxy).
namespace Microsoft.VisualStudio.Designer.Interfaces
{
    public enum PersistStorageType
    {
    }
}

namespace ServicesProxy
{
    public class WcfSilverlightClientGenerationExtension : System.IDisposable
    {
        public void Dispose()
        {
        }
    }
}
