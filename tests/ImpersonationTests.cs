/*
 * Runs the Impersonation class for real. Files are written before and after UndoImpersonation, and
 * the Unix stat command reads their owners, which must be the "nobody" account and then the test's
 * own user. Unknown or empty accounts must give false from Impersonate.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telerik.FileManager;
using Xunit;

namespace Telerik.FileManager.Tests
{
    /// <summary>
    /// Collections marked this way run with nothing else in parallel, so no other test runs while
    /// the account is switched.
    /// </summary>
    [CollectionDefinition("alone", DisableParallelization = true)]
    public class AloneCollection
    {
    }

    /// <summary>Job 3: the Impersonation class switches its caller to another account and back.</summary>
    [Collection("alone")]
    public class ImpersonationTests
    {
        /// <summary>
        /// Runs "stat -c %U" on the path and returns the owner's user name from its output, so the
        /// tests need a Unix stat on the PATH.
        /// </summary>
        internal static string Owner(string path)
        {
            Process stat = Process.Start(new ProcessStartInfo("stat", "-c %U \"" + path + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
            string owner = stat.StandardOutput.ReadToEnd().Trim();
            stat.WaitForExit();
            return owner;
        }

        [Fact]
        public void ImpersonateRunsAsTheAccountUntilUndone()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Opens the folder to every account so that "nobody" can create a file in it.
            Process.Start("chmod", "777 " + folder).WaitForExit();
            try
            {
                Impersonation impersonation = new Impersonation(string.Empty, "nobody", "unused");
                Assert.True(impersonation.Impersonate());
                File.WriteAllText(Path.Combine(folder, "as-nobody.txt"), "x");
                impersonation.UndoImpersonation();
                File.WriteAllText(Path.Combine(folder, "as-self.txt"), "x");

                Assert.Equal("nobody", Owner(Path.Combine(folder, "as-nobody.txt")));
                Assert.Equal(Environment.UserName, Owner(Path.Combine(folder, "as-self.txt")));
                // An account that does not exist and a default-constructed instance both give
                // false rather than throwing.
                Assert.False(new Impersonation(string.Empty, "no-such-account", "unused").Impersonate());
                Assert.False(new Impersonation().Impersonate());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
