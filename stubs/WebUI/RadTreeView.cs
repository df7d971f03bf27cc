// Stand-in for the UI component library's RadTreeView: nested <ul>/<li> of nodes with expanders,
// images and text; node clicks, server-side expands and node edits post back "Click|value",
// "Expand|value" and "Edit|value|text". The caller rebuilds the nodes on every request, so the
// tree keeps no node state across postbacks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// RadTreeNodeCollection stamps each node inserted into it with the collection's parent node
    /// and owning tree. So TreeView on any node walks up ParentNode to the root collection's tree.
    /// FindNodeByValue, SelectedNode and SelectedNodes scan a fresh depth-first list from
    /// GetAllNodes, so the first match in document order wins. A posted argument is resolved only
    /// against the nodes the page has built during the current request.
    /// </summary>
    public enum TreeNodeExpandMode { ClientSide, ServerSide, ServerSideCallBack }

    public delegate void RadTreeViewEventHandler(object sender, RadTreeNodeEventArgs e);
    public delegate void RadTreeViewEditEventHandler(object sender, RadTreeNodeEditEventArgs e);

    public class RadTreeNodeEventArgs : EventArgs
    {
        public RadTreeNodeEventArgs(RadTreeNode node) { Node = node; }
        public RadTreeNode Node { get; private set; }
    }

    public class RadTreeNodeEditEventArgs : RadTreeNodeEventArgs
    {
        public RadTreeNodeEditEventArgs(RadTreeNode node, string text) : base(node) { Text = text; }
        /// <summary>The new text the user typed.</summary>
        public string Text { get; set; }
    }

    public class RadTreeNode
    {
        private RadTreeNodeCollection nodes;
        internal RadTreeView Tree;

        public RadTreeNode() { Text = string.Empty; Value = string.Empty; }

        public string Text { get; set; }
        public string Value { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>Image shown instead of ImageUrl while the node is expanded.</summary>
        public string ExpandedImageUrl { get; set; }
        public bool Expanded { get; set; }
        public bool Selected { get; set; }
        public TreeNodeExpandMode ExpandMode { get; set; }
        public RadTreeNodeCollection Nodes { get { return nodes ?? (nodes = new RadTreeNodeCollection(null, this)); } }
        public RadTreeNode ParentNode { get; internal set; }
        public RadTreeView TreeView { get { return ParentNode != null ? ParentNode.TreeView : Tree; } }
        internal bool HasNodes { get { return nodes != null && nodes.Count > 0; } }
    }

    public class RadTreeNodeCollection : Collection<RadTreeNode>
    {
        private readonly RadTreeView tree;
        private readonly RadTreeNode parent;

        internal RadTreeNodeCollection(RadTreeView tree, RadTreeNode parent) { this.tree = tree; this.parent = parent; }

        protected override void InsertItem(int index, RadTreeNode node)
        {
            node.ParentNode = parent;
            node.Tree = tree;
            base.InsertItem(index, node);
        }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class RadTreeView : WebControl, IPostBackEventHandler
    {
        private static readonly object EventNodeClick = new object();
        private static readonly object EventNodeExpand = new object();
        private static readonly object EventNodeEdit = new object();
        private readonly RadTreeNodeCollection nodes;

        public RadTreeView() : base(HtmlTextWriterTag.Div) { nodes = new RadTreeNodeCollection(this, null); }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTreeNodeCollection Nodes { get { return nodes; } }

        public bool EnableDragAndDrop { get; set; }
        /// <summary>
        /// Stored only in this stub: it is never sent to the client script, unlike the library,
        /// where it allows dropping a node between other nodes.
        /// </summary>
        public bool EnableDragAndDropBetweenNodes { get; set; }
        public bool AllowNodeEditing { get; set; }
        /// <summary>Stored only.</summary>
        public bool SingleExpandPath { get; set; }
        /// <summary>Global JS function (tree, args) called before a node click posts back; it may cancel.</summary>
        public string OnClientNodeClicking { get; set; }
        /// <summary>Global JS function (tree, args) called when a node is dropped on another node.</summary>
        public string OnClientNodeDropping { get; set; }
        /// <summary>Global JS function (tree, args) called on a right click on a node.</summary>
        public string OnClientContextMenuShowing { get; set; }

        public event RadTreeViewEventHandler NodeClick
        {
            add { Events.AddHandler(EventNodeClick, value); }
            remove { Events.RemoveHandler(EventNodeClick, value); }
        }

        public event RadTreeViewEventHandler NodeExpand
        {
            add { Events.AddHandler(EventNodeExpand, value); }
            remove { Events.RemoveHandler(EventNodeExpand, value); }
        }

        public event RadTreeViewEditEventHandler NodeEdit
        {
            add { Events.AddHandler(EventNodeEdit, value); }
            remove { Events.RemoveHandler(EventNodeEdit, value); }
        }

        /// <summary>All nodes, depth-first.</summary>
        public List<RadTreeNode> GetAllNodes()
        {
            List<RadTreeNode> list = new List<RadTreeNode>();
            AddAll(nodes, list);
            return list;
        }

        private static void AddAll(IEnumerable<RadTreeNode> source, List<RadTreeNode> list)
        {
            foreach (RadTreeNode node in source)
            {
                list.Add(node);
                if (node.HasNodes) AddAll(node.Nodes, list);
            }
        }

        public RadTreeNode FindNodeByValue(string value) { return GetAllNodes().Find(n => n.Value == value); }

        public RadTreeNode SelectedNode { get { return GetAllNodes().Find(n => n.Selected); } }

        /// <summary>A new list of the selected nodes on each call.</summary>
        public List<RadTreeNode> SelectedNodes { get { return GetAllNodes().FindAll(n => n.Selected); } }

        protected virtual void OnNodeClick(RadTreeNodeEventArgs e)
        {
            RadTreeViewEventHandler handler = (RadTreeViewEventHandler)Events[EventNodeClick];
            if (handler != null) handler(this, e);
        }

        protected virtual void OnNodeExpand(RadTreeNodeEventArgs e)
        {
            RadTreeViewEventHandler handler = (RadTreeViewEventHandler)Events[EventNodeExpand];
            if (handler != null) handler(this, e);
        }

        protected virtual void OnNodeEdit(RadTreeNodeEditEventArgs e)
        {
            RadTreeViewEditEventHandler handler = (RadTreeViewEditEventHandler)Events[EventNodeEdit];
            if (handler != null) handler(this, e);
        }

        /// <summary>"Click|value", "Expand|value" or "Edit|value|new text".</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            int bar = eventArgument == null ? -1 : eventArgument.IndexOf('|');
            if (bar < 0) return;
            string command = eventArgument.Substring(0, bar), value = eventArgument.Substring(bar + 1), text = null;
            if (command == "Edit")
            {
                bar = value.IndexOf('|');
                if (bar < 0) return;
                text = value.Substring(bar + 1);
                value = value.Substring(0, bar);
            }
            RadTreeNode node = FindNodeByValue(value);
            if (node == null && command != "Expand")
            {
                // A node that the page loaded on an earlier expand and has not built again.
                node = new RadTreeNode();
                node.Value = value;
                node.Tree = this;
            }
            if (node == null) return;
            switch (command)
            {
                case "Click":
                    foreach (RadTreeNode selected in SelectedNodes) selected.Selected = false;
                    node.Selected = true;
                    OnNodeClick(new RadTreeNodeEventArgs(node));
                    break;
                case "Expand":
                    node.Expanded = true;
                    OnNodeExpand(new RadTreeNodeEventArgs(node));
                    break;
                case "Edit":
                    OnNodeEdit(new RadTreeNodeEditEventArgs(node, text));
                    break;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
                ClientObjects.Create(this, "TreeView", "uid", UniqueID, "clicking", OnClientNodeClicking,
                    "dropping", OnClientNodeDropping, "menu", OnClientContextMenuShowing,
                    "edit", AllowNodeEditing ? "1" : "", "dnd", EnableDragAndDrop ? "1" : "");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadTreeView " + CssClass).Trim());
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, nodes, true);
        }

        // "~/" URLs need only the application path (works in pages without a template file too).
        private string Resolve(string url)
        {
            return url.StartsWith("~/", StringComparison.Ordinal) ? VirtualPathUtility.ToAbsolute(url) : ResolveUrl(url);
        }

        private void RenderNodes(HtmlTextWriter writer, RadTreeNodeCollection list, bool visible)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtUL");
            if (!visible) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadTreeNode node in list)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtLI");
                writer.AddAttribute("data-value", node.Value ?? string.Empty);
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtRow");
                if (EnableDragAndDrop) writer.AddAttribute("draggable", "true");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                // Expander: a server expand for a collapsed server-side node, else a client toggle when there are children.
                bool open = node.Expanded && node.HasNodes;
                // A ServerSideCallBack node gets the same "expand" action as a ServerSide one
                // here, so it does a full postback, unlike the library, which expands such a node
                // through a callback without one.
                string action = node.ExpandMode != TreeNodeExpandMode.ClientSide && !node.Expanded ? "expand" : node.HasNodes ? "toggle" : null;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, action == null ? "rtSp" : open ? "rtMinus" : "rtPlus");
                if (action != null) writer.AddAttribute("data-act", action);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(action == null ? "&nbsp;" : open ? "&minus;" : "+");
                writer.RenderEndTag();

                bool expandedImage = !string.IsNullOrEmpty(node.ExpandedImageUrl);
                string image = node.Expanded && expandedImage ? node.ExpandedImageUrl : node.ImageUrl;
                if (!string.IsNullOrEmpty(image))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, Resolve(image));
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtImg");
                    if (expandedImage && !string.IsNullOrEmpty(node.ImageUrl))
                    {
                        writer.AddAttribute("data-img", Resolve(node.ImageUrl));
                        writer.AddAttribute("data-eimg", Resolve(node.ExpandedImageUrl));
                    }
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Class, node.Selected ? "rtIn rtSelected" : "rtIn");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();
                writer.RenderEndTag(); // div.rtRow

                if (node.HasNodes) RenderNodes(writer, node.Nodes, node.Expanded);
                writer.RenderEndTag(); // li
            }
            writer.RenderEndTag();
        }
    }
}
