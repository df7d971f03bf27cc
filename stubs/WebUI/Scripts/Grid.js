// Stand-in for the UI component library's grid client object: the documented members
// get_masterTableView(), selectItem/deselectItem/clearSelectedItems/get_selectedItems/get_dataItems
// and the data items' get_element/get_itemIndex/get_selected/set_selected/getDataKeyValue.
// Selection is kept as the rows' rgSelectedRow class and written to the hidden field that the
// server reads on postback; OnRowContextMenu and OnRowCreated name global handler functions.
(function () {
    var SELECTED = 'rgSelectedRow';

    function GridDataItem(view, row) {
        this._view = view;
        this._row = row;
    }
    GridDataItem.prototype = {
        get_element: function () { return this._row; },
        get_id: function () { return this._row.id; },
        get_owner: function () { return this._view; },
        get_itemIndex: function () { return parseInt(this._row.getAttribute('data-index'), 10); },
        get_itemIndexHierarchical: function () { return String(this.get_itemIndex()); },
        get_selected: function () { return (' ' + this._row.className + ' ').indexOf(' ' + SELECTED + ' ') >= 0; },
        set_selected: function (value) {
            if (value) { this._view.selectItem(this); } else { this._view.deselectItem(this); }
        },
        getDataKeyValue: function (name) { return this._row.getAttribute('data-key-' + name); },
        _mark: function (value) {
            var classes = this._row.className.split(/\s+/).filter(function (c) { return c && c !== SELECTED; });
            if (value) { classes.push(SELECTED); }
            this._row.className = classes.join(' ');
        }
    };

    function GridTableView(grid) {
        this._grid = grid;
        this._items = [];
    }
    GridTableView.prototype = {
        get_owner: function () { return this._grid; },
        get_element: function () { return this._grid.get_element(); },
        get_dataItems: function () { return this._items.slice(); },
        get_selectedItems: function () {
            return this._items.filter(function (item) { return item.get_selected(); });
        },
        // An index, a row element, a row id or a data item.
        _item: function (x) {
            if (x instanceof GridDataItem) { return x; }
            if (typeof x === 'number' || /^\d+$/.test(x)) { return this._items[parseInt(x, 10)] || null; }
            for (var i = 0; i < this._items.length; i++) {
                var row = this._items[i].get_element();
                if (row === x || row.id === x) { return this._items[i]; }
            }
            return null;
        },
        selectItem: function (x) {
            var item = this._item(x);
            if (!item) { return; }
            if (!this._grid._options.multi) { this._each(function (other) { other._mark(false); }); }
            item._mark(true);
            this._grid._save();
        },
        deselectItem: function (x) {
            var item = this._item(x);
            if (item) { item._mark(false); this._grid._save(); }
        },
        clearSelectedItems: function () {
            this._each(function (item) { item._mark(false); });
            this._grid._save();
        },
        _each: function (fn) { this._items.forEach(fn); }
    };

    function Grid(id, options) {
        var self = this;
        this._id = id;
        this._options = options;
        this._element = document.getElementById(id);
        this._view = new GridTableView(this);
        var body = this._element && this._element.tBodies[0];
        var rows = body ? body.rows : [];
        for (var i = 0; i < rows.length; i++) {
            if (rows[i].hasAttribute('data-index')) { this._view._items.push(new GridDataItem(this._view, rows[i])); }
        }
        if (!this._element) { return; }
        this._element.addEventListener('click', function (e) { self._onClick(e); });
        this._element.addEventListener('contextmenu', function (e) { self._onContextMenu(e); });
        // Raised once the page's startup scripts have run, as the library raises it after them.
        var fire = function () { self._view._each(function (item) { self._raiseRowCreated(item); }); };
        if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', fire); } else { setTimeout(fire, 0); }
    }
    Grid.prototype = {
        get_id: function () { return this._id; },
        get_element: function () { return this._element; },
        get_masterTableView: function () { return this._view; },
        get_selectedItems: function () { return this._view.get_selectedItems(); },
        _save: function () {
            var field = document.getElementById(this._options.field);
            if (field) {
                field.value = this._view.get_selectedItems().map(function (item) { return item.get_itemIndex(); }).join(',');
            }
        },
        // The data item of the row that holds node, and whether a link or form field is on the way.
        _find: function (node) {
            var interactive = false;
            for (; node && node !== this._element; node = node.parentNode) {
                if (/^(A|INPUT|BUTTON|SELECT|TEXTAREA|LABEL)$/.test(node.tagName)) { interactive = true; }
                if (node.tagName === 'TR' && node.hasAttribute('data-index')) {
                    return { item: this._view._item(node), interactive: interactive };
                }
            }
            return null;
        },
        _onClick: function (e) {
            var hit = this._find(e.target);
            // Clicks on links and fields are left alone, so that they still post back.
            if (!hit || !hit.item || hit.interactive || !this._options.select) { return; }
            if ((e.ctrlKey || e.metaKey) && this._options.multi) {
                hit.item.set_selected(!hit.item.get_selected());
            } else {
                this._view._each(function (other) { other._mark(false); });
                this._view.selectItem(hit.item);
            }
        },
        _onContextMenu: function (e) {
            var hit = this._find(e.target);
            if (!hit || !hit.item || !this._options.onRowContextMenu) { return; }
            var item = hit.item, view = this._view;
            e.preventDefault();
            TelerikStub.raise(this._options.onRowContextMenu, this, TelerikStub.args({
                get_itemIndexHierarchical: function () { return String(item.get_itemIndex()); },
                get_gridDataItem: function () { return item; },
                get_domEvent: function () { return e; },
                get_tableView: function () { return view; }
            }));
        },
        _raiseRowCreated: function (item) {
            TelerikStub.raise(this._options.onRowCreated, this, TelerikStub.args({
                get_gridDataItem: function () { return item; },
                get_itemIndexHierarchical: function () { return String(item.get_itemIndex()); },
                get_id: function () { return item.get_id(); }
            }));
        }
    };

    TelerikStub.Grid = Grid;
})();
