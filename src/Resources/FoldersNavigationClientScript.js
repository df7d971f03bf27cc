/*
 * Client side of FoldersNavigation: a node click or a drop is posted through the hidden submit
 * button with the folder ("path") or the move ("source,target") in the selectedNode field; the
 * context menu works on the node it was opened on, whose path goes into contextMenuRow.
 */
var FoldersNavigation = {
    Create: function (treeId, clientId, contextMenuId, selectedNodeId, submitButtonId, postbackInProgressId) {
        window.foldersNavigation = {
            treeId: treeId,
            contextMenuId: contextMenuId,
            selectedNode: document.getElementById(selectedNodeId),
            submitButton: document.getElementById(submitButtonId),
            postbackInProgress: document.getElementById(postbackInProgressId),
            contextMenuRow: document.getElementById(clientId + '_contextMenuRow'),

            Submit: function (value) {
                if (this.postbackInProgress.value == 'true') {
                    return;
                }
                this.postbackInProgress.value = 'true';
                this.selectedNode.value = value;
                this.submitButton.click();
            },

            // Starts editing the node the context menu was opened on, else the selected node.
            StartNodeEdit: function () {
                var tree = $find(this.treeId);
                var node = (this.contextMenuRow.value && tree.findNodeByValue(this.contextMenuRow.value)) || tree.get_selectedNode();
                if (node) {
                    node.startEdit();
                }
            }
        };
    }
};

function TreeViewBeforeClickHandler(sender, eventArgs) {
    eventArgs.set_cancel(true);
    foldersNavigation.Submit(eventArgs.get_node().get_value());
}

function TreeViewBeforeDropHandler(sender, eventArgs) {
    eventArgs.set_cancel(true);
    var source = eventArgs.get_sourceNode();
    var target = eventArgs.get_destNode();
    if (source && target && source != target) {
        foldersNavigation.Submit(source.get_value() + ',' + target.get_value());
    }
}

function OnFoldersTreeOpenContextMenu(sender, eventArgs) {
    var node = eventArgs.get_node();
    node.select();
    foldersNavigation.contextMenuRow.value = node.get_value();
    var menu = $find(foldersNavigation.contextMenuId);
    if (menu) {
        menu.show(eventArgs.get_domEvent());
    }
}

function OnFoldersTreeContextClick(sender, eventArgs) {
    if (eventArgs.get_item().get_value() == 'Rename') {
        eventArgs.set_cancel(true);
        foldersNavigation.StartNodeEdit();
        sender.hide();
        return;
    }
    foldersNavigation.postbackInProgress.value = 'true';
}

function OnFoldersTreeContextBlur(sender, eventArgs) {
    // A menu closed without a command leaves no node behind for a later edit or postback.
    if (foldersNavigation.postbackInProgress.value != 'true' && !document.querySelector('#' + foldersNavigation.treeId + ' input')) {
        foldersNavigation.contextMenuRow.value = '';
    }
}
