// Stand-in for Microsoft.Win32.Security, the Win32 security wrapper library that no package
// registry serves: only the types and members that the auditor (003) calls on its Windows branch
// (a file's DACL, well-known SIDs, the user of a process token). They do the real work through
// System.Security.AccessControl and the process token; on Linux the auditor never calls them.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Microsoft.Win32.Security
{
    [Flags]
    public enum SECURITY_INFORMATION : uint
    {
        DACL_SECURITY_INFORMATION = 0x00000004,
    }

    /// <summary>An access mask; its bits are those of AccessTypeFlags.</summary>
    public enum AccessType : uint
    {
    }

    [Flags]
    public enum AccessTypeFlags : uint
    {
        GENERIC_ALL = 0x10000000,
        GENERIC_READ = 0x80000000,
    }

    [Flags]
    public enum TokenAccessType : uint
    {
        TOKEN_QUERY = 0x0008,
    }

    public class Sid
    {
        internal readonly SecurityIdentifier Identifier;

        internal Sid(SecurityIdentifier identifier)
        {
            Identifier = identifier;
        }

        public override string ToString()
        {
            return Identifier.Value;
        }
    }

    public sealed class Sids
    {
        private Sids() { }

        public static Sid Admins
        {
            get { return new Sid(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)); }
        }

        public static Sid Users
        {
            get { return new Sid(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)); }
        }
    }

    public abstract class Ace
    {
        internal abstract FileSystemAccessRule ToRule();
    }

    public class AceAccessAllowed : Ace
    {
        private readonly Sid mSid;
        private readonly AccessType mAccessType;

        public AceAccessAllowed(Sid sid, AccessType accessType)
        {
            mSid = sid;
            mAccessType = accessType;
        }

        internal override FileSystemAccessRule ToRule()
        {
            // A file maps GENERIC_ALL to all of its specific rights, GENERIC_READ to its read rights.
            uint mask = (uint)mAccessType;
            FileSystemRights rights = (mask & (uint)AccessTypeFlags.GENERIC_ALL) != 0
                ? FileSystemRights.FullControl
                : (mask & (uint)AccessTypeFlags.GENERIC_READ) != 0
                ? FileSystemRights.Read
                : (FileSystemRights)mask;
            return new FileSystemAccessRule(mSid.Identifier, rights, AccessControlType.Allow);
        }
    }

    /// <summary>The explicit entries of a file's discretionary access control list.</summary>
    public class Dacl
    {
        internal readonly System.Collections.Generic.List<FileSystemAccessRule> Rules =
            new System.Collections.Generic.List<FileSystemAccessRule>();

        internal Dacl(FileSecurity security)
        {
            foreach (FileSystemAccessRule rule in security.GetAccessRules(true, false, typeof(SecurityIdentifier)))
                Rules.Add(rule);
        }

        public void SetEmpty()
        {
            Rules.Clear();
        }

        public void AddAce(Ace ace)
        {
            Rules.Add(ace.ToRule());
        }
    }

    public class SecurityDescriptor
    {
        private readonly FileSecurity mSecurity;

        private SecurityDescriptor(FileSecurity security)
        {
            mSecurity = security;
        }

        public static SecurityDescriptor GetFileSecurity(string fileName, SECURITY_INFORMATION securityInformation)
        {
            return new SecurityDescriptor(File.GetAccessControl(fileName, ToSections(securityInformation)));
        }

        public Dacl Dacl
        {
            get { return new Dacl(mSecurity); }
        }

        /// <summary>
        /// Replaces the descriptor's DACL with the given entries only: like a DACL written with
        /// SetFileSecurity, it inherits nothing from the folder.
        /// </summary>
        public void SetDacl(Dacl dacl)
        {
            mSecurity.SetAccessRuleProtection(true, false);
            foreach (FileSystemAccessRule rule in mSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier)))
                mSecurity.RemoveAccessRuleSpecific(rule);
            foreach (FileSystemAccessRule rule in dacl.Rules)
                mSecurity.AddAccessRule(rule);
        }

        /// <summary>
        /// This stub ignores securityInformation and writes back whatever sections mSecurity was
        /// read with, whereas the library hands these flags on to the Win32 SetFileSecurity call.
        /// </summary>
        public void SetFileSecurity(string fileName, SECURITY_INFORMATION securityInformation)
        {
            File.SetAccessControl(fileName, mSecurity);
        }

        private static AccessControlSections ToSections(SECURITY_INFORMATION securityInformation)
        {
            return (securityInformation & SECURITY_INFORMATION.DACL_SECURITY_INFORMATION) != 0
                ? AccessControlSections.Access
                : AccessControlSections.None;
        }
    }

    public class AccessToken : IDisposable
    {
        private IntPtr mHandle;

        protected AccessToken(IntPtr handle)
        {
            mHandle = handle;
        }

        public Sid User
        {
            get
            {
                using (WindowsIdentity identity = new WindowsIdentity(mHandle))
                {
                    return new Sid(identity.User);
                }
            }
        }

        public void Dispose()
        {
            if (mHandle != IntPtr.Zero)
            {
                CloseHandle(mHandle);
                mHandle = IntPtr.Zero;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }

    public class AccessTokenProcess : AccessToken
    {
        public AccessTokenProcess(int processId, TokenAccessType desiredAccess)
            : base(Open(processId, desiredAccess))
        {
        }

        private static IntPtr Open(int processId, TokenAccessType desiredAccess)
        {
            IntPtr token;
            using (Process process = Process.GetProcessById(processId))
            {
                if (!OpenProcessToken(process.Handle, (uint)desiredAccess, out token))
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            return token;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);
    }
}
