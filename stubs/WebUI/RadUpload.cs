// Stand-in for the UI component library's RadUpload: plain <input type="file"> elements named
// "<UniqueID>$file<i>" (an "Add" button adds more client-side) in a multipart form; UploadedFiles
// wraps the non-empty posted files of those inputs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [Flags]
    public enum ControlObjectsVisibility
    {
        None = 0,
        CheckBoxes = 1,
        RemoveButtons = 2,
        ClearButtons = 4,
        AddButton = 8,
        DeleteSelectedButton = 16,
        All = CheckBoxes | RemoveButtons | ClearButtons | AddButton | DeleteSelectedButton
    }

    public class UploadedFile
    {
        private readonly HttpPostedFile file;

        public UploadedFile(HttpPostedFile file) { this.file = file; }

        /// <summary>The posted name without any client folder ('\' or '/').</summary>
        public string FileName
        {
            get
            {
                string name = file.FileName ?? string.Empty;
                return name.Substring(Math.Max(name.LastIndexOf('\\'), name.LastIndexOf('/')) + 1);
            }
        }

        public string GetNameWithoutExtension() { return Path.GetFileNameWithoutExtension(FileName); }

        /// <summary>The extension with its leading dot, or "" when there is none.</summary>
        public string GetExtension() { return Path.GetExtension(FileName) ?? string.Empty; }

        public void SaveAs(string fileName) { file.SaveAs(fileName); }
    }

    public class UploadedFileCollection : ReadOnlyCollection<UploadedFile>
    {
        public UploadedFileCollection(IList<UploadedFile> files) : base(files) { }
    }

    public class RadUpload : WebControl
    {
        private UploadedFileCollection uploadedFiles;

        public RadUpload() : base(HtmlTextWriterTag.Div)
        {
            InitialFileInputsCount = 1;
            ControlObjectsVisibility = ControlObjectsVisibility.AddButton;
            EnableEmbeddedSkins = true;
        }

        public int InitialFileInputsCount { get; set; }
        public ControlObjectsVisibility ControlObjectsVisibility { get; set; }
        /// <summary>Stored only.</summary>
        public bool EnableEmbeddedSkins { get; set; }
        /// <summary>Stored only.</summary>
        public string Skin { get; set; }
        /// <summary>Stored only.</summary>
        public string Language { get; set; }
        /// <summary>Read by the upload code; false by default.</summary>
        public bool OverwriteExistingFiles { get; set; }

        private string InputNamePrefix { get { return UniqueID + "$file"; } }

        /// <summary>The posted files of this control's inputs that were not left empty, in input order.</summary>
        public UploadedFileCollection UploadedFiles
        {
            get
            {
                if (uploadedFiles != null) return uploadedFiles;
                List<UploadedFile> list = new List<UploadedFile>();
                HttpContext context = Context ?? HttpContext.Current;
                if (context == null) return new UploadedFileCollection(list);
                HttpFileCollection files = context.Request.Files;
                string prefix = InputNamePrefix;
                int index;
                for (int i = 0; i < files.Count; i++)
                {
                    string key = files.GetKey(i);
                    HttpPostedFile file = files[i];
                    if (key != null && key.StartsWith(prefix, StringComparison.Ordinal)
                        && int.TryParse(key.Substring(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out index)
                        && file != null && !string.IsNullOrEmpty(file.FileName))
                        list.Add(new UploadedFile(file));
                }
                return uploadedFiles = new UploadedFileCollection(list);
            }
        }

        private void SetMultipartForm()
        {
            if (Page != null && Page.Form != null) Page.Form.Enctype = "multipart/form-data";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetMultipartForm();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            SetMultipartForm();
            if (Page != null) ScriptResources.Register(Page, "Controls.js");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadUpload " + CssClass).Trim());
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int count = Math.Max(InitialFileInputsCount, 0);
            for (int i = 0; i < count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ruFileWrap");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, InputNamePrefix + i.ToString(CultureInfo.InvariantCulture));
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_file" + i.ToString(CultureInfo.InvariantCulture));
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            // Only the AddButton flag changes the output in this stub: checkboxes, remove, clear
            // and delete-selected buttons are never rendered whatever the flags say, unlike
            // RadUpload, which renders each of those elements when its flag is set.
            if ((ControlObjectsVisibility & ControlObjectsVisibility.AddButton) != 0)
            {
                // Controls.js adds an input named data-name + data-next before the button and counts on.
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, "Add");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ruAdd");
                writer.AddAttribute("data-name", InputNamePrefix);
                writer.AddAttribute("data-id", ClientID + "_file");
                writer.AddAttribute("data-next", count.ToString(CultureInfo.InvariantCulture));
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
        }
    }
}
