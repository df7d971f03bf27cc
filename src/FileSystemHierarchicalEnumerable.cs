/*
 * An ArrayList that hierarchical controls can enumerate; GetHierarchyData returns each item as
 * IHierarchyData, or null when it is not one.
 */
using System.Collections;
using System.Web.UI;

namespace Telerik.FileManager
{
	public class FileSystemHierarchicalEnumerable : ArrayList, IHierarchicalEnumerable
	{
		public FileSystemHierarchicalEnumerable() : base()
		{
		}

		public IHierarchyData GetHierarchyData(object enumeratedItem)
		{
			return enumeratedItem as IHierarchyData;
		}
	}
}
