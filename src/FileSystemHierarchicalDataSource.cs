/*
 * Hierarchical data source control that hands out a single FileSystemHierarchicalDataSourceView.
 */
using System.Security.Permissions;
using System.Web.Hosting;
using System.Web.UI;
using System.Web;

namespace Telerik.FileManager
{
	[AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
	public class FileSystemHierarchicalDataSource : HierarchicalDataSourceControl, IHierarchicalDataSource
	{
		private FileSystemHierarchicalDataSourceView view;
		
		public FileSystemHierarchicalDataSource()
		{
		}
		
		/// <summary>
		/// The view is created on the first call and reused, so the viewPath passed to later calls
		/// is not used.
		/// </summary>
		protected override System.Web.UI.HierarchicalDataSourceView GetHierarchicalView(string viewPath)
		{
			if(view == null)
			{
				view = new FileSystemHierarchicalDataSourceView(viewPath);
			}
			return view;
		}
		
		protected override System.Web.UI.ControlCollection CreateControlCollection()
		{
			return new ControlCollection(this);
		}
	}
}
