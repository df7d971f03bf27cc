/*
 * Wraps one FileInfo so that a file can be handled through IFileSystemItem. Name, path, size,
 * extension, parent folder and timestamp are read straight from the wrapped FileInfo. Copy, move,
 * delete and rename act on the disk by its full name.
 */
namespace Telerik.FileManager
{
	using System;
	using System.IO;
	using Telerik.Utilities;

	/// <summary>
	/// Provides information for the Custom File system structure.
	/// </summary>
    public class FileInformation : IFileSystemItem
	{
		private FileInfo _file;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileInformation"/> class.
		/// </summary>
		/// <param name="path">Specified file path.</param>
		public FileInformation(string path)
			{			
			// A path that does not point to an existing file throws a plain Exception. An instance
			// built from a path therefore always starts with an existing file.
			if (File.Exists(path))
			{
				_file = new FileInfo(path);
			}
			else
			{
				throw new Exception(string.Format("Could not find file {0}", path));
			}			
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInformation"/> class.
        /// </summary>
        /// <param name="fileinfo">File info to initialize this </param>
        public FileInformation(FileInfo fileinfo)
        {
            // The FileInfo is taken without any existence check. A null argument only fails later,
            // when a member reads it.
            this._file = fileinfo;
        }

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The file name.</value>
		public string Name
		{
			get
			{
				return _file.Name;
			}
		}
        
        /// <summary>
        /// Gets the full name of the file, including the path
        /// </summary>
        public string FullName
		{
			get
			{
				return this._file.FullName;
			}
		}

		/// <summary>
		/// Gets the size of the file.
		/// </summary>
		/// <value>The file size.</value>
		public long Size
		{
			get
			{
				// The length is in bytes. FileInfo throws FileNotFoundException here if the file
				// is gone.
				return this._file.Length;
			}
		}

		/// <summary>
		/// Gets the type of the file.
		/// </summary>
		/// <value>The file type.</value>
		public string Type
		{
			get
			{
				return "file";
			}
		}

		/// <summary>
		/// Gets the extension of the file.
		/// </summary>
		/// <value>The file extension.</value>
		public string Extension
		{
			get
			{
				// The leading dot is removed: "report.PDF" gives "PDF", and a name with no
				// extension gives an empty string.
				return this._file.Extension.TrimStart('.');
			}
		}

		/// <summary>
		/// Gets the file parent folder.
		/// </summary>
		/// <value>The file parent folder.</value>
		public FolderInformation Parent
		{
			get
			{
				return new FolderInformation(this._file.Directory);
			}
		}

		/// <summary>
		/// Gets the date time stamp of the file.
		/// </summary>
		/// <value>The date time stamp of the file.</value>
		public DateTime DateModified
		{
			get
			{
				return this._file.LastWriteTime;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this file exists on the physical disk.
		/// </summary>
		/// <value>
		/// <c>true</c> if exists; otherwise, <c>false</c>.
		/// </value>
		public bool Exists
		{
			get
			{
				return this._file.Exists;
			}
		}
		
		/// <summary>
		/// Copies the file to a specified location.
		/// </summary>
		/// <param name="sPath">Destination path to paste the file in.</param>
		public void CopyTo(string sPath)
		{
			// File.Copy is called without overwrite, so an existing target makes it throw
			// IOException.
			File.Copy(this.FullName, sPath);
		}

		/// <summary>
		/// Deletes this file.
		/// </summary>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		public void Delete(bool recursive)
		{
			File.Delete(this.FullName);
		}

		/// <summary>
		/// Moves the file to a specified location.
		/// </summary>
		/// <param name="sPath">The path.</param>
		public void MoveTo(string sPath)
		{
			File.Move(this.FullName, sPath);
		}

		/// <summary>
		/// Renames a file.
		/// </summary>
		/// <param name="newName">The new file name.</param>
		/// <returns></returns>
		public string Rename(string newName)
		{
			DirectoryInfo parent = this._file.Directory;
			// Resolves the new name against the parent folder and rejects any name that would
			// leave it. For example, "..\x.txt" resolves into the grandparent and "sub\x.txt" into
			// a subfolder, and both throw ArgumentException. The comparison ignores letter case
			// and trailing separators.
			string destination = Path.GetFullPath(Path.Combine(parent.FullName, newName));
			string destinationFolder = Path.GetDirectoryName(destination);
			if (destinationFolder == null
				|| !string.Equals(destinationFolder.TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(parent.FullName).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException(string.Format("Invalid file name {0}", newName), "newName");
			}
			// The returned path is the same concatenation that was used as the move destination.
			Directory.Move(this.FullName, Path.Combine(parent.FullName, newName));
			return Path.Combine(parent.FullName, newName);

		}

	}
}
