// The IDE stand-in's own part: the strong-name key service (SVsStrongNameKeys). It creates password-protected
// key files in a simple format of its own and changes their password after checking the old one.
// File format: the magic "IDESNK1", a 16-byte salt, the 32-byte PBKDF2 (SHA-1, 10000 rounds) hash of the
// password with that salt, then the key pair (an RSA key blob).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeStandIn
{
    public class StrongNameKeys : IVsStrongNameKeys
    {
        static readonly byte[] Magic = Encoding.ASCII.GetBytes("IDESNK1");
        const int SaltLength = 16;
        const int HashLength = 32;
        const int Rounds = 10000;

        // HRESULTs of the Win32 errors the service reports.
        public const int FileNotFound = unchecked((int)0x80070002);
        public const int InvalidData = unchecked((int)0x8007000D);
        public const int FileExists = unchecked((int)0x80070050);
        public const int InvalidPassword = unchecked((int)0x80070056);

        /// <summary>Creates a new key file protected by the password; an existing file is not overwritten.</summary>
        public int CreateKeyFile(string pszKeyFile, string pszPassword)
        {
            if (string.IsNullOrEmpty(pszKeyFile) || string.IsNullOrEmpty(pszPassword))
                return VSConstants.E_INVALIDARG;
            if (File.Exists(pszKeyFile))
                return FileExists;
            byte[] key;
            using (var rsa = new RSACryptoServiceProvider(1024))
                key = rsa.ExportCspBlob(true);
            Write(pszKeyFile, pszPassword, key);
            return VSConstants.S_OK;
        }

        /// <summary>Rewrites the key file under the new password if the old one is right.</summary>
        public int ChangePassword(string pszKeyFile, string pszOldPassword, string pszNewPassword)
        {
            if (string.IsNullOrEmpty(pszNewPassword))
                return VSConstants.E_INVALIDARG;
            if (!File.Exists(pszKeyFile))
                return FileNotFound;
            byte[] data = File.ReadAllBytes(pszKeyFile);
            int keyStart = Magic.Length + SaltLength + HashLength;
            if (data.Length <= keyStart || !data.Take(Magic.Length).SequenceEqual(Magic))
                return InvalidData;
            byte[] salt = data.Skip(Magic.Length).Take(SaltLength).ToArray();
            byte[] hash = data.Skip(Magic.Length + SaltLength).Take(HashLength).ToArray();
            if (!Hash(pszOldPassword ?? "", salt).SequenceEqual(hash))
                return InvalidPassword;
            Write(pszKeyFile, pszNewPassword, data.Skip(keyStart).ToArray());
            return VSConstants.S_OK;
        }

        static void Write(string path, string password, byte[] key)
        {
            byte[] salt = new byte[SaltLength];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            using (var stream = new MemoryStream())
            {
                stream.Write(Magic, 0, Magic.Length);
                stream.Write(salt, 0, salt.Length);
                byte[] hash = Hash(password, salt);
                stream.Write(hash, 0, hash.Length);
                stream.Write(key, 0, key.Length);
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        static byte[] Hash(string password, byte[] salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, Rounds))
                return kdf.GetBytes(HashLength);
        }
    }
}
