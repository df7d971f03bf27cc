/*
 * Client side of FilesGrid: the grid's right click opens the context menu on the row, which is
 * selected first and whose index goes into the contextMenuRow hidden field for the server.
 */
var FilesGrid = {
    Create: function (clientId, contextMenuId, gridId) {
        window.filesGrid = {
            clientId: clientId,
            contextMenuId: contextMenuId,
            gridId: gridId,
            contextMenuRow: document.getElementById(clientId + '_contextMenuRow')
        };
    }
};

function OnFilesListContextClick(sender, eventArgs) {
    var item = eventArgs.get_gridDataItem();
    if (!item.get_selected()) {
        sender.get_masterTableView().clearSelectedItems();
        item.set_selected(true);
    }
    filesGrid.contextMenuRow.value = eventArgs.get_itemIndexHierarchical();
    var menu = $find(filesGrid.contextMenuId);
    if (menu) {
        menu.show(eventArgs.get_domEvent());
    }
}

function OnFilesListRowCreated(sender, eventArgs) {
    // A folder row opens on a double click, as its name link does.
    var row = eventArgs.get_gridDataItem().get_element();
    row.ondblclick = function () {
        var link = row.querySelector('a[id$="btnOpenFolder"]');
        if (link) {
            link.click();
        }
    };
}
