// Stand-in for the CMS host's message area: shows a message or an error text, and nothing when
// the text is empty.
namespace Telerik.Cms.Web.UI
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public enum MessageMode
    {
        Message,
        Error
    }

    public class MessageControl : WebControl
    {
        public MessageControl() : base(HtmlTextWriterTag.Div)
        {
        }

        public string Message
        {
            get { return (string)this.ViewState["Message"]; }
            set { this.ViewState["Message"] = value; }
        }

        public MessageMode Mode
        {
            get { object mode = this.ViewState["Mode"]; return mode == null ? MessageMode.Message : (MessageMode)mode; }
            set { this.ViewState["Mode"] = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(this.Message))
            {
                return;
            }
            this.CssClass = this.Mode == MessageMode.Error ? "error" : "message";
            this.RenderBeginTag(writer);
            writer.WriteEncodedText(this.Message);
            this.RenderEndTag(writer);
        }
    }
}
