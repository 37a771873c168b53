#if WINDOWS
using System.Runtime.InteropServices;
#endif

namespace ClipAssist.WinHost;

/// <summary>
/// The API key, kept under AppSettings' key name: on Windows as a generic credential in Windows
/// Credential Manager, elsewhere in the platform's secure storage. Never in a file.
/// </summary>
public static class CredentialStore
{
    const string Name = AppSettings.KeyName;

#if WINDOWS
    const uint CRED_TYPE_GENERIC = 1;
    const uint CRED_PERSIST_LOCAL_MACHINE = 2;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct CREDENTIAL
    {
        public uint Flags;
        public uint Type;
        public string TargetName;
        public string? Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        public nint CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public nint Attributes;
        public string? TargetAlias;
        public string? UserName;
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool CredReadW(string target, uint type, uint flags, out nint credential);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool CredWriteW(ref CREDENTIAL credential, uint flags);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool CredDeleteW(string target, uint type, uint flags);

    [DllImport("advapi32.dll")]
    static extern void CredFree(nint buffer);

    /// <summary>The stored key, or null when there is none.</summary>
    public static string? Read()
    {
        if (!CredReadW(Name, CRED_TYPE_GENERIC, 0, out var ptr)) return null;
        try
        {
            var cred = Marshal.PtrToStructure<CREDENTIAL>(ptr);
            // The blob is the key's UTF-16 bytes, as Write stores it.
            return cred.CredentialBlobSize == 0 ? "" : Marshal.PtrToStringUni(cred.CredentialBlob, (int)cred.CredentialBlobSize / 2);
        }
        finally { CredFree(ptr); }
    }

    public static void Write(string key)
    {
        var blob = Marshal.StringToCoTaskMemUni(key);
        try
        {
            var cred = new CREDENTIAL
            {
                Type = CRED_TYPE_GENERIC,
                TargetName = Name,
                CredentialBlob = blob,
                CredentialBlobSize = (uint)key.Length * 2,
                Persist = CRED_PERSIST_LOCAL_MACHINE,
                UserName = "ClipAssist",
            };
            if (!CredWriteW(ref cred, 0)) throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }
        finally { Marshal.FreeCoTaskMem(blob); }
    }

    /// <summary>Removes the key; nothing happens when none is stored.</summary>
    public static void Delete() => CredDeleteW(Name, CRED_TYPE_GENERIC, 0);
#else
    public static string? Read() => SecureStorage.Default.GetAsync(Name).GetAwaiter().GetResult();

    public static void Write(string key) => SecureStorage.Default.SetAsync(Name, key).GetAwaiter().GetResult();

    public static void Delete() => SecureStorage.Default.Remove(Name);
#endif
}
