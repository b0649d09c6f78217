/*
 * Keeps named secrets out of the settings file by sending each Get, Set and Delete to one of two
 * backends, chosen on every call by the running OS. On Windows each name gets a fixed prefix and
 * becomes a generic credential, handled through advapi32 in the nested WinCred class. Elsewhere
 * each secret is a plain text file in the constructor's folder, with the file name built from the
 * secret name. Set with a null or empty value deletes instead, so no backend ever holds an empty
 * secret. Both paths return null for a missing secret.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace LogBook.Core.Settings;

/// <summary>
/// Stores secrets outside the settings file: Windows Credential Manager on
/// Windows, a 0600 file under the data folder elsewhere.
/// </summary>
public sealed class SecretStore(string fallbackFolder)
{
    /// <summary>
    /// Every Windows credential target starts with this prefix, so a secret named "key" is stored
    /// as "LogBook:key".
    /// </summary>
    private const string Prefix = "LogBook:";

    /// <summary>Read a secret by name (null if missing).</summary>
    public string? Get(string name)
    {
        if (OperatingSystem.IsWindows())
            return WinCred.Read(Prefix + name);
        var f = FilePath(name);
        return File.Exists(f) ? File.ReadAllText(f) : null;
    }

    /// <summary>Store a secret by name; an empty value deletes it.</summary>
    public void Set(string name, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            Delete(name);
            return;
        }
        if (OperatingSystem.IsWindows())
        {
            WinCred.Write(Prefix + name, value);
            return;
        }
        // The fallback folder may not exist yet on first use, so it is created before writing.
        Directory.CreateDirectory(fallbackFolder);
        var f = FilePath(name);
        File.WriteAllText(f, value);
        // After writing, the file is narrowed to owner read and write (mode 0600).
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(f, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }

    /// <summary>Remove a secret (no-op if missing).</summary>
    public void Delete(string name)
    {
        if (OperatingSystem.IsWindows())
        {
            WinCred.Delete(Prefix + name);
            return;
        }
        var f = FilePath(name);
        if (File.Exists(f))
            File.Delete(f);
    }

    /// <summary>
    /// Each character that is not a letter or digit becomes '_', so "qrz:key" maps to
    /// "qrz_key.secret" and no name can add a path separator. Distinct names like "a.b" and "a_b"
    /// share one file.
    /// </summary>
    private string FilePath(string name) =>
        Path.Combine(fallbackFolder, new string(name.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()) + ".secret");

    private static class WinCred
    {
        private const int Generic = 1; // CRED_TYPE_GENERIC
        /// <summary>
        /// Value 2 is local-machine persistence: the credential outlives the logon session and
        /// stays on this machine.
        /// </summary>
        private const int PersistLocalMachine = 2;

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out nint credential);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref Credential credential, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(nint buffer);

        /// <summary>
        /// Field order and types follow the native CREDENTIALW layout for sequential marshaling.
        /// LastWritten is an 8-byte FILETIME.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public long LastWritten;
            public int CredentialBlobSize;
            public nint CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public nint Attributes;
            public string TargetAlias;
            public string UserName;
        }

        public static string? Read(string target)
        {
            // A false return, such as for a missing target, reads as no secret.
            if (!CredRead(target, Generic, 0, out var ptr))
                return null;
            try
            {
                // The native buffer is owned by the OS, and the finally block hands it back
                // through CredFree even on the early null return.
                var c = Marshal.PtrToStructure<Credential>(ptr);
                if (c.CredentialBlobSize == 0 || c.CredentialBlob == nint.Zero)
                    return null;
                var bytes = new byte[c.CredentialBlobSize];
                Marshal.Copy(c.CredentialBlob, bytes, 0, bytes.Length);
                // The blob holds the UTF-16 bytes written by Write, so "abc" comes back from a
                // 6-byte blob.
                return Encoding.Unicode.GetString(bytes);
            }
            finally
            {
                CredFree(ptr);
            }
        }

        public static void Write(string target, string secret)
        {
            var bytes = Encoding.Unicode.GetBytes(secret);
            // The unmanaged copy of the bytes is released in the finally block, whether or not
            // CredWrite succeeds.
            var blob = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, blob, bytes.Length);
                var c = new Credential
                {
                    Type = Generic,
                    TargetName = target,
                    CredentialBlobSize = bytes.Length,
                    CredentialBlob = blob,
                    Persist = PersistLocalMachine,
                    UserName = Environment.UserName,
                };
                // SetLastError on the import lets the Win32 error code go into the exception
                // message.
                if (!CredWrite(ref c, 0))
                    throw new IOException($"Gestione credenziali: errore {Marshal.GetLastWin32Error()}");
            }
            finally
            {
                Marshal.FreeHGlobal(blob);
            }
        }

        public static void Delete(string target) => CredDelete(target, Generic, 0);
    }
}
