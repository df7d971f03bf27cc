// Stand-in for the UI component library's grid items (GridItem, GridEditableItem, GridDataItem),
// their collection, the grid's enumerations and event arguments: the rows that RadGrid builds when
// it binds, one naming container per row so that every row can hold controls with the same IDs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum GridItemType { Item, AlternatingItem, SelectedItem, EditItem, Header, Footer, Pager, NoRecords, EditFormItem }

    public enum GridEditMode { EditForms, InPlace, PopUp }

    public enum GridPagerMode { NextPrev, NumericPages, NextPrevAndNumeric }

    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

    public delegate void GridPageChangedEventHandler(object sender, GridPageChangedEventArgs e);

    public class GridNeedDataSourceEventArgs : EventArgs
    {
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item) { Item = item; }

        public GridItem Item { get; private set; }
    }

    public class GridPageChangedEventArgs : EventArgs
    {
        public GridPageChangedEventArgs(int newPageIndex) { NewPageIndex = newPageIndex; }

        public int NewPageIndex { get; private set; }
    }

    /// <summary>A grid row; its ID is "r" + ItemIndex, so its client ID is the grid's + "_r" + index.</summary>
    public class GridItem : TableRow, INamingContainer
    {
        internal GridItem(GridTableView owner, int index, GridItemType type, object dataItem, bool editMode)
        {
            OwnerTableView = owner;
            ItemIndex = index;
            ItemType = type;
            DataItem = dataItem;
            IsInEditMode = editMode;
            ID = "r" + index.ToString(CultureInfo.InvariantCulture);
            // Rows are rebuilt from the data on every request; saved row state would be stale.
            EnableViewState = false;
        }

        public GridTableView OwnerTableView { get; private set; }

        public object DataItem { get; set; }

        public int ItemIndex { get; private set; }

        /// <summary>The row's index among the rendered data rows: the same number as ItemIndex.</summary>
        public int RowIndex { get { return ItemIndex; } }

        public string ItemIndexHierarchical { get { return ItemIndex.ToString(CultureInfo.InvariantCulture); } }

        public GridItemType ItemType { get; private set; }

        /// <summary>Whether the row was built with its edit text boxes.</summary>
        public bool IsInEditMode { get; private set; }

        public bool Selected { get; set; }

        /// <summary>Whether the row's index is in the grid's EditIndexes; takes effect at the next bind.</summary>
        public bool Edit
        {
            get { return OwnerTableView.OwnerGrid.EditIndexes.Contains(ItemIndex); }
            set
            {
                List<int> indexes = OwnerTableView.OwnerGrid.EditIndexes;
                if (!value)
                    indexes.Remove(ItemIndex);
                else if (!indexes.Contains(ItemIndex))
                    indexes.Add(ItemIndex);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            CssClass = (ItemType == GridItemType.AlternatingItem ? "rgAltRow" : "rgRow")
                + (IsInEditMode ? " rgEditRow" : string.Empty) + (Selected ? " rgSelectedRow" : string.Empty);
            Attributes["data-index"] = ItemIndexHierarchical;
            base.Render(writer);
        }
    }

    public class GridEditableItem : GridItem
    {
        private readonly Dictionary<string, TableCell> cells = new Dictionary<string, TableCell>();
        private readonly Hashtable savedOldValues = new Hashtable();

        internal GridEditableItem(GridTableView owner, int index, GridItemType type, object dataItem, bool editMode)
            : base(owner, index, type, dataItem, editMode)
        {
        }

        /// <summary>The cell of the column with this UniqueName.</summary>
        public TableCell this[string columnUniqueName]
        {
            get
            {
                TableCell cell;
                if (columnUniqueName == null || !cells.TryGetValue(columnUniqueName, out cell))
                    throw new ArgumentException("The grid has no column with UniqueName '" + columnUniqueName + "'.");
                return cell;
            }
        }

        /// <summary>The bound columns' values at bind time, by DataField.</summary>
        public IDictionary SavedOldValues { get { return savedOldValues; } }

        internal void AddCell(string uniqueName, TableCell cell)
        {
            cells[uniqueName ?? string.Empty] = cell;
            Cells.Add(cell);
        }
    }

    public class GridDataItem : GridEditableItem
    {
        internal GridDataItem(GridTableView owner, int index, GridItemType type, object dataItem, bool editMode)
            : base(owner, index, type, dataItem, editMode)
        {
        }

        public object GetDataKeyValue(string keyName)
        {
            return DataBinder.GetPropertyValue(DataItem, keyName);
        }
    }

    /// <summary>Data items by position; an index out of range gives null.</summary>
    public class GridItemCollection : IEnumerable<GridDataItem>
    {
        private readonly List<GridDataItem> list = new List<GridDataItem>();

        public int Count { get { return list.Count; } }

        public GridDataItem this[int index] { get { return index >= 0 && index < list.Count ? list[index] : null; } }

        internal void Add(GridDataItem item) { list.Add(item); }

        internal void Clear() { list.Clear(); }

        public IEnumerator<GridDataItem> GetEnumerator() { return list.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }
}
