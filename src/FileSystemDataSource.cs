/*
 * Binds data controls to file-system entries through a single, lazily created
 * FileSystemDataSourceView. The folder path and the filter parameters live on that view, and this
 * control's properties only read and write through it. Changing the path raises DataSourceChanged
 * so that bound controls fetch their data again.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections.Generic;
using Telerik.Web.UI;
using Telerik.FileManager;
using System.Web;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Adapters;

namespace Telerik.FileManager
{
    /// <summary>
    /// Represents a custom datasource that binds a bunch of server controls only
    /// to file system objects (files or folders) that match a specified file pattern.
    /// </summary>
    [ToolboxData("<{0}:FileSystemDataSource runat=server></{0}:FileSystemDataSource>")]
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class FileSystemDataSource : DataSourceControl
    {
        #region << Members >>

        /// <summary>
        /// Created on first request by GetView and shared by every property and every bound
        /// control.
        /// </summary>
        private FileSystemDataSourceView view;

        #endregion

        #region << Constructor >>

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemDataSource" /> class.
        /// </summary>
        public FileSystemDataSource()
        {

        }

        #endregion

        #region << Properties >>

        /// <summary>
        /// Gets or sets the full path of a folder.
        /// </summary>
        public string FullName
        {
            get
            {
                // The view name is ignored: GetView always returns the single view.
                FileSystemDataSourceView view = (FileSystemDataSourceView)GetView("");
                return view.FullName;
            }
            set
            {
                FileSystemDataSourceView view = (FileSystemDataSourceView)GetView("");
                // Raising only on a real change means that assigning the same path does not make
                // bound controls rebind.
                if (view.FullName != value)
                {
                    view.FullName = value;
                    RaiseDataSourceChangedEvent(EventArgs.Empty);
                }
            }
        }

        #endregion

        #region << Methods >>

        /// <summary>
        /// Forwards events from the datasource view
        /// to subscribers.
        /// </summary>
        /// <param name="e"></param>
        protected override void RaiseDataSourceChangedEvent(EventArgs e)
        {
            // Calls the base implementation, which notifies the controls bound to this source.
            base.RaiseDataSourceChangedEvent(e);
        }

        /// <summary>
        /// Gets the view that has been created.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        /// <returns></returns>
        protected override DataSourceView GetView(string viewName)
        {
            // Built once, with an empty name, and returned for any requested view name.
            if (view == null)
            {
                view = new FileSystemDataSourceView(this, string.Empty);
            }
            return view;
        }

        /// <summary>
        /// Gets the filter parameters that has been setted up.
        /// </summary>
        /// <value>The filter parameters.</value>
        [PersistenceMode(PersistenceMode.InnerProperty), DefaultValue((string)null), MergableProperty(false), Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public ParameterCollection FilterParameters
        {
            get
            {
                // The filter parameters belong to the view, so markup-declared parameters and the
                // data query work on the same collection.
                FileSystemDataSourceView defaultView = (FileSystemDataSourceView)this.GetView(string.Empty);
                return defaultView.FilterParameters;
            }
        }

        /// <summary>
        /// Returns a list of view names that this data source represents. This method is never called by the .NET Framework. 
        /// In most cases, this method is rarely used by consumers that do not understand what the view names represent and will remain hidden. However, for an advance feature called view switching, this method is required. 
        /// </summary>
        /// <returns>
        /// The list of available view names that this data source represents.
        /// </returns>
        protected override System.Collections.ICollection GetViewNames()
        {
            // Reports one name, DefaultViewName, although GetView answers any name with the same
            // view.
            ArrayList list = new ArrayList(1);
            list.Add(FileSystemDataSourceView.DefaultViewName);
            return list;
        }

        #endregion
    }
}
