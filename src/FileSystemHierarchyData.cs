/*
 * Wraps a FileInfo or DirectoryInfo as a node for hierarchical data-bound controls. Children are
 * read from disk on each call rather than cached, and each child becomes a new node of the same
 * type. A tree is therefore walked one level at a time, as it is expanded.
 */
using System;
using System.IO;
using System.Web.UI;

namespace Telerik.FileManager
{
	public class FileSystemHierarchyData : IHierarchyData
	{
		private System.IO.FileSystemInfo fileSystemObject;

		public FileSystemHierarchyData(FileSystemInfo obj)
		{
			this.fileSystemObject = obj;
		}

		public override string ToString()
		{
			return this.fileSystemObject.Name;
		}

		public bool HasChildren
		{
			get
			{
				// Tests the exact runtime type, so only a DirectoryInfo counts; it lists the whole
				// directory just to see whether it holds any entry.
				if (typeof(DirectoryInfo) == this.fileSystemObject.GetType())
				{
					DirectoryInfo info = (DirectoryInfo)this.fileSystemObject;
					return (info.GetFileSystemInfos().Length > 0);
				}
				return false;
			}
		}

		public string Path
		{
			get
			{
				// The wrapped object's string form serves as the node's path.
				return this.fileSystemObject.ToString();
			}
		}

		public object Item
		{
			get
			{
				return this.fileSystemObject;
			}
		}

		public string Type
		{
			get
			{
				return "FileSystemData";
			}
		}

		public IHierarchicalEnumerable GetChildren()
		{
			FileSystemHierarchicalEnumerable enumerator = new FileSystemHierarchicalEnumerable();
			// Files, and anything whose type is not exactly DirectoryInfo, yield an empty
			// enumerable rather than null.
			if (typeof(DirectoryInfo) == this.fileSystemObject.GetType())
			{
				DirectoryInfo di = (DirectoryInfo)this.fileSystemObject;
				foreach (FileSystemInfo item in di.GetFileSystemInfos())
				{
					enumerator.Add(new FileSystemHierarchyData(item));
				}
			}
			return enumerator;
		}

		public IHierarchyData GetParent()
		{
			// A directory's parent is its containing directory and a file's is the folder that
			// holds it; any other type gets null.
			if (typeof(DirectoryInfo) == this.fileSystemObject.GetType())
			{
				DirectoryInfo di = (DirectoryInfo)this.fileSystemObject;
				return new FileSystemHierarchyData(di.Parent);
			}
			else if (typeof(FileInfo) == this.fileSystemObject.GetType())
			{
				FileInfo fi = (FileInfo)this.fileSystemObject;
				return new FileSystemHierarchyData(fi.Directory);
			}
			return null;
		}
	}
}
