/*
 * Serves a folder's direct contents as a sortable, filterable DataView for data-bound controls.
 * ExecuteSelect reads the folder named by FullName through FolderInformation and copies each entry
 * into a ten-column DataTable. It then applies FilterExpression, filled with FilterParameters
 * values, and the caller's sort expression. Setting FilterExpression or changing a filter
 * parameter raises DataSourceViewChanged, so bound controls select again. View state carries only
 * the filter string array, through explicit IStateManager members that delegate to protected
 * virtual methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace Telerik.FileManager
{
	/// <summary>
	/// A view of a FileSystemDataSource.
	/// </summary>
	public class FileSystemDataSourceView : DataSourceView, IStateManager
	{
		public static string DefaultViewName = "FileSystemDataView";

		private string fullName = string.Empty;
		/// <summary>
		/// The whole view state: SaveViewState returns it and LoadViewState replaces it.
		/// </summary>
		private string[] filter;
		private List<string> extensionsList;
		private Control owner;

		public FileSystemDataSourceView(IDataSource owner, string name) : base(owner, DefaultViewName)
		{
			// Null when the owning data source is not a Control; it is passed to
			// FilterParameters.GetValues when the filter is evaluated.
			this.owner = owner as Control;
		}

		internal string FullName
		{
			get
			{
				return this.fullName;
			}
			set
			{
				this.fullName = value;
			}
		}

		/// <summary>
		/// ExecuteSelect sorts the rows by the select arguments' SortExpression.
		/// </summary>
		public override bool CanSort
		{
			get
			{
				return true;
			}
		}

		protected override IEnumerable ExecuteSelect(DataSourceSelectArguments selectArgs)
		{
			// With no folder set, or one that doesn't exist, an empty table with no columns is
			// returned instead of an exception.
			if (string.IsNullOrEmpty(FullName))
			{
				return new DataView(new DataTable());
			}

			FolderInformation parentfolder = new FolderInformation(new System.IO.DirectoryInfo(FullName));

			if (!parentfolder.Exists)
			{
				return new DataView(new DataTable());
			}

			// Folders come first, then files, each in the order the directory listing gives.
			IList<IFileSystemItem> entries = parentfolder.GetAllEntries();


			DataTable dt = new DataTable();

			DataColumn dtc = new DataColumn("Name", typeof(string));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("Size", typeof(long));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("Exists", typeof(bool));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("DateModified", typeof(DateTime));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("FullName", typeof(string));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("AbsolutePath", typeof(string));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("ParentFullName", typeof(string));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("Type", typeof(string));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("Extension", typeof(string));
			dt.Columns.Add(dtc);
			dtc = new DataColumn("VirtualPath", typeof(string));
			dt.Columns.Add(dtc);

			string appPhysicalPath = null;
			string appVirtualPath = null;

			// Outside an ASP.NET host there is no application root to map from, so both variables
			// stay null and AbsolutePath falls back to the physical path.
			if (HostingEnvironment.IsHosted)
			{
				appPhysicalPath = HostingEnvironment.MapPath("~/");
				appVirtualPath = HostingEnvironment.ApplicationVirtualPath;
				appVirtualPath = VirtualPathUtility.AppendTrailingSlash(appVirtualPath);
			}

			foreach (IFileSystemItem o in entries)
			{
				DataRow dr = dt.NewRow();
				dr["Name"] = o.Name;
				// Size is stored in kilobytes rounded up: 1500 bytes gives 2523 / 1024 = 2.46,
				// truncated to 2, and 1024 bytes gives 2047 / 1024 = 1.99, truncated to 1. Folders
				// report 0 and so show 0.
				dr["Size"] = (int)((double)(o.Size + 1023) / 1024);
				dr["Exists"] = o.Exists;
				dr["DateModified"] = o.DateModified;
				dr["FullName"] = o.FullName;
				if (appPhysicalPath != null)
				{
					// Swaps the application's physical root for its virtual root and turns
					// backslashes into slashes. For example, if MapPath gives C:\site\ and the app
					// is at /app/, then C:\site\img\a.gif becomes /app/img/a.gif here and
					// ~/img/a.gif in VirtualPath.
					dr["AbsolutePath"] = o.FullName.Replace(appPhysicalPath, appVirtualPath).Replace("\\", "/");
					dr["VirtualPath"] = o.FullName.Replace(appPhysicalPath, "~/").Replace("\\", "/");
				}
				else
				{
					// VirtualPath is left DBNull in this branch.
					dr["AbsolutePath"] = o.FullName;
				}
				// ParentFullName stays DBNull for an entry without a parent.
				if (o.Parent != null)
				{
					dr["ParentFullName"] = o.Parent.FullName;
				}

				dr["Type"] = o.Type;
				dr["Extension"] = o.Extension;
				dt.Rows.Add(dr);
			}

			dt.AcceptChanges();
			DataView dv = new DataView(dt);
			// The filter parameters' values fill the expression's {0}, {1}, ... placeholders.
			if (FilterExpression.Length > 0)
			{
				IOrderedDictionary values = FilterParameters.GetValues(HttpContext.Current, this.owner);
				object[] args = new object[values.Count];
				values.Values.CopyTo(args, 0);
				// Formatting uses the invariant culture, so a numeric or date parameter gives the
				// same filter text whatever the server culture.
				dv.RowFilter = string.Format(CultureInfo.InvariantCulture, FilterExpression, args);
			}
			if (selectArgs.SortExpression != string.Empty)
			{
				dv.Sort = selectArgs.SortExpression;
			}
			return dv;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "JPG" maps to "unknown"; the result is always
		/// either the input or that literal.
		/// </summary>
		private string GetKnownExtension(string extension)
		{
			if (ExtensionsList.Contains(extension))
			{
				return extension;
			}
			return "unknown";
		}

		#region private stuff

		/// <summary>
		/// Built on first access and cached for the life of the view.
		/// </summary>
		private List<string> ExtensionsList
		{
			get
			{
				if (this.extensionsList == null)
				{
					this.extensionsList = new List<string>();
					this.extensionsList.Add("asax");
					this.extensionsList.Add("ascx");
					this.extensionsList.Add("aspx");
					this.extensionsList.Add("avi");
					this.extensionsList.Add("bat");
					this.extensionsList.Add("bmp");
					this.extensionsList.Add("chm");
					this.extensionsList.Add("com");
					this.extensionsList.Add("config");
					this.extensionsList.Add("css");
					this.extensionsList.Add("dll");
					this.extensionsList.Add("doc");
					this.extensionsList.Add("dwg");
					this.extensionsList.Add("dxf");
					this.extensionsList.Add("eml");
					this.extensionsList.Add("exe");
					this.extensionsList.Add("gif");
					this.extensionsList.Add("hlp");
					this.extensionsList.Add("htm");
					this.extensionsList.Add("html");
					this.extensionsList.Add("inc");
					this.extensionsList.Add("ini");
					this.extensionsList.Add("jpg");
					this.extensionsList.Add("js");
					this.extensionsList.Add("lnk");
					this.extensionsList.Add("log");
					this.extensionsList.Add("mdb");
					this.extensionsList.Add("pdf");
					this.extensionsList.Add("ppt");
					this.extensionsList.Add("psp");
					this.extensionsList.Add("rar");
					this.extensionsList.Add("xml");
					this.extensionsList.Add("cs");
					this.extensionsList.Add("zip");
					this.extensionsList.Add("wav");
					this.extensionsList.Add("mov");
					this.extensionsList.Add("mp3");
					this.extensionsList.Add("mpeg");
					this.extensionsList.Add("mpg");
				}
				return this.extensionsList;
			}
		}

		private string _filterExpression;
		
		/// <summary>
		/// A null backing value reads as empty, so ExecuteSelect can test Length without a null
		/// check.
		/// </summary>
		public string FilterExpression
		{
			get
			{
				if (this._filterExpression == null)
					return string.Empty;
				return this._filterExpression;
			}
			set
			{
				// Compares through the getter, so setting an empty string over null is not a
				// change and raises no event.
				if (this.FilterExpression != value)
				{
					this._filterExpression = value;
					this.OnDataSourceViewChanged(EventArgs.Empty);
				}
			}
		}
		
		[System.Web.UI.PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
		[System.ComponentModel.Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.DefaultValue(null)]
		public System.Web.UI.WebControls.ParameterCollection FilterParameters
		{
			get
			{
				// Created and hooked only once, on first access, so every later parameter change
				// also marks the view as changed.
				if (this._filterParameters == null)
				{
					this._filterParameters = new System.Web.UI.WebControls.ParameterCollection();
					this._filterParameters.ParametersChanged += new EventHandler(this.SelectParametersChangedEventHandler);
				}
				return this._filterParameters;
			}
		}
		
		private System.Web.UI.WebControls.ParameterCollection _filterParameters;
		
		private void SelectParametersChangedEventHandler(object o, EventArgs e)
		{
			this.OnDataSourceViewChanged(EventArgs.Empty);
		}
		#endregion

		#region IStateManager Members

		private bool _tracking;
		
		bool IStateManager.IsTrackingViewState
		{
			get
			{
				return this._tracking;
			}
		}
		
		void IStateManager.LoadViewState(object savedState)
		{
			this.LoadViewState(savedState);
		}
		
		object IStateManager.SaveViewState()
		{
			return this.SaveViewState();
		}
		
		void IStateManager.TrackViewState()
		{
			this.TrackViewState();
		}
		
		protected virtual void LoadViewState(object savedState)
		{
			// A null saved state leaves the current filter as it is.
			if (savedState != null)
			{
				this.filter = (string[])savedState;
			}
		}
		
		protected virtual object SaveViewState()
		{
			return this.filter;
		}
		
		protected virtual void TrackViewState()
		{
			this._tracking = true;
		}
		#endregion
	}
}
