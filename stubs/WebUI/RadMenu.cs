// Stand-in for the UI component library's RadMenu and RadContextMenu: a plain HTML list of items
// whose click posts back the item's index; the items are kept in control state (and in a hidden
// field), so a click is resolved against the items that were rendered. RadContextMenu renders
// hidden until shown.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void RadMenuEventHandler(object sender, RadMenuEventArgs e);

    public class RadMenuEventArgs : EventArgs
    {
        public RadMenuEventArgs(RadMenuItem item) { Item = item; }
        public RadMenuItem Item { get; private set; }
    }

    public class RadMenuItem
    {
        private AttributeCollection attributes;

        public RadMenuItem() { Text = string.Empty; Value = string.Empty; PostBack = true; }
        public RadMenuItem(string text) : this() { Text = text; }

        public string Text { get; set; }
        public string Value { get; set; }
        /// <summary>Whether clicking the item posts back (true by default).</summary>
        public bool PostBack { get; set; }
        /// <summary>Extra HTML attributes rendered on the item's li (not kept across postbacks).</summary>
        public AttributeCollection Attributes
        {
            get { return attributes ?? (attributes = new AttributeCollection(new StateBag(true))); }
        }
    }

    public class RadMenuItemCollection : Collection<RadMenuItem> { }

    [ParseChildren(true), PersistChildren(false)]
    public class RadMenu : WebControl, IPostBackEventHandler
    {
        private const string StateMarker = "RadMenu.Items:";
        private bool itemsLoaded;
        private static readonly object EventItemClick = new object();
        private readonly RadMenuItemCollection items = new RadMenuItemCollection();

        public RadMenu() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadMenuItemCollection Items { get { return items; } }

        /// <summary>Name of a global JS function (menu, args) called before an item click; it may cancel.</summary>
        public string OnClientItemClicking { get; set; }

        /// <summary>Name of a global JS function (menu, args) called when the menu is hidden.</summary>
        public string OnClientHidden { get; set; }

        internal virtual bool IsContextMenu { get { return false; } }

        public event RadMenuEventHandler ItemClick
        {
            add { Events.AddHandler(EventItemClick, value); }
            remove { Events.RemoveHandler(EventItemClick, value); }
        }

        protected virtual void OnItemClick(RadMenuEventArgs e)
        {
            RadMenuEventHandler handler = (RadMenuEventHandler)Events[EventItemClick];
            if (handler != null) handler(this, e);
        }

        /// <summary>The postback argument is the clicked item's index.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (!itemsLoaded) LoadPostedItems();
            int index;
            if (int.TryParse(eventArgument, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < items.Count)
                OnItemClick(new RadMenuEventArgs(items[index]));
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresControlState(this);
        }

        protected override object SaveControlState()
        {
            object[] state = new object[items.Count * 3];
            for (int i = 0; i < items.Count; i++)
            {
                state[i * 3] = items[i].Text;
                state[i * 3 + 1] = items[i].Value;
                state[i * 3 + 2] = items[i].PostBack;
            }
            return new Pair(StateMarker + UniqueID, state);
        }

        protected override void LoadControlState(object savedState)
        {
            // Mono hands out control state by registration order, not by control: a state saved by
            // another control is ignored, and a click then falls back to the posted copy of the items.
            Pair pair = savedState as Pair;
            object[] state = pair != null && (StateMarker + UniqueID).Equals(pair.First) ? pair.Second as object[] : null;
            if (state == null) return;
            items.Clear();
            for (int i = 0; i + 2 < state.Length; i += 3)
                items.Add(new RadMenuItem((string)state[i]) { Value = (string)state[i + 1], PostBack = (bool)state[i + 2] });
            itemsLoaded = true;
        }

        private string ItemsFieldName { get { return UniqueID + "$items"; } }

        /// <summary>Reads the items from the hidden field rendered with them ("text,value,postBack|...", escaped).</summary>
        private void LoadPostedItems()
        {
            string posted = Context != null ? Context.Request.Form[ItemsFieldName] : null;
            if (posted == null) return;
            items.Clear();
            foreach (string entry in posted.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(',');
                if (parts.Length == 3)
                    items.Add(new RadMenuItem(Uri.UnescapeDataString(parts[0])) { Value = Uri.UnescapeDataString(parts[1]), PostBack = parts[2] == "1" });
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
                ClientObjects.Create(this, "Menu", "uid", UniqueID, "clicking", OnClientItemClicking,
                    "hidden", OnClientHidden, "context", IsContextMenu ? "1" : "");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadMenu " + (IsContextMenu ? "RadMenu_Context " : "") + CssClass).Trim());
            if (IsContextMenu)
            {
                writer.AddStyleAttribute("position", "absolute");
                writer.AddStyleAttribute("display", "none");
                writer.AddStyleAttribute("z-index", "10000");
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            StringBuilder posted = new StringBuilder();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmGroup");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < items.Count; i++)
            {
                RadMenuItem item = items[i];
                posted.Append(Uri.EscapeDataString(item.Text ?? "")).Append(',').Append(Uri.EscapeDataString(item.Value ?? ""))
                    .Append(item.PostBack ? ",1|" : ",0|");
                item.Attributes.AddAttributes(writer);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmItem");
                writer.AddAttribute("data-index", i.ToString(CultureInfo.InvariantCulture));
                writer.AddAttribute("data-value", item.Value ?? string.Empty);
                writer.AddAttribute("data-postback", item.PostBack ? "1" : "0");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmLink");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, ItemsFieldName);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, posted.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public class RadContextMenu : RadMenu
    {
        internal override bool IsContextMenu { get { return true; } }
    }

    /// <summary>Creates the client objects of the stand-in controls (see Scripts/Controls.js).</summary>
    internal static class ClientObjects
    {
        /// <summary>
        /// Registers Controls.js, makes sure __doPostBack is emitted and creates
        /// TelerikStub.register(clientId, new TelerikStub.type(clientId, {name: "value", ...})) in a
        /// script block at the top of the form, so $find works in any startup script.
        /// </summary>
        internal static void Create(Control control, string type, params string[] options)
        {
            Page page = control.Page;
            ScriptResources.Register(page, "Controls.js");
            page.ClientScript.GetPostBackEventReference(control, string.Empty);
            StringBuilder opts = new StringBuilder();
            for (int i = 0; i + 1 < options.Length; i += 2)
                opts.Append(i == 0 ? "" : ",").Append(options[i]).Append(':').Append(HttpUtility.JavaScriptStringEncode(options[i + 1] ?? "", true));
            string id = HttpUtility.JavaScriptStringEncode(control.ClientID, true);
            page.ClientScript.RegisterClientScriptBlock(typeof(ClientObjects), control.ClientID,
                string.Format("TelerikStub.register({0}, new TelerikStub.{1}({0}, {{{2}}}));\n", id, type, opts), true);
        }
    }
}
