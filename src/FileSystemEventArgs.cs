using System;

namespace Telerik.FileManager
{
	public class FileSystemEventArgs : EventArgs
	{
		private string path;
		private FileSystemObjectType objectType;

		public FileSystemEventArgs(string path)
			: this(path, FileSystemObjectType.Unknown)
		{
		}

		public FileSystemEventArgs(string path, FileSystemObjectType objectType)
		{
			this.path = path;
			this.objectType = objectType;
		}

		/// <summary>
		/// Gets the path of the disk item.
		/// </summary>
		public string Path
		{
			get { return this.path; }
		}

		/// <summary>
		/// Gets or sets the type of the file system object.
		/// </summary>
		/// <value>The type of the file system object.</value>
		public FileSystemObjectType ObjectType
		{
			get
			{
				return this.objectType;
			}
			set
			{
				this.objectType = value;
			}
		}
	}
}
