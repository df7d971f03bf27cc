/*
 * Defines the contract that file manager storage backends implement: look up files and folders,
 * create, upload, delete, move, copy and rename them, and pick unused names. Concrete providers
 * are built through the configuration provider model, which calls Initialize with the provider's
 * attributes. Initialize captures four control-panel template paths, and the virtual properties
 * expose them unchanged.
 */
namespace Telerik.FileManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration.Provider;
    using System.IO;
    using System.Web;
    using System.Web.UI;

    using Microsoft.VisualBasic.FileIO;
    using Telerik.FileManager.Configuration;
    using Telerik.Web.UI;

	public abstract class FileManagerProvider : ProviderBase
    {
        /// <summary>
        /// Template paths for the four control panels, set only in Initialize and null when the
        /// matching configuration key is absent.
        /// </summary>
        private string ctrlPnlFolderNavigationTemplate;
        private string ctrlPnlToolbarTemplate;
        private string ctrlPnlFileGridTemplate;
        private string ctrlPnlFileUploadTemplate;

        public abstract DirectoryInfo GetFolder(string path);

        public abstract FileInfo GetFile(string path);

        public abstract Boolean CreateNewFolder(string parentFolder, string newFolderName);        

        public abstract void DeleteFileSystemObjects(List<FileSystemInfo> items);

        public abstract List<string> UploadFiles(DirectoryInfo targetDir, RadUpload uploader);

        public abstract Boolean DeleteDirectory(DirectoryInfo dir);

        public abstract Boolean DeleteFile(FileInfo file);

        public abstract Boolean MoveDirectory(String sourceDirName, String destParentName, String dirName);

        public abstract Boolean MoveDirectory(String sourceDirName, String destDirName);

        public abstract Boolean CopyFileSystemObject(String sourceName, String targetName, String objName);

        public abstract string GetNewFileName(string parentFolderFullName, string name);

        public abstract string GetNewFolderName(string parentFolderFullName, string name);

        public abstract Boolean RenameFolder(DirectoryInfo parentDir, String oldName, string newName);

        public abstract Boolean RenameFile(FileInfo filePath, String oldName, string newName);

        public abstract Boolean TryDeleteFile(FileInfo file, Boolean throwError);

        public abstract Boolean TryDeleteDirectory(DirectoryInfo dir, Boolean throwError);

        /// <summary>
        /// Virtual so that a derived provider can supply its templates from somewhere other than
        /// configuration.
        /// </summary>
        public virtual string CtrlPnlFolderNavigationTemplate
        {
            get { return this.ctrlPnlFolderNavigationTemplate; }
        }

        public virtual string CtrlPnlToolbarTemplate
        {
            get { return this.ctrlPnlToolbarTemplate; }
        }

        public virtual string CtrlPnlFileGridTemplate
        {
            get { return this.ctrlPnlFileGridTemplate; }
        }

        public virtual string CtrlPnlFileUploadTemplate
        {
            get { return this.ctrlPnlFileUploadTemplate; }
        }

        /// <summary>
        /// Runs once after the provider is created from configuration. base.Initialize records the
        /// name, then each template is read from its own attribute; the toolbar template comes from
        /// the key ctrlPnlToolbarFolder.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            this.ctrlPnlFolderNavigationTemplate = config["ctrlPnlFolderNavigationTemplate"];
            this.ctrlPnlToolbarTemplate = config["ctrlPnlToolbarFolder"];
            this.ctrlPnlFileGridTemplate = config["ctrlPnlFileGridTemplate"];
            this.ctrlPnlFileUploadTemplate = config["ctrlPnlFileUploadTemplate"];
        }         
    }
}
