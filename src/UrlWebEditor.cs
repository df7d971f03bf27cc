/*
 * Edits a URL string by letting the user pick a folder and a file in an embedded ManageFiles
 * control. Reading Value turns the selection into an app-relative path, and writing Value moves
 * the control to the folder that holds the given path. Members ensure the child control exists
 * before using it, and folder changes are forwarded as ValueChanged events carrying the new folder
 * path.
 */
using System;
using System.IO;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Drawing.Design;
using Telerik.Cms.Web.UI;

namespace Telerik.FileManager
{
    public class UrlWebEditor : WebUITypeEditor<string>
    {
        ManageFiles manageFiles;

        public override string Value
        {
            get
            {
                EnsureChildControls();
                // An empty folder path is returned unchanged.
                string path = manageFiles.SelectedFolder.FullName;
                if (path != string.Empty)
                {
                    // The trailing separator is trimmed so that the application root compares
                    // equal however MapPath ends it.
                    string physicalAppPath = this.Page.Server.MapPath(this.Page.Request.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
                    if (path != physicalAppPath)
                    {
                        physicalAppPath += Path.DirectorySeparatorChar;
                        // For example, with the app at C:\site, the folder C:\site\img becomes
                        // ~\img, then ~/img, and with a.gif selected the result is ~/img/a.gif;
                        // the root folder itself gives ~/a.gif.
                        path = path.Replace(physicalAppPath, @"~\");
                    }
                    else
                        path = @"~\";
                    path = path.Replace(@"\", "/");
                    string[] itemNames = manageFiles.SelectedFiles;
                    // Only the first selected file is used; with no file selected the value is
                    // null.
                    if (itemNames.Length > 0)
                    {
                        if (!path.EndsWith("/")) path += "/";
                        path += itemNames[0];
                    }
                    else
                        path = null;
                }
                return path;
            }
            set
            {
                EnsureChildControls();
                string path = value;
                if (path != string.Empty)
                {
                    try
                    {
                        path = this.Page.Server.MapPath(path);
                        int index = path.LastIndexOf(Path.DirectorySeparatorChar);
                        if (index < 0)
                            return;
                        // A dot after the last separator is taken to mean a file name, so
                        // ~/img/a.gif selects C:\site\img, while ~/img keeps the whole mapped path
                        // as the folder.
                        int pointIndex = path.IndexOf('.', index);
                        if (pointIndex > 0)
                            path = path.Substring(0, index);
                        manageFiles.SelectedFolder = new DirectoryInfo(path);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public string GridClientID
        {
            get
            {
                this.EnsureChildControls();
                return this.manageFiles.GridClientID;
            }
        }

        public override UITypeEditorEditStyle GetEditStyle()
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override void EditValue(string value)
        {
            Value = value;
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.manageFiles = new ManageFiles();
            // The three flags are passed to ManageFiles to set which file-grid columns are shown.
            this.manageFiles.SetFilesGridColumnVisibility(false, false, false);
            this.manageFiles.SelectedFolderChanged += new FileSystemEventHandler(fileManager_SelectedFolderChanged);
            this.Controls.Add(this.manageFiles);
        }

        /// <summary>
        /// Raises ValueChanged with the new folder's path, not with the URL that Value would
        /// return.
        /// </summary>
        void fileManager_SelectedFolderChanged(object source, FileSystemEventArgs e)
        {
            OnValueChanged(new ValueChangedEventArgs(e.Path));
        }
    }
}
