// Stand-in for the UI component library's grid columns (GridColumn, GridBoundColumn,
// GridHyperLinkColumn), their collection and the table view (GridTableView) that holds them: each
// column fills a row's cell from the bound data and, for an edited row, gives it a text box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true), PersistChildren(false)]
    public class GridTableView
    {
        private readonly GridColumnCollection columns = new GridColumnCollection();

        internal GridTableView(RadGrid owner)
        {
            OwnerGrid = owner;
            DataKeyNames = new string[0];
            ClientDataKeyNames = new string[0];
            EnableColumnsViewState = true;
        }

        public RadGrid OwnerGrid { get; private set; }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridColumnCollection Columns { get { return columns; } }

        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; }

        /// <summary>Fields rendered on each row as data-key-NAME attributes, for getDataKeyValue on the client.</summary>
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] ClientDataKeyNames { get; set; }

        /// <summary>Stored only: an edited row is always edited in place.</summary>
        public GridEditMode EditMode { get; set; }

        public GridLines GridLines { get; set; }

        public bool EnableColumnsViewState { get; set; }

        /// <summary>Puts the posted text of each editable column of an edited row into newValues, by DataField.</summary>
        public void ExtractValuesFromItem(IDictionary newValues, GridEditableItem item)
        {
            if (newValues == null || item == null || !item.IsInEditMode)
                return;
            foreach (GridColumn column in columns)
                column.ExtractValues(newValues, item);
        }
    }

    /// <summary>A list the page parser can add markup columns to.</summary>
    public class GridColumnCollection : List<GridColumn>
    {
        /// <summary>The column with this UniqueName, or null.</summary>
        public GridColumn FindByUniqueNameSafe(string uniqueName)
        {
            return Find(c => c.UniqueName == uniqueName);
        }

        public GridColumn FindByUniqueName(string uniqueName)
        {
            GridColumn column = FindByUniqueNameSafe(uniqueName);
            if (column == null)
                throw new ArgumentException("The grid has no column with UniqueName '" + uniqueName + "'.");
            return column;
        }
    }

    public abstract class GridColumn
    {
        private readonly TableItemStyle headerStyle = new TableItemStyle();
        private readonly TableItemStyle itemStyle = new TableItemStyle();
        private string uniqueName;

        protected GridColumn() { Visible = true; }

        public string UniqueName
        {
            get { return string.IsNullOrEmpty(uniqueName) ? DefaultUniqueName : uniqueName; }
            set { uniqueName = value; }
        }

        protected virtual string DefaultUniqueName { get { return string.Empty; } }

        public string HeaderText { get; set; }

        public bool Visible { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle HeaderStyle { get { return headerStyle; } }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ItemStyle { get { return itemStyle; } }

        /// <summary>Fills the cell of a data row from item.DataItem.</summary>
        public abstract void InitializeCell(TableCell cell, GridDataItem item);

        internal virtual void ExtractValues(IDictionary newValues, GridEditableItem item)
        {
        }

        protected static object Eval(object dataItem, string field)
        {
            return dataItem == null || string.IsNullOrEmpty(field) ? null : DataBinder.GetPropertyValue(dataItem, field);
        }

        protected static string Format(object value, string format)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            return string.IsNullOrEmpty(format)
                ? Convert.ToString(value, CultureInfo.CurrentCulture)
                : string.Format(CultureInfo.CurrentCulture, format, value);
        }
    }

    public class GridBoundColumn : GridColumn
    {
        public string DataField { get; set; }

        public string DataFormatString { get; set; }

        /// <summary>A read-only column shows its text in an edited row too.</summary>
        public bool ReadOnly { get; set; }

        protected override string DefaultUniqueName { get { return DataField ?? string.Empty; } }

        public override void InitializeCell(TableCell cell, GridDataItem item)
        {
            object value = Eval(item.DataItem, DataField);
            if (!string.IsNullOrEmpty(DataField))
                item.SavedOldValues[DataField] = value;
            cell.Text = Format(value, DataFormatString);
            if (item.IsInEditMode && !ReadOnly)
            {
                // Added after Text is set: setting a cell's Text drops its controls.
                TextBox box = new TextBox();
                box.ID = UniqueName;
                box.Text = Format(value, null);
                cell.Controls.Add(box);
            }
        }

        internal override void ExtractValues(IDictionary newValues, GridEditableItem item)
        {
            TextBox box = ReadOnly || string.IsNullOrEmpty(DataField) ? null : item.FindControl(UniqueName) as TextBox;
            if (box == null)
                return;
            string posted = box.Page != null && box.Page.Request != null ? box.Page.Request.Form[box.UniqueID] : null;
            string text = posted ?? box.Text;
            newValues[DataField] = text.Length == 0 ? null : text;
        }
    }

    /// <summary>Puts a HyperLink as the cell's first control.</summary>
    public class GridHyperLinkColumn : GridColumn
    {
        public string Text { get; set; }

        public override void InitializeCell(TableCell cell, GridDataItem item)
        {
            HyperLink link = new HyperLink();
            link.Text = Text;
            cell.Controls.Add(link);
        }
    }
}
