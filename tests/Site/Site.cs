/*
 * Copies the repository's example folder to a new temporary folder and lets the caller edit the
 * copy. It then runs the example's start script with bash on a free loopback port and waits until
 * the login page answers. Tests place files with Folder and PathOf, get a signed-in Browser from
 * SignIn, and call Dispose to stop the server and delete the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Telerik.FileManager.Tests.Site
{
    /// <summary>
    /// The example site, copied to a temporary folder and served by the README's start script on a
    /// free port with the assemblies of this test run.
    /// </summary>
    public sealed class Site : IDisposable
    {
        private readonly Process process;

        public Site() : this(null)
        {
        }

        internal Site(Action<string> prepare)
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder one parent at a time and stops at the first
            // folder that holds example/start.
            while (!File.Exists(Path.Combine(repo, "example", "start")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            Folder = Path.Combine(Path.GetTempPath(), "fm-site-" + Guid.NewGuid().ToString("N"));
            // Copy skips every bin folder; the script gets this test run's base directory through
            // --bin instead.
            Copy(Path.Combine(repo, "example"), Folder);
            // prepare runs on the copy before the server starts, so its edits are there on the
            // first request.
            if (prepare != null)
                prepare(Folder);

            // Port 0 makes the OS pick a free loopback port; the listener is stopped at once so
            // the script can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ProcessStartInfo start = new ProcessStartInfo("bash", string.Format("\"{0}\" --site \"{1}\" --port {2} --bin \"{3}\"",
                Path.Combine(repo, "example", "start"), Folder, Port, AppDomain.CurrentDomain.BaseDirectory));
            start.UseShellExecute = false;
            process = Process.Start(start);
            // Up to 240 tries, 500 ms apart (about two minutes). Any exception from requesting
            // /Login.aspx counts as not started yet.
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    new Browser(this).Get("/Login.aspx");
                    return;
                }
                catch (Exception)
                {
                    Thread.Sleep(500);
                }
            }
            // The server and folder are cleaned up here because a throwing constructor hands the
            // caller nothing to dispose.
            Dispose();
            throw new InvalidOperationException("The example site did not start.");
        }

        public string Folder { get; private set; }

        public int Port { get; private set; }

        public string PathOf(string relative)
        {
            return Path.Combine(Folder, relative);
        }

        public Browser SignIn(string user)
        {
            Browser browser = new Browser(this);
            browser.Get("/Login.aspx");
            // Posts the login form with the user name also given as the password.
            browser.Post(null, null, "userName", user, "password", user, "signIn", "Sign in");
            return browser;
        }

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(source))
                if (Path.GetFileName(folder) != "bin")
                    Copy(folder, Path.Combine(target, Path.GetFileName(folder)));
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                // Sends SIGTERM with kill and waits up to 20 seconds before deleting the copied
                // folder.
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                process.WaitForExit(20000);
            }
            Directory.Delete(Folder, true);
        }
    }
}
