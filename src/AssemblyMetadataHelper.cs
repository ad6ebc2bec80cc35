using System;
using System.IO;
using System.Reflection;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Reads an assembly file's identity and its assembly references from its metadata. The file
    /// is read with the framework's own reflection: AssemblyName.GetAssemblyName for the identity
    /// and a reflection-only load of the file's bytes for the references, so the file stays
    /// unlocked and none of its code can run.
    /// </summary>
    internal static class AssemblyMetadataHelper
    {
        /// <summary>The source of metadata scopes.</summary>
        internal interface IMetaDataDispenserEx
        {
        }

        /// <summary>One assembly file opened for reading its metadata.</summary>
        internal interface IMetaDataAssemblyImport
        {
        }

        private sealed class Dispenser : IMetaDataDispenserEx
        {
        }

        private sealed class AssemblyImport : IMetaDataAssemblyImport
        {
            public AssemblyName Identity;
            public string Path;
            public AssemblyName[] References;
        }

        public static IMetaDataDispenserEx GetDispenser()
        {
            return new Dispenser();
        }

        /// <summary>
        /// Opens the assembly file at path. Returns null when there is no dispenser, or when the
        /// file is missing or is not an assembly.
        /// </summary>
        public static IMetaDataAssemblyImport OpenScope(IMetaDataDispenserEx dispenser, string path)
        {
            if (dispenser == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                return new AssemblyImport { Identity = AssemblyName.GetAssemblyName(path), Path = path };
            }
            catch (Exception e) when (e is IOException || e is BadImageFormatException || e is ArgumentException
                                      || e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                return null;
            }
        }

        /// <summary>
        /// The assembly's own name, version and public key token.
        /// </summary>
        public static AssemblyNameVersion GetAssemblyNameVersion(IMetaDataAssemblyImport assemblyImport)
        {
            AssemblyImport import = assemblyImport as AssemblyImport;
            if (import == null || import.Identity == null)
            {
                return null;
            }
            return ToNameVersion(import.Identity);
        }

        /// <summary>
        /// Name, version and public key token of each assembly that the assembly references, in
        /// metadata order. Returns null when the references cannot be read.
        /// </summary>
        public static AssemblyNameVersion[] GetAssemblyReferenceNameVersion(IMetaDataAssemblyImport assemblyImport)
        {
            AssemblyImport import = assemblyImport as AssemblyImport;
            if (import == null)
            {
                return null;
            }
            if (import.References == null)
            {
                try
                {
                    import.References = LoadReflectionOnly(import.Path).GetReferencedAssemblies();
                }
                catch (Exception e) when (e is IOException || e is BadImageFormatException || e is UnauthorizedAccessException
                                          || e is System.Security.SecurityException)
                {
                    return null;
                }
            }
            AssemblyNameVersion[] result = new AssemblyNameVersion[import.References.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = ToNameVersion(import.References[i]);
            }
            return result;
        }

        public static void ReleaseAssemblyImport(IMetaDataAssemblyImport assemblyImport)
        {
            AssemblyImport import = assemblyImport as AssemblyImport;
            if (import != null)
            {
                import.Identity = null;
                import.References = null;
            }
        }

        public static void ReleaseDispenser(IMetaDataDispenserEx dispenser)
        {
            // The dispenser holds nothing.
        }

        /// <summary>
        /// Loads the file's bytes for reflection only. An assembly of the same identity that is
        /// already loaded that way cannot be loaded again, so that one is used.
        /// </summary>
        private static Assembly LoadReflectionOnly(string path)
        {
            byte[] image = File.ReadAllBytes(path);
            try
            {
                return Assembly.ReflectionOnlyLoad(image);
            }
            catch (FileLoadException)
            {
                string fullName = AssemblyName.GetAssemblyName(path).FullName;
                foreach (Assembly loaded in AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies())
                {
                    if (string.Equals(loaded.FullName, fullName, StringComparison.OrdinalIgnoreCase))
                    {
                        return loaded;
                    }
                }
                throw;
            }
        }

        private static AssemblyNameVersion ToNameVersion(AssemblyName name)
        {
            return new AssemblyNameVersion(name.Name, name.Version, name.GetPublicKeyToken());
        }
    }
}
