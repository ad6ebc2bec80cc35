/*
 * Holds an assembly's name, version and public key token in public, mutable fields that the
 * constructor sets directly.
 */
using System;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class AssemblyNameVersion
    {
        public string Name;
        public Version Version;
        public byte[] PublicKeyToken;

        public AssemblyNameVersion(string name, Version ver, byte[] publickeytoken)
        {
            Name = name;
            Version = ver;
            PublicKeyToken = publickeytoken;
        }
    }
}
