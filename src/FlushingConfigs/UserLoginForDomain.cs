/*
 * Logs on to a Windows account through advapi32 and runs the current thread under that identity
 * until undoImpersonation is called. The impersonation context is kept in a field between the two
 * calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace FlushingConfigs
{
    public class UserLoginForDomain
    {
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        private WindowsImpersonationContext impersonationContext;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int LogonUser(string lpszUserName, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        public UserLoginForDomain()
        {
        }

        public bool impersonateValidUser(String userName, String domain, String password)
        {
            WindowsIdentity tempWindowsIdentity;
            IntPtr token = IntPtr.Zero;
            IntPtr tokenDuplicate = IntPtr.Zero;

            // LogonUser and DuplicateToken report success with a nonzero result. Any zero result
            // ends the attempt with false and leaves the context unset.
            if (LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token) != 0)
            {
                if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                {
                    tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                    // The duplicated token becomes a WindowsIdentity, and the context from its
                    // Impersonate call is stored for undoImpersonation.
                    impersonationContext = tempWindowsIdentity.Impersonate();
                    if (impersonationContext != null)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        public void undoImpersonation()
        {
            // Only valid after impersonateValidUser has returned true, since that is where the
            // context field is set.
            impersonationContext.Undo();
        }
    }
}
