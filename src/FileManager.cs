/*
 * Gives callers one entry point to the configured FileManagerProvider: every file-system method
 * passes its arguments unchanged to Provider, which ManagerBase selects from the provider
 * settings. The default provider, or the one named in the constructor, is chosen. Both
 * constructors also read the impersonation settings and, when the current user is allowed, prepare
 * an ImpersonateUser for the configured account. All configuration is read through
 * ConfigHelper.Handler.
 */
using System;
using System.Configuration;
using System.IO;
using Telerik.Web.UI;
using System.Web;
using Telerik.FileManager.Configuration;
using System.Collections.Generic;
using Telerik.Utilities;
using System.Security.Principal;

namespace Telerik.FileManager
{
    /// <summary>
    /// Central access point for configuration, Provides access to configured providers and methods for managing the File System.
    /// </summary>
    public class FileManager : ManagerBase<FileManagerProvider>
    {
        #region << Members >>

        /// <summary>
        /// Set only when impersonation settings exist, a user name is configured and the current
        /// user is allowed; otherwise it stays null.
        /// </summary>
        ImpersonateUser impersonation;

        #endregion

        #region << Constructor >>

        /// <summary>
        /// Initializes a new instance of the <see cref="FileManager"/> class.
        /// </summary>
        public FileManager()
        {
           
            // HttpContext.Current is dereferenced only after the settings and the user name pass
            // their checks, because && short-circuits.
            Telerik.FileManager.Configuration.ImpersonationSettings impersonationSettings = ConfigHelper.Handler.Impersonation;
            if (impersonationSettings != null
                && !String.IsNullOrEmpty(impersonationSettings.Username)
                && impersonationSettings.IsUserAllowed(HttpContext.Current.User))
            {
                // The configured name is split on backslashes. "dom\name" gives domain "dom" and
                // user "name". A plain "name" gives an empty domain. "a\b\c" gives domain "a" and
                // user "b", and the rest is ignored.
                string[] usernames = impersonationSettings.Username.Split('\\');
                impersonation = new ImpersonateUser(usernames.Length > 1 ? usernames[0] : String.Empty, usernames.Length > 1 ? usernames[1] : usernames[0], impersonationSettings.Password);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileManager"/> class. Creates an instance of the specified provider.
        /// </summary>
        /// <param name="providerName">Name of the specified Custom FileManager provider.</param>
        public FileManager(string providerName) : base(providerName)
        {
            // Repeats the impersonation logic of the parameterless constructor, while
            // base(providerName) selects the named provider. A change made to one constructor
            // affects only instances built through it.
            Telerik.FileManager.Configuration.ImpersonationSettings impersonationSettings = ConfigHelper.Handler.Impersonation;
            if (impersonationSettings != null
                && !String.IsNullOrEmpty(impersonationSettings.Username)
                && impersonationSettings.IsUserAllowed(HttpContext.Current.User))
            {
                string[] usernames = impersonationSettings.Username.Split('\\');
                impersonation = new ImpersonateUser(usernames.Length > 1 ? usernames[0] : String.Empty, usernames.Length > 1 ? usernames[1] : usernames[0], impersonationSettings.Password);
            }
        }

        #endregion

        #region << Properties >>

        /// <summary>
        /// Gets the default provider name.
        /// </summary>
        /// <value>The default provider name.</value>
        public static string DefaultProviderName
        {
            get
            {
                // Static form of the same configuration value as DefaultProvider. ManageFiles uses
                // it when no provider name has been set.
                return ConfigHelper.Handler.DefaultProvider;
            }
        }

        /// <summary>
        /// Gets the providers settings.
        /// </summary>
        /// <value>The providers settings.</value>
        protected override ProviderSettingsCollection ProvidersSettings
        {
            get
            {
                // Supplies ManagerBase with the provider entries from configuration, from which
                // Provider is resolved.
                return ConfigHelper.Handler.Providers;
            }
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public override string ModuleName
        {
            get
            {
                // A fixed module name.
                return "File manager";
            }
        }

        /// <summary>
        /// Gets the default provider for this Class instance.
        /// </summary>
        /// <value>The default provider.</value>
        public override string DefaultProvider
        {
            get
            {
                return ConfigHelper.Handler.DefaultProvider;
            }
        }

        #endregion

        #region << Methods >>

        /// <summary>
        /// Gets the specified folder by a given path.
        /// </summary>
        /// <param name="path">Specified Virtual or Physical Path to a folder.</param>
        /// <returns></returns>
        public DirectoryInfo GetFolder(string path)
        {
            // This and every method below return the provider's result unchanged. Missing paths,
            // duplicates and failures behave as the configured provider decides.
            return Provider.GetFolder(path);
        }

        /// <summary>
        /// Gets the specified file by a given path.
        /// </summary>
        /// <param name="path">Specified Virtual or Physical Path to a file.</param>
        /// <returns></returns>
        public FileInfo GetFile(string path)
        {
            return Provider.GetFile(path);
        }

        /// <summary>
        /// Creates new folder on the specified path.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <param name="newFolderName">New name of the folder.</param>
        /// <returns></returns>
        public bool CreateNewFolder(String parentFolder, String newFolderName)
        {
            // Passes the parent path and the new folder name separately; the provider combines
            // them and reports success as a bool.
            return Provider.CreateNewFolder(parentFolder, newFolderName);
        }

        /// <summary>
        /// Deletes the specified file or folder from the file system.
        /// </summary>
        /// <param name="items">The items that will be deleted.</param>
        public void DeleteFileSystemObjects(List<FileSystemInfo> items)
        {
            // The list can mix files and folders, since it is typed as FileSystemInfo.
            Provider.DeleteFileSystemObjects(items);
        }

        /// <summary>
        /// Uploads a number of files of the target directory.
        /// </summary>
        /// <param name="targetDir">The target dir.</param>
        /// <param name="uploader">The uploader.</param>
        /// <returns></returns>
        public List<string> UploadFiles(DirectoryInfo targetDir, RadUpload uploader)
        {
            // The provider reads the posted files from the upload control and returns a list of
            // strings from its own result.
            return Provider.UploadFiles(targetDir, uploader);
        }

        /// <summary>
        /// Deletes the directory.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <returns></returns>
        public bool DeleteDirectory(DirectoryInfo dir)
        {
            return Provider.DeleteDirectory(dir);
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public bool DeleteFile(FileInfo file)
        {
            return Provider.DeleteFile(file);
        }

        /// <summary>
        /// Moves a directory in another directory.
        /// </summary>
        /// <param name="sourceDirName">The source dir path.</param>
        /// <param name="destParentName">The dest parent dir path.</param>
        /// <param name="dirName">The dir name.</param>
        /// <returns></returns>
        public bool MoveDirectory(string sourceDirName, string destParentName, string dirName)
        {
            // This overload takes the destination parent and the folder name separately. The
            // overload below takes a complete destination path.
            return Provider.MoveDirectory(sourceDirName, destParentName, dirName);
        }

        /// <summary>
        /// Moves a directory.
        /// </summary>
        /// <param name="sourceDirName">The source dir path.</param>
        /// <param name="destDirName">The dest dir path.</param>
        /// <returns></returns>
        public bool MoveDirectory(string sourceDirName, string destDirName)
        {
            return Provider.MoveDirectory(sourceDirName, destDirName);
        }

        /// <summary>
        /// Copies the specified file system object.
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <param name="targetName">Name of the target.</param>
        /// <param name="objName">Name of the obj.</param>
        /// <returns></returns>
        public bool CopyFileSystemObject(string sourceName, string targetName, string objName)
        {
            // The source, target and object name are passed separately; how they combine is up to
            // the provider.
            return Provider.CopyFileSystemObject(sourceName, targetName, objName);
        }

        /// <summary>
        /// Gets a new file name.
        /// </summary>
        /// <param name="parentFolderFullName">Name of the parent folder.</param>
        /// <param name="name">The file name.</param>
        /// <returns></returns>
        public string GetNewFileName(string parentFolderFullName, string name)
        {
            // Asks the provider for a file name to use under the given parent.
            return Provider.GetNewFileName(parentFolderFullName, name);
        }

        /// <summary>
        /// Gets a new folder name.
        /// </summary>
        /// <param name="parentFolderFullName">Name of the parent folder.</param>
        /// <param name="name">The folder name.</param>
        /// <returns></returns>
        public string GetNewFolderName(string parentFolderFullName, string name)
        {
            // Folder counterpart of GetNewFileName, with the same delegation.
            return Provider.GetNewFolderName(parentFolderFullName, name);
        }

        /// <summary>
        /// Renames a folder.
        /// </summary>
        /// <param name="parentDir">The parent dir.</param>
        /// <param name="oldName">The old folder name.</param>
        /// <param name="newName">The new folder name.</param>
        /// <returns></returns>
        public bool RenameFolder(DirectoryInfo parentDir, string oldName, string newName)
        {
            // A folder is renamed by its parent and old name, a file by its FileInfo and old name,
            // and both return the provider's success flag.
            return Provider.RenameFolder(parentDir, oldName, newName);
        }

        /// <summary>
        /// Renames a file
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="oldName">The old file name.</param>
        /// <param name="newName">The new file name</param>
        /// <returns></returns>
        public bool RenameFile(FileInfo filePath, string oldName, string newName)
        {
            return Provider.RenameFile(filePath, oldName, newName);
        }

        /// <summary>
        /// Tries to delete a file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="throwError">if set to <c>true</c> [throw error].</param>
        /// <returns></returns>
        private bool TryDeleteFile(FileInfo file, bool throwError)
        {
            // Passes throwError through, so the provider decides whether a failure throws or only
            // returns false.
            return Provider.TryDeleteFile(file, throwError);
        }

        /// <summary>
        /// Tries to delete a directory.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="throwError">if set to <c>true</c> [throw error].</param>
        /// <returns></returns>
        private bool TryDeleteDirectory(DirectoryInfo dir, bool throwError)
        {
            return Provider.TryDeleteDirectory(dir, throwError);
        }
        #endregion


    }
}
