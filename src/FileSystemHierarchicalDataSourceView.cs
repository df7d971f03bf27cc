using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace Telerik.FileManager
{
	public class FileSystemHierarchicalDataSourceView : HierarchicalDataSourceView
	{
		private string _viewPath;
		
		public FileSystemHierarchicalDataSourceView(string viewPath) : base()
		{
			this._viewPath = viewPath;
		}
		
		
		/// <summary>
		/// Returns an IHierarchicalEnumerable of FileSystemHierarchyData.
		/// Each item in this enumerable relates to a FileInfo or DirectoryInfo
		/// object that contains data about a given item in the file system.
		/// </summary>
		public override IHierarchicalEnumerable Select()
		{
			HttpRequest current = HttpContext.Current.Request;
			if (current.IsAuthenticated)
			{
				if (current.UserHostAddress == "127.0.0.1" ||
					current.UserHostAddress == "::1")
				{
					
					string dirPath = current.MapPath(current.ApplicationPath);
					DirectoryInfo di = new DirectoryInfo(dirPath);
					FileSystemHierarchicalEnumerable enumerator =
						new FileSystemHierarchicalEnumerable();
					FileSystemInfo[] entries = di.GetFileSystemInfos();
					foreach (FileSystemInfo item in entries)
					{
						enumerator.Add(new FileSystemHierarchyData(item));
					}
					return enumerator;
				}
			}
			throw new NotSupportedException("The FileSystemHierarchicalDataSource " +
				"only presents data in an authenticated, localhost context.");
		}
	}
}
