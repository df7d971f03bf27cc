/*
 * Starts the example site with an impersonation rule in its web.config that allows "admin" and
 * denies everyone else. It then signs in as two users, each creating a folder in its own prepared
 * directory, and reads each new folder's owner with ImpersonationTests.Owner, so ownership on disk
 * shows which account did the work.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Telerik.FileManager.Tests.Site
{
    /// <summary>Job 3 through the site: an allowed user's changes run under the configured account.</summary>
    public class ImpersonationSiteTests
    {
        [Fact]
        public void AllowedUsersWorkAsTheConfiguredAccount()
        {
            using (Site site = new Site(folder =>
            {
                string config = Path.Combine(folder, "web.config");
                // The element is spliced in just before the opening providers tag, so the copied
                // web.config must contain that tag for the rule to exist.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<providers>",
                    "<impersonation username=\"nobody\" password=\"unused\"><allow users=\"admin\" /><deny users=\"*\" /></impersonation><providers>"));
                Directory.CreateDirectory(Path.Combine(folder, "allowed"));
                Directory.CreateDirectory(Path.Combine(folder, "denied"));
                // Both directories get mode 777 so that either account can create a folder inside
                // them.
                Process.Start("chmod", "777 \"" + Path.Combine(folder, "allowed") + "\" \"" + Path.Combine(folder, "denied") + "\"").WaitForExit();
            }))
            {
                new FileManagerPage(site.SignIn("admin").Get("/Default.aspx")).Tree(site.PathOf("allowed")).Click("<strong>Create New Folder");
                // "editor" matches no allow rule, so deny users="*" applies to this change.
                new FileManagerPage(site.SignIn("editor").Get("/Default.aspx")).Tree(site.PathOf("denied")).Click("<strong>Create New Folder");

                Assert.Equal("nobody", ImpersonationTests.Owner(site.PathOf("allowed/New Folder")));
                // The owner is expected to be the account running the tests, which is also the
                // account Site starts the server under.
                Assert.Equal(Environment.UserName, ImpersonationTests.Owner(site.PathOf("denied/New Folder")));
            }
        }
    }
}
