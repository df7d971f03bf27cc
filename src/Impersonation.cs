/*
 * Switches the current thread to another Windows account through the Win32 logon API, and back
 * again. Impersonate logs the account on, duplicates its token and starts impersonation through
 * WindowsIdentity, keeping the resulting context in an instance field. UndoImpersonation reverts
 * that context, so it must follow a successful Impersonate on the same instance.
 */
namespace Telerik.FileManager
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;

    #pragma warning disable 1591

    public class Impersonation
    {
        [DllImport("advapi32.dll")]
        private static extern int LogonUserA(string lpszUserName,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int DuplicateToken(
            IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        WindowsImpersonationContext impersonationContext;

        private string domain;
        private string username;
        private string password;

        public Impersonation()
        {
        }

        public Impersonation(string domain, string username, string password)
        {
            this.domain = domain;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Returns false without calling the API when no username was supplied, as happens after
        /// the parameterless constructor.
        /// </summary>
        public bool Impersonate()
        {
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            return this.Impersonate(domain, username, password);
        }

        /// <summary>
        /// RevertToSelf runs first so that the logon happens under the process identity rather than
        /// under any current impersonation. On success both raw handles are closed right away and
        /// only the impersonation context is kept. If any step fails, the handles opened so far are
        /// closed and false is returned.
        /// </summary>
        public bool Impersonate(string domain, string userName, string password)
        {
            WindowsIdentity tempWindowsIdentity;

            IntPtr logon_token = IntPtr.Zero;
            IntPtr token_duplicate = IntPtr.Zero;

            if (RevertToSelf())
            {
                if (LogonUserA(userName, domain, password,LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref logon_token) != 0)
                {
                    if (DuplicateToken(logon_token, 2, ref token_duplicate) != 0)
                    {
                        tempWindowsIdentity = new WindowsIdentity(token_duplicate);
                        impersonationContext = tempWindowsIdentity.Impersonate();
                        tempWindowsIdentity.Dispose();
                        if (impersonationContext != null)
                        {
                            CloseHandle(logon_token);
                            CloseHandle(token_duplicate);
                            return true;
                        }
                    }
                }
            }

            if (logon_token != IntPtr.Zero) 
            {
                CloseHandle(logon_token);
            }
            if (token_duplicate != IntPtr.Zero) 
            {
                CloseHandle(token_duplicate);
            }

            return false;
        }

        /// <summary>
        /// Throws if called before a successful Impersonate, because the context field is set only
        /// there.
        /// </summary>
        public void UndoImpersonation()
        {
            impersonationContext.Undo();
        }
    }
}
