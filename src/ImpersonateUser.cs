/*
 * Logs a configured Windows account on and impersonates it for the current thread, then undoes the
 * impersonation; DefaultProvider uses it around each file operation. Each instance keeps
 * its own token handle and impersonation context, and UndoImpersonation acts on what its own
 * Impersonate stored.
 */
namespace Telerik.FileManager
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;

    #pragma warning disable 1591

    public class ImpersonateUser
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr handle);

        private IntPtr tokenHandle = new IntPtr(0);
        private WindowsImpersonationContext impersonatedUser;

        private string domain;
        private string username;
        private string password;

        public ImpersonateUser()
        {

        }

        public ImpersonateUser(string domain, string username, string password)
        {
            this.domain = domain;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Without a username, no logon is tried and false is returned.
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
        /// Callers must hold full trust under code access security. Any failure, including the
        /// Win32Exception raised for a failed logon, is caught and reported only as false.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public bool Impersonate(string domainName, string userName, string password)
        {
            try
            {                
                tokenHandle = IntPtr.Zero;
                bool loggedOn = LogonUser(
                    userName,
                    domainName,
                    password,
                    2,
                    0,
                    ref tokenHandle);

                if (!loggedOn)
                {
                    int returnValue = Marshal.GetLastWin32Error();
                    Console.WriteLine("LogonUser call failed with error code : " + returnValue);
                    throw new Win32Exception(returnValue);
                }

                using (WindowsIdentity identity = new WindowsIdentity(tokenHandle))
                {
                    impersonatedUser = identity.Impersonate();
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reverts the stored context and then closes the stored token, if one was opened.
        /// </summary>
        public void UndoImpersonation()
        {
            impersonatedUser.Undo();
            if (tokenHandle != IntPtr.Zero)
            {
                CloseHandle(tokenHandle);
            }
        }
    }
}
