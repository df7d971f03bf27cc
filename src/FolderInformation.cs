/*
 * Wraps a DirectoryInfo as a file-system item that can list, copy, move, rename and delete a
 * folder. Listing builds new wrappers for each child directory and file, and GetAllEntries joins
 * them with folders before files. Size, Type and Extension are fixed values for every folder,
 * while name, path, date and existence come from the wrapped DirectoryInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telerik.FileManager
{
	[Serializable]
	public class FolderInformation : IFileSystemItem
	{
		private DirectoryInfo _folder;

		/// <summary>
		/// Throws when no folder exists at the path, so an instance built this way starts out
		/// pointing at an existing folder.
		/// </summary>
		public FolderInformation(string path)
		{
			if (Directory.Exists(path))
			{
				this._folder = new DirectoryInfo(path);
			}
			else
			{
				throw new Exception(string.Format("Could not find folder {0}", path));
			}
		}

		/// <summary>
		/// No existence check here; callers such as the data source view test Exists afterwards.
		/// </summary>
		public FolderInformation(DirectoryInfo directoryinfo)
		{
			this._folder = directoryinfo;
		}

		public string Name
		{
			get
			{
				return this._folder.Name;
			}
		}

		public string FullName
		{
			get
			{
				return this._folder.FullName;
			}
		}

		public long Size
		{
			get
			{
				//unknown for folders
				return 0;
			}
		}
		
		public string Type {
			get {
				return "File Folder";
			}
		}

		public string Extension {
			get {
				return "folder";
			}
		}

		public FolderInformation Parent
		{
			get
			{
				// A new wrapper is built on each read.
				FolderInformation parent = new FolderInformation(this._folder.Parent);
				return parent;
			}
		}

		public DateTime DateModified
		{
			get
			{
				return this._folder.LastWriteTime;
			}
		}

		public bool Exists
		{
			get
			{
				// Guards against a null DirectoryInfo passed to the second constructor.
				return this._folder != null && this._folder.Exists;
			}
		}

		#region operations

		public void CopyTo(string sPath)
		{
			// Copies the whole tree, overwriting files that already exist at the target.
			this.CopyDirectory(this.FullName, sPath);
		}

		public void Delete(bool recursive)
		{
			Directory.Delete(this.FullName, recursive);
		}

		public void MoveTo(string sPath)
		{
			Directory.Move(this.FullName, sPath);
		}

		public string Rename(string newName)
		{
			DirectoryInfo parentFolder = this._folder.Parent;
			// Rejects names that carry a path or are only dots and spaces: "a\b" fails because
			// GetFileName gives "b", and " .. " trims to an empty string. Both checks apply only
			// to a non-empty name.
			if (!string.IsNullOrEmpty(newName) &&
				(Path.GetFileName(newName) != newName || newName.Trim().Trim('.').Length == 0))
			{
				throw new ArgumentException(string.Format("Invalid folder name {0}", newName), "newName");
			}
			string newFullName = Path.Combine(parentFolder.FullName, newName);
			// Resolves the combined path and requires its directory to equal the parent, compared
			// case-insensitively and without a trailing separator, so the renamed folder stays
			// directly inside the same parent.
			if (!string.IsNullOrEmpty(newName) &&
				!string.Equals(Path.GetDirectoryName(Path.GetFullPath(newFullName)),
					parentFolder.FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException(string.Format("Invalid folder name {0}", newName), "newName");
			}
			Directory.Move(this.FullName, newFullName);

			return newFullName;
		}
		#endregion

		#region public methods

		public IList<FolderInformation> GetFolders()
		{
			IList<FolderInformation> items = new List<FolderInformation>();
			DirectoryInfo[] folders = this._folder.GetDirectories();
			foreach (DirectoryInfo folder in folders)
			{
				items.Add(new FolderInformation(folder));
			}
			return items;
		}

		public IList<FileInformation> GetFiles()
		{
			IList<FileInformation> items = new List<FileInformation>();
			FileInfo[] files = this._folder.GetFiles();
			foreach (FileInfo file in files)
			{
				items.Add(new FileInformation(file));
			}
			return items;
		}

		public IList<IFileSystemItem> GetAllEntries()
		{
			IList<FolderInformation> directories = this.GetFolders();
			IList<FileInformation> files = this.GetFiles();
			IList<IFileSystemItem> items = new List<IFileSystemItem>();
			foreach (FolderInformation folder in directories)
			{
				items.Add(folder);
			}
			foreach (FileInformation file in files)
			{
				items.Add(file);
			}
			return items;
		}

		private void CopyDirectory(string src, string dst)
		{
			// Adds a trailing separator so that dst plus an entry name forms a child path.
			if (dst[dst.Length - 1] != Path.DirectorySeparatorChar)
				dst += Path.DirectorySeparatorChar;
			if (!Directory.Exists(dst)) Directory.CreateDirectory(dst);
			string[] fileSystemEntries = Directory.GetFileSystemEntries(src);
			// Subfolders are copied depth-first by recursion; files are copied with overwrite on.
			foreach (string fileSystemEntry in fileSystemEntries)
				if (Directory.Exists(fileSystemEntry))
					CopyDirectory(fileSystemEntry, dst + Path.GetFileName(fileSystemEntry));
				else
					File.Copy(fileSystemEntry, dst + Path.GetFileName(fileSystemEntry), true);
		}


		#endregion
	}
}
