/*
 * Carries out file and folder operations directly on the local file system, optionally under a
 * configured Windows account. The constructor decides once, for the current web user, whether to
 * impersonate. Each mutating method then runs its work between Impersonate and UndoImpersonation,
 * with the undo in a finally block so the thread's identity is restored even when the operation
 * throws. Caller-supplied names pass through CombineInFolder, which rejects names that resolve
 * outside the target folder, and GetNewFileName and GetNewFolderName append " (n)" to pick a free
 * name.
 */
namespace Telerik.FileManager
{
	using System;
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using System.IO;
    using System.Web;
    using System.Security.Principal;

    using Microsoft.VisualBasic.FileIO;
    using Telerik.FileManager.Configuration;
    using Telerik.Web.UI;

    public class DefaultProvider : FileManagerProvider
    {
        /// <summary>
        /// Null when no account is configured or the current user is not allowed to use it; every
        /// method checks for null and then runs under the process's own identity.
        /// </summary>
        private ImpersonateUser impersonation;

        /// <summary>
        /// When a username is configured, this reads HttpContext.Current.User, so the provider must
        /// then be created during a request; the impersonation decision stays fixed for the life of
        /// the instance.
        /// </summary>
        public DefaultProvider()
        {
            ImpersonationSettings impSettings = ConfigHelper.Handler.Impersonation;

            if (impSettings != null && !string.IsNullOrEmpty(impSettings.Username) && impSettings.IsUserAllowed(HttpContext.Current.User))
            {
                string userName = impSettings.Username;
                // Splits a domain-qualified name: "DOMAIN\svc" gives domain "DOMAIN" and user
                // "svc", while a bare "svc" gives an empty domain and user "svc". Anything after a
                // second backslash is dropped.
                string[] arr = userName.Split('\\');

                impersonation = new ImpersonateUser
                    (
                        arr.Length > 1 ? arr[0] : string.Empty,
                        arr.Length > 1 ? arr[1] : arr[0],
                        impSettings.Password
                    );
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the path is not an existing folder, so callers
        /// must check for null; GetFile does the same for files.
        /// </summary>
        public override DirectoryInfo GetFolder(string path)
        {
            if (Directory.Exists(path))
            {
                return new DirectoryInfo(path);
            }
            else
            {
                return null;
            }
        }

        public override FileInfo GetFile(string path)
        {
            if (File.Exists(path))
            {
                return new FileInfo(path);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The name is made unique first, so asking for "Images" when that folder exists creates
        /// "Images (1)".
        /// </summary>
        public override bool CreateNewFolder(string parentFolder, string newFolderName)
        {
            if (impersonation != null) 
            {
                impersonation.Impersonate();
            }
            try
            {
                String desiredName = GetNewFolderName(parentFolder, newFolderName);
                DirectoryInfo newDir = Directory.CreateDirectory(desiredName);
                return newDir.Exists;
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Items are deleted in order with throwError set, so the first failure stops the loop and
        /// leaves the later items in place; directories are removed together with their contents.
        /// </summary>
        public override void DeleteFileSystemObjects(List<FileSystemInfo> items)
        {
            if (impersonation != null)
            {
                impersonation.Impersonate();
            }
            try
            {
                foreach (FileSystemInfo item in items)
                {
                    if (item is FileInfo)
                    {
                        this.TryDeleteFile((FileInfo)item, true);
                    }
                    else
                    {
                        this.TryDeleteDirectory((DirectoryInfo)item, true);
                    }
                }
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Saves every uploaded file into targetDir and returns the saved names, without folder, in
        /// upload order.
        /// </summary>
        public override List<string> UploadFiles(DirectoryInfo targetDir, RadUpload uploader)
        {            
            List<string> savedFiles = new List<string>();

            if (impersonation != null) 
            {
                impersonation.Impersonate();
            }
            try
            {
                foreach (UploadedFile file in uploader.UploadedFiles)
                {
                    int sameNameFilesCount = 0;
                    // The result is discarded; the call's effect is the check that the full name
                    // with extension stays inside targetDir, throwing FileManagerException
                    // otherwise.
                    CombineInFolder(targetDir.FullName, file.GetNameWithoutExtension() + file.GetExtension());
                    string pathToSave = CombineInFolder(targetDir.FullName, file.GetNameWithoutExtension());
                    String candidatePath = pathToSave;

                    // Without overwrite, a numbered suffix is added until the name is free. If
                    // "report.pdf" and "report (1).pdf" both exist, the count reaches 2 and the
                    // file is saved as "report (2).pdf".
                    if (!uploader.OverwriteExistingFiles) 
                    {
                        while (System.IO.File.Exists(candidatePath + file.GetExtension()))
                        {
                            sameNameFilesCount++;
                            candidatePath = pathToSave + " (" + sameNameFilesCount.ToString() + ")";
                        }
                    }

                    file.SaveAs(candidatePath + file.GetExtension());

                    // Rebuilds the bare name with the same suffix that was used on disk, so the
                    // returned list matches the saved files.
                    string savedFile =
                        file.GetNameWithoutExtension() +
                        (sameNameFilesCount > 0 ? " (" + sameNameFilesCount.ToString() + ")" : string.Empty) +
                        file.GetExtension();

                    savedFiles.Add(savedFile);

                }
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }

            return savedFiles;
        }

        /// <summary>
        /// Wraps the recursive delete in impersonation so that it runs with the configured
        /// account's rights; DeleteFile does the same for a single file.
        /// </summary>
        public override bool DeleteDirectory(DirectoryInfo dir)
        {
            if (impersonation != null)
            {
                impersonation.Impersonate();
            }
            try
            {
                return this.TryDeleteDirectory(dir, true);
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }
        }

        public override bool DeleteFile(FileInfo file)
        {
            if (impersonation != null)
            {
                impersonation.Impersonate();
            }
            try
            {
                return this.TryDeleteFile(file, true);
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// The free-name lookup here runs before impersonation starts, because impersonation
        /// happens only inside the two-argument overload. Moving "Docs" into a parent that already
        /// has "Docs" yields "Docs (1)".
        /// </summary>
        public override bool MoveDirectory(string sourceDirName, string destParentName, string dirName)
        {
            string destDirName = GetNewFolderName(destParentName, dirName);
            return this.MoveDirectory(sourceDirName, destDirName);
        }

        /// <summary>
        /// Directory.Move both moves and renames. The result is whether the destination exists
        /// afterwards, and errors from the move propagate to the caller.
        /// </summary>
        public override bool MoveDirectory(String sourceDirName, String destDirName)
        {
            if (impersonation != null)
            {
                impersonation.Impersonate();
            }
            try
            {
                Directory.Move(sourceDirName, destDirName);
                return Directory.Exists(destDirName);
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }
        }

        public override bool CopyFileSystemObject(string sourceName, string targetName, string objName)
        {
            if (impersonation != null)
            {
                impersonation.Impersonate();
            }
            try
            {
                // A folder source is copied recursively to a free folder name under targetName,
                // and a file source to a free file name; if the source is neither, nothing is
                // copied and false is returned.
                if (Directory.Exists(sourceName))
                {
                    FileSystem.CopyDirectory(sourceName, GetNewFolderName(targetName, objName));
                    return true;
                }
                else if (File.Exists(sourceName))
                {
                    File.Copy(sourceName, GetNewFileName(targetName, objName));
                    return true;
                }
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }

            return false;
        }

        /// <summary>
        /// Guards every user-supplied name. The combined path is normalized, and its parent must
        /// equal the normalized parent folder, compared without trailing separators and ignoring
        /// case. With parent "C:\site\files", "a.txt" passes. "..\web.config" resolves into
        /// "C:\site" and "sub\a.txt" into "C:\site\files\sub", so both throw. A rooted name
        /// replaces the parent in Path.Combine and is rejected the same way, and a root path, whose
        /// directory name is null, fails too.
        /// </summary>
        private static string CombineInFolder(string parentFolderFullName, string name)
        {
            string combined = Path.Combine(parentFolderFullName, name);
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string parentFull = Path.GetFullPath(parentFolderFullName).TrimEnd(separators);
            string itemParent = Path.GetDirectoryName(Path.GetFullPath(combined));
            if (itemParent == null || !string.Equals(itemParent.TrimEnd(separators), parentFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new FileManagerException(String.Format(
                    "The name '{0}' is not a valid name inside '{1}'", name, parentFolderFullName));
            }

            return combined;
        }

        /// <summary>
        /// Only the first candidate goes through CombineInFolder; later ones are built from the
        /// parent, the base name and the extension. For "notes.txt" with "notes.txt" and "notes
        /// (1).txt" present, the loop yields "notes (2).txt".
        /// </summary>
        public override string GetNewFileName(string parentFolderFullName, string name)
        {
            int count = 0;
            string desiredFullName = CombineInFolder(parentFolderFullName, name);
            if (File.Exists(desiredFullName))
            {
                FileInfo fi = new FileInfo(desiredFullName);
                do
                {
                    count++;
                    string cut = fi.Name;
                    int end = cut.LastIndexOf('.');
                    // end > 0 keeps a name whose only dot is its first character as the whole base
                    // name.
                    if (end > 0)
                    {
                        cut = cut.Substring(0, end);
                    }
                    desiredFullName = String.Format("{0}" + Path.DirectorySeparatorChar + "{1} ({2}){3}",
                        parentFolderFullName, cut, count.ToString(), fi.Extension);
                } while (File.Exists(desiredFullName));
            }

            return desiredFullName;
        }

        /// <summary>
        /// Uses the same scheme as GetNewFileName but without extension handling, so with "New
        /// Folder" taken the result is "...\New Folder (1)". It returns the full path, not just the
        /// name.
        /// </summary>
        public override string GetNewFolderName(string parentFolderFullName, string name)
        {
            int count = 0;
            string desiredFullName = CombineInFolder(parentFolderFullName, name);
            while (Directory.Exists(desiredFullName))
            {
                count++;
                desiredFullName = String.Format("{0}" + Path.DirectorySeparatorChar + "{1} ({2})",
                    parentFolderFullName, name, count.ToString());
            }

            return desiredFullName;
        }

        /// <summary>
        /// The existence check and name validation run under the process identity, and the rename
        /// itself goes through MoveDirectory, which impersonates. An existing target name throws
        /// FileManagerException instead of picking a free name.
        /// </summary>
        public override bool RenameFolder(DirectoryInfo parentDir, String oldName, string newName)
        {
            String newPath = CombineInFolder(parentDir.FullName, newName);
            String oldPath = CombineInFolder(parentDir.FullName, oldName);
            if (Directory.Exists(newPath))
            {
                throw new FileManagerException(String.Format(
                    "Can not rename folder '{0}' to '{1}'. The folder with the same name already exists in '{2}'",
                    oldName, newName, parentDir.FullName));
            }
            else
            {
                return this.MoveDirectory(oldPath, newPath);
            }
        }

        /// <summary>
        /// Both names are resolved inside the file's own folder, so the file stays in that folder,
        /// and oldName rather than filePath.Name selects the source. A missing filePath returns
        /// false without touching anything, and an existing target throws.
        /// </summary>
        public override bool RenameFile(FileInfo filePath, string oldName, string newName)
        {
            if (impersonation != null)
            {
                impersonation.Impersonate();
            }

            try
            {
                if (filePath.Exists)
                {
                    String newPath = CombineInFolder(filePath.Directory.FullName, newName);
                    String oldPath = CombineInFolder(filePath.Directory.FullName, oldName);
                    if (File.Exists(newPath))
                    {
                        throw new FileManagerException(String.Format(
                            "Can not rename file '{0}' to '{1}'. File with the same name already exists in '{2}'",
                            oldName, newName, filePath.Directory.FullName));
                    }
                    else
                    {
                        File.Move(
                            oldPath,
                            newPath);

                        return File.Exists(newPath);
                    }
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }            
        }

        /// <summary>
        /// With throwError false, any exception is swallowed and false is returned; with true, it
        /// is rethrown unchanged. These helpers do not impersonate, so callers wrap them.
        /// </summary>
        public override bool TryDeleteFile(FileInfo file, bool throwError)
        {
            try
            {
                file.Delete();
                return !File.Exists(file.FullName);
            }
            catch
            {
                if (throwError)
                {
                    throw;
                }
            }

            return false;
        }

        public override bool TryDeleteDirectory(DirectoryInfo dir, bool throwError)
        {
            try
            {
                dir.Delete(true);
                return !Directory.Exists(dir.FullName);
            }
            catch
            {
                if (throwError)
                {
                    throw;
                }
            }

            return false;
        }
    }
}
