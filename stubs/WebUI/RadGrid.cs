// Stand-in for the UI component library's RadGrid: a table that binds to a DataSource or to the
// data source control named by DataSourceID, pages its rows with postback links, keeps the rows
// selected on the client in a hidden field read back on postback, and edits rows through text
// boxes. Style-only settings are stored and not rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true), PersistChildren(false)]
    public class RadGrid : WebControl, INamingContainer, IPostBackEventHandler
    {
        private readonly GridTableView masterTableView;
        private readonly GridClientSettings clientSettings = new GridClientSettings();
        private readonly GridPagerStyle pagerStyle = new GridPagerStyle();
        private readonly GridItemCollection items = new GridItemCollection();
        private readonly List<int> editIndexes = new List<int>();
        private int pageSize = 10;
        private int pageCount = 1;
        private bool binding;
        private bool rebindPending;

        public RadGrid()
        {
            masterTableView = new GridTableView(this);
            ShowHeader = true;
            CellPadding = -1;
        }

        public event GridNeedDataSourceEventHandler NeedDataSource;

        /// <summary>Raised for each data row once it and its cells are in the control tree.</summary>
        public event GridItemEventHandler ItemDataBound;

        public event GridPageChangedEventHandler PageIndexChanged;

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridTableView MasterTableView { get { return masterTableView; } }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridClientSettings ClientSettings { get { return clientSettings; } }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridPagerStyle PagerStyle { get { return pagerStyle; } }

        public object DataSource { get; set; }

        public string DataSourceID { get; set; }

        public bool AllowPaging { get; set; }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value > 0 ? value : 10; }
        }

        public int CurrentPageIndex { get; set; }

        /// <summary>The number of pages found by the last bind.</summary>
        public int PageCount { get { return pageCount; } }

        public bool AllowMultiRowSelection { get; set; }

        public bool ShowHeader { get; set; }

        /// <summary>Stored only: the columns are the declared ones.</summary>
        public bool AutoGenerateColumns { get; set; }

        /// <summary>The table's cellpadding; -1 leaves it out.</summary>
        public int CellPadding { get; set; }

        /// <summary>
        /// Stored only: no sort links are rendered and the rows keep their data order, whereas the
        /// library's grid sorts by a column when this is set.
        /// </summary>
        public bool AllowSorting { get; set; }

        /// <summary>
        /// Stored only: edited values are not sent anywhere, whereas the library's grid updates
        /// through its data source control when this is set.
        /// </summary>
        public bool AllowAutomaticUpdates { get; set; }

        /// <summary>
        /// Like Skin and EnableEmbeddedScripts, stored only: no skin stylesheet is rendered, unlike
        /// in the library's grid.
        /// </summary>
        public bool EnableEmbeddedSkins { get; set; }

        public bool EnableEmbeddedScripts { get; set; }

        public string Skin { get; set; }

        /// <summary>The data rows of the current page; Items[i].ItemIndex == i.</summary>
        public GridItemCollection Items
        {
            get
            {
                EnsureChildControls();
                return items;
            }
        }

        public GridItemCollection SelectedItems
        {
            get
            {
                EnsureChildControls();
                GridItemCollection selected = new GridItemCollection();
                foreach (GridDataItem item in items)
                {
                    if (item.Selected)
                        selected.Add(item);
                }
                return selected;
            }
        }

        /// <summary>ItemIndexes of the rows built in edit mode at the next bind.</summary>
        public List<int> EditIndexes { get { return editIndexes; } }

        private string SelectionFieldName { get { return UniqueID + "$SelectedIndexes"; } }

        /// <summary>Drops the rows and binds again; the selection is cleared.</summary>
        public void Rebind()
        {
            // A grid that its owner has already taken off the page is not bound again.
            Control ancestor = Parent;
            while (ancestor != null && !(ancestor is Page))
                ancestor = ancestor.Parent;
            if (ancestor == null)
                return;
            ChildControlsCreated = true;
            Bind();
        }

        protected override void CreateChildControls()
        {
            Bind();
        }

        private void Bind()
        {
            // A Rebind from an ItemDataBound handler lets the current pass finish, then binds once more.
            if (binding)
            {
                rebindPending = true;
                return;
            }
            binding = true;
            try
            {
                ICollection<int> selected = ReadPostedSelection();
                for (int pass = 0; pass < 10; pass++)
                {
                    rebindPending = false;
                    BindOnce(selected);
                    if (!rebindPending)
                        break;
                }
            }
            finally
            {
                binding = false;
            }
        }

        /// <summary>
        /// The posted selection, for the first bind of this grid's UniqueID in the request only; read
        /// from the form directly because the grid may be created after the post-data phase.
        /// </summary>
        private ICollection<int> ReadPostedSelection()
        {
            HttpContext context = Context;
            if (Page == null || context == null || !Page.IsPostBack)
                return null;
            string key = typeof(RadGrid).FullName + ":" + UniqueID;
            if (context.Items.Contains(key))
                return null;
            context.Items[key] = true;
            HashSet<int> selected = new HashSet<int>();
            foreach (string part in (context.Request.Form[SelectionFieldName] ?? string.Empty).Split(','))
            {
                int index;
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    selected.Add(index);
            }
            return selected;
        }

        private void BindOnce(ICollection<int> selected)
        {
            Controls.Clear();
            items.Clear();
            // NeedDataSource is raised on every bind, including the one that builds the rows on
            // each postback. The library's RadGrid raises it on a postback only when it must
            // rebind, and otherwise restores its rows from view state.
            if (NeedDataSource != null)
                NeedDataSource(this, new GridNeedDataSourceEventArgs());

            List<object> rows = new List<object>();
            IEnumerable data = GetData();
            if (data != null)
            {
                foreach (object row in data)
                    rows.Add(row);
            }
            GridColumnCollection columns = masterTableView.Columns;

            pageCount = AllowPaging ? Math.Max(1, (rows.Count + PageSize - 1) / PageSize) : 1;
            CurrentPageIndex = Math.Max(0, Math.Min(CurrentPageIndex, pageCount - 1));
            int first = AllowPaging ? CurrentPageIndex * PageSize : 0;
            int count = AllowPaging ? Math.Min(PageSize, rows.Count - first) : rows.Count;
            string[] keyNames = masterTableView.ClientDataKeyNames ?? new string[0];

            for (int i = 0; i < count; i++)
            {
                object row = rows[first + i];
                GridDataItem item = new GridDataItem(masterTableView, i,
                    i % 2 == 0 ? GridItemType.Item : GridItemType.AlternatingItem, row, editIndexes.Contains(i));
                item.Selected = selected != null && selected.Contains(i);
                foreach (GridColumn column in columns)
                {
                    TableCell cell = new TableCell();
                    column.InitializeCell(cell, item);
                    if (!column.ItemStyle.IsEmpty)
                        cell.MergeStyle(column.ItemStyle);
                    cell.Visible = column.Visible;
                    item.AddCell(column.UniqueName, cell);
                }
                foreach (string keyName in keyNames)
                {
                    item.Attributes["data-key-" + keyName] =
                        Convert.ToString(DataBinder.GetPropertyValue(row, keyName), CultureInfo.InvariantCulture);
                }
                items.Add(item);
                Controls.Add(item);
                // Only data rows raise ItemDataBound here. The library's grid also raises it for
                // header, footer and pager items, so handlers written for it often check the
                // item's type first.
                if (ItemDataBound != null)
                    ItemDataBound(this, new GridItemEventArgs(item));
            }
        }

        private IEnumerable GetData()
        {
            object source = DataSource;
            IListSource listSource = source as IListSource;
            if (listSource != null)
                source = listSource.GetList();
            if (source != null)
                return source as IEnumerable;
            if (string.IsNullOrEmpty(DataSourceID))
                return null;

            IDataSource dataSource = null;
            for (Control c = NamingContainer; c != null && dataSource == null; c = c.NamingContainer)
                dataSource = c.FindControl(DataSourceID) as IDataSource;
            if (dataSource == null)
                throw new HttpException("The DataSourceID of '" + ID + "' must be the ID of a control of type IDataSource. A control with ID '" + DataSourceID + "' could not be found.");

            IEnumerable result = null;
            dataSource.GetView(string.Empty).Select(new DataSourceSelectArguments(), d => result = d);
            return result;
        }

        /// <summary>Handles the pager links' postbacks, with the argument "Page|n".</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            int page;
            if (eventArgument == null || !eventArgument.StartsWith("Page|", StringComparison.Ordinal)
                || !int.TryParse(eventArgument.Substring(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out page))
                return;
            EnsureChildControls();
            if (PageIndexChanged != null)
                PageIndexChanged(this, new GridPageChangedEventArgs(page));
            CurrentPageIndex = page;
            Rebind();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                ScriptResources.Register(Page, "Grid.js");
                if (AllowPaging)
                    Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            }
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Table; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string clientId = ClientID;
            base.AddAttributesToRender(writer);
            if (ID == null)
                writer.AddAttribute(HtmlTextWriterAttribute.Id, clientId);
            if (CellPadding >= 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, CellPadding.ToString(CultureInfo.InvariantCulture));
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // Here the selection goes back to the server as a hidden field of comma-separated row
            // indexes, which ReadPostedSelection reads. The library's grid keeps its selection in
            // its own JSON client state instead.
            List<string> selected = new List<string>();
            foreach (GridDataItem item in items)
            {
                if (item.Selected)
                    selected.Add(item.ItemIndexHierarchical);
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, SelectionFieldName);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_SelectedIndexes");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, string.Join(",", selected.ToArray()));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            // Created inline, right after the table, so that $find finds the grid in any startup script.
            writer.Write(string.Format(CultureInfo.InvariantCulture,
                "<script type=\"text/javascript\">\n//<![CDATA[\nTelerikStub.register({0}, new TelerikStub.Grid({0}, {{ field: {1}, select: {2}, multi: {3}, onRowContextMenu: {4}, onRowCreated: {5} }}));\n//]]>\n</script>",
                Js(ClientID), Js(ClientID + "_SelectedIndexes"), Bool(ClientSettings.Selecting.AllowRowSelect),
                Bool(AllowMultiRowSelection), Js(ClientSettings.ClientEvents.OnRowContextMenu), Js(ClientSettings.ClientEvents.OnRowCreated)));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<GridColumn> columns = masterTableView.Columns.FindAll(c => c.Visible);
            if (ShowHeader)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Thead);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (GridColumn column in columns)
                {
                    column.HeaderStyle.AddAttributesToRender(writer);
                    writer.AddAttribute(HtmlTextWriterAttribute.Scope, "col");
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.Write(string.IsNullOrEmpty(column.HeaderText) ? "&nbsp;" : HttpUtility.HtmlEncode(column.HeaderText));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
                writer.RenderEndTag();
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
            if (items.Count == 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgNoRecords");
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(1, columns.Count).ToString(CultureInfo.InvariantCulture));
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write("No records to display.");
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            foreach (GridDataItem item in items)
                item.RenderControl(writer);
            writer.RenderEndTag();

            if (AllowPaging && pageCount > 1)
                RenderPager(writer, Math.Max(1, columns.Count));
        }

        private void RenderPager(HtmlTextWriter writer, int columnCount)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tfoot);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgPager");
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            pagerStyle.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Colspan, columnCount.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            int current = CurrentPageIndex;
            bool numeric = pagerStyle.Mode != GridPagerMode.NextPrev;
            bool nextPrev = pagerStyle.Mode != GridPagerMode.NumericPages;
            if (nextPrev)
                RenderPageLink(writer, current - 1, "&lt;", current > 0, "rgPageDisabled");
            for (int i = 0; numeric && i < pageCount; i++)
                RenderPageLink(writer, i, (i + 1).ToString(CultureInfo.InvariantCulture), i != current, "rgCurrentPage");
            if (nextPrev)
                RenderPageLink(writer, current + 1, "&gt;", current < pageCount - 1, "rgPageDisabled");
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        private void RenderPageLink(HtmlTextWriter writer, int page, string text, bool enabled, string disabledClass)
        {
            if (enabled)
            {
                string script = Page.ClientScript.GetPostBackEventReference(this, "Page|" + page.ToString(CultureInfo.InvariantCulture));
                writer.Write("<a href=\"javascript:" + HttpUtility.HtmlAttributeEncode(script) + "\">" + text + "</a> ");
            }
            else
            {
                writer.Write("<span class=\"" + disabledClass + "\">" + text + "</span> ");
            }
        }

        private static string Js(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value ?? string.Empty, true);
        }

        private static string Bool(bool value)
        {
            return value ? "true" : "false";
        }
    }

    public class GridClientSettings
    {
        private readonly GridResizing resizing = new GridResizing();
        private readonly GridSelecting selecting = new GridSelecting();
        private readonly GridClientEvents clientEvents = new GridClientEvents();

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridResizing Resizing { get { return resizing; } }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridSelecting Selecting { get { return selecting; } }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridClientEvents ClientEvents { get { return clientEvents; } }

        /// <summary>
        /// Stored only: columns cannot be reordered on the client, as they can in the library's
        /// grid when this is set.
        /// </summary>
        public bool AllowColumnsReorder { get; set; }
    }

    /// <summary>Stored only.</summary>
    public class GridResizing
    {
        public bool AllowColumnResize { get; set; }

        public bool AllowRowResize { get; set; }
    }

    public class GridSelecting
    {
        /// <summary>Whether a click selects a row on the client.</summary>
        public bool AllowRowSelect { get; set; }

        /// <summary>Stored only.</summary>
        public bool EnableDragToSelectRows { get; set; }
    }

    /// <summary>Names of global client functions called as handler(grid, args).</summary>
    public class GridClientEvents
    {
        public string OnRowContextMenu { get; set; }

        public string OnRowCreated { get; set; }
    }

    public class GridPagerStyle : TableItemStyle
    {
        public GridPagerStyle()
        {
            Mode = GridPagerMode.NextPrevAndNumeric;
        }

        public GridPagerMode Mode { get; set; }
    }
}
