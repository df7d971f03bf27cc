namespace Telerik.FileManager.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Personalization;
    using Resources;
    using Telerik.Cms.Web.UI;
    using Telerik.Web.UI;
    using ErrorEventArgs = Telerik.FileManager.ErrorEventArgs;


    /// <summary>
    /// Provides an API for uploading files to Local Content, the File Manager or the 
    /// HTML Editor's content filesystems.
    /// </summary>
    public class FilesUploader : CompositeControl
    {
        /// <summary>
        /// These objects act only as keys in the control's Events list. Each event must use its own
        /// key.
        /// </summary>
        private static readonly object EventUploadCanceled = new object();
        private static readonly object EventFilesUploaded = new object();
        private static readonly object EventError = new object();

        private string providerName;
        private DirectoryInfo selectedFolder;
        private ITemplate template;
        private FileUploadContainer container;
        private FileManager manager;
        private Dictionary<string, string[]> uploadedFiles;
        private string selectedFolderUrl;
        private string rootFolderPath;

        /// <summary>
        /// Occurs when the upload has been canceled.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        public event EventHandler<EventArgs> UploadCanceled
        {
            add { this.Events.AddHandler(EventUploadCanceled, value); }
            remove { this.Events.RemoveHandler(EventUploadCanceled, value); }
        }

        /// <summary>
        /// Occurs after the files have been uploaded.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        public event EventHandler<FolderStructureEventArgs> FilesUploaded
        {
            add { this.Events.AddHandler(EventFilesUploaded, value); }
            remove { this.Events.RemoveHandler(EventFilesUploaded, value); }
        }

        /// <summary>
        /// Occurs when an error occur while uploading the files. The error is passed to the event arguments.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        public event EventHandler<ErrorEventArgs> Error
        {
            add { this.Events.AddHandler(EventError, value); }
            remove { this.Events.RemoveHandler(EventError, value); }
        }

        /// <summary>
        /// Gets or sets the name of the file manager provider which is used to handle files 
        /// during the selection.
        /// </summary>
        /// <value>The name of the file manager provider.</value>
        [System.ComponentModel.Category("Data")]
        public string ProviderName
        {
            set
            {
                this.providerName = value;
                // Clearing this flag makes the child controls rebuild on next access, so the
                // provider's own upload template and manager are used after a provider change.
                this.ChildControlsCreated = false;
            }
            get { return this.providerName; }
        }

        /// <summary>
        /// Convenience property for setting a <see cref="DirectoryInfo"/> as the selected folder.
        /// </summary>
        /// <value>The selected folder.</value>
        public DirectoryInfo SelectedFolder
        {
            set { this.selectedFolder = value; }
            get { return this.selectedFolder; }
        }

        /// <summary>
        /// This is the dictionary key for the upload history: folder names from the root down to
        /// SelectedFolder, joined with "/".
        /// </summary>
        private string SelectedFolderUrl
        {
            get
            {
                // The path is built once and cached for the rest of the request. Changing
                // SelectedFolder afterwards does not change the key used for the history.
                if (string.IsNullOrEmpty(this.selectedFolderUrl))
                {
                    List<string> folders = new List<string>();
                    DirectoryInfo currentFolder = this.SelectedFolder;
                    FillList(currentFolder, folders);
                    this.selectedFolderUrl = string.Join("/", folders.ToArray());
                }

                return this.selectedFolderUrl;
            }
        }

        /// <summary>
        /// Absolute path to the root folder under which the selector provides root access.
        /// Defaults to the physical path of the application.
        /// This property is required in order to be able to buid the real URL for certain files.
        /// </summary>
        /// <value>The root folder path.</value>
        [System.ComponentModel.Category("Behavior")]
        public string RootFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.rootFolderPath))
                {
                    // The trailing separator is trimmed so the value can equal a
                    // DirectoryInfo.FullName, which has none for non-root folders. FillList relies
                    // on that equality.
                    this.rootFolderPath = System.Web.Hosting.HostingEnvironment.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
                }

                return this.rootFolderPath;
            }
            set
            {
                this.rootFolderPath = value;
            }
        }

        /// <summary>
        /// Gets or sets an <see cref="ITemplate"/> object to use in case the control is in template mode.
        /// </summary>
        /// <remarks>
        /// To access your custom control elements use the FindControl method relative to the ListControl container itself.
        /// </remarks>
        public ITemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        /// <summary>
        /// Empties the render beginning tag of the control.
        /// </summary>
        /// <param name="writer">HtmlTextWriter object in which to write to.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Empties the render ending tag of the control.
        /// </summary>
        /// <param name="writer">HtmlTextWriter object in which to write to.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Initializes and creates the manager instance for the specified provider name.
        /// Registers the control state.
        /// </summary>
        /// <param name="e">Containing the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Control state keeps the provider name and the upload history across postbacks even
            // when view state is disabled on the page.
            if (this.Page != null)
                this.Page.RegisterRequiresControlState(this);

            if (string.IsNullOrEmpty(providerName))
                providerName = FileManager.DefaultProviderName;

            // The manager is replaced only when none exists or it belongs to another provider.
            // This keeps one instance per provider across repeated init calls.
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
                this.manager = new FileManager(this.providerName);
        }

        /// <summary>
        /// Saves any state that has been modified after the LoadControlState method was invoked.
        /// </summary>
        /// <returns>
        /// Returns an object that represents the control state to be saved.
        /// </returns>
        protected override object SaveControlState()
        {
            // The order is fixed: index 0 is the provider name and index 1 is the history.
            // LoadControlState reads by these positions, so both methods must change together.
            return new object[] { this.providerName, this.uploadedFiles };
        }

        /// <summary>
        /// Restores control-state information from a previous page request that was saved by the <see cref="M:System.Web.UI.Control.SaveControlState"></see> method.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Object"></see> that represents the control state to be restored.</param>
        protected override void LoadControlState(object savedState)
        {
            // The cast assumes the two-element array written by SaveControlState. The history at
            // index 1 may be null if nothing has been uploaded yet.
            object[] ctlState = (object[])savedState;
            this.providerName = (string)ctlState[0];
            this.uploadedFiles = (Dictionary<string, string[]>)ctlState[1];
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            this.container = new FileUploadContainer(this);

            // A provider set after init, or restored from control state, gets its own manager.
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
                this.manager = new FileManager(this.providerName);

            // Template precedence is an explicitly set Template, then the provider's template file
            // if it exists on disk, then DefaultTemplate. The last two are chosen on every build,
            // so that they follow the provider.
            ITemplate template = this.template;
            if (template == null)
            {
                if (this.Page != null)
                {
                    string templatePath = this.manager.Provider.CtrlPnlFileUploadTemplate;
                    // The provider path is mapped and checked first, so a missing file falls back
                    // to the default layout instead of failing in LoadTemplate.
                    if (System.IO.File.Exists(this.Page.MapPath(templatePath)))
                        template = this.Page.LoadTemplate(templatePath);
                }

                if (template == null)
                    template = new DefaultTemplate();
            }

            // The template must be instantiated before the buttons are looked up. The container
            // finds them by ID, and any template has to supply uploadButton, cancelUploadButton,
            // cancelUploadButton1 and uploader.
            template.InstantiateIn(this.container);

            this.container.UploadButton.Click += new EventHandler(btnUpload_Click);
            // Both go-back buttons share the same command name and handler, so either one raises
            // UploadCanceled.
            this.container.CancelUploadButton.Command += new CommandEventHandler(Button_Command);
            this.container.CancelUploadButton.CommandName = "CancelUpload";
            this.container.CancelUploadButton1.Command += new CommandEventHandler(Button_Command);
            this.container.CancelUploadButton1.CommandName = "CancelUpload";

            // The history list is optional in custom templates. It binds only when the repeater
            // exists and at least one upload has been recorded.
            if (this.container.UploadedHistory != null && this.uploadedFiles != null)
            {
                // Each key is a folder path built by SelectedFolderUrl. The nested file lists are
                // looked up by that key in UploadedHistory_ItemDataBound.
                this.container.UploadedHistory.DataSource = this.uploadedFiles.Keys;
                this.container.UploadedHistory.ItemDataBound += new RepeaterItemEventHandler(UploadedHistory_ItemDataBound);
                this.container.UploadedHistory.DataBind();
            }

            this.Controls.Add(this.container);

            if (this.container.FaqSection != null)
            {
                // The FAQ section is shown unless the global "showFaq" personalization value has
                // been set to false.
                this.container.FaqSection.Visible = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);

                // The hide link gets its script only when the section is visible, because the
                // script needs the section's client ID.
                if (this.container.FaqSection.Visible && this.container.HideFaqLink != null)
                {
                    string js = string.Format("javascript:Personalization.hideFaqSection('{0}')", this.container.FaqSection.ClientID);
                    this.container.HideFaqLink.Attributes.Add("onclick", js);
                }
            }
        }

        private void TrackUploadedFilesHistory(string[] files)
        {
            if (this.uploadedFiles == null)
                this.uploadedFiles = new Dictionary<string, string[]>();

            // Files uploaded again to the same folder are appended, not merged. A name uploaded
            // twice appears twice in the history.
            if (this.uploadedFiles.ContainsKey(this.SelectedFolderUrl))
            {
                string[] oldFiles = this.uploadedFiles[this.SelectedFolderUrl];
                List<string> allFiles = new List<string>(oldFiles);
                allFiles.AddRange(files);
                this.uploadedFiles[this.SelectedFolderUrl] = allFiles.ToArray();
            }
            else
            {
                // A new folder key stores the given array itself.
                this.uploadedFiles.Add(this.SelectedFolderUrl, files);
            }
        }

        /// <summary>
        /// Walks up the parent chain until the folder equals RootFolderPath, then adds names from
        /// the root down. For root C:\site and folder C:\site\Files\Img, the list becomes site,
        /// Files, Img. The comparison is an exact string match, so the folder must lie under the
        /// root with the same casing and no trailing separator.
        /// </summary>
        private void FillList(DirectoryInfo folder, List<string> list)
        {
            // If the folder is not below the root, the walk reaches a drive root whose Parent is
            // null, and the next call fails on it.
            if (folder.FullName != this.RootFolderPath)
            {
                this.FillList(folder.Parent, list);
            }

            list.Add(folder.Name);
        }

        private void UploadedHistory_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ITextControl folderNameLabel = (ITextControl)e.Item.FindControl("folderName");
                if (folderNameLabel != null)
                {
                    folderNameLabel.Text = (string)e.Item.DataItem;
                }

                Repeater filesList = (Repeater)e.Item.FindControl("filesList");
                if (filesList != null)
                {
                    filesList.ItemDataBound += new RepeaterItemEventHandler(this.filesList_ItemDataBound);
                    // The key comes from the same dictionary that was bound as the data source, so
                    // the lookup always finds it.
                    filesList.DataSource = this.uploadedFiles[(string)e.Item.DataItem];
                    filesList.DataBind();
                }
            }
        }

        private void filesList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ITextControl fileNameLabel = (ITextControl)e.Item.FindControl("fileName");
                if (fileNameLabel != null)
                {
                    fileNameLabel.Text = (string)e.Item.DataItem;
                }
            }
        }

        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "CancelUpload":
                    this.OnFileUploadCancel(EventArgs.Empty);
                    break;
            }
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            List<string> files = null;
            try
            {
                // Any exception from the upload is shown in the message control, raises Error and
                // ends the handler.
                files = this.manager.UploadFiles(this.SelectedFolder, this.container.Uploader);
            }
            catch (Exception ex)
            {
                this.container.ShowMessage(ex.Message, MessageMode.Error);
                this.OnError(new ErrorEventArgs(ex.Message));
                return;
            }

            // When no file was saved, no event is raised, no history is recorded and no message is
            // shown.
            if (files.Count > 0)
            {
                // One file uses the singular message and several use the plural one. Either way
                // the names are joined with ", ", for example "a.png, b.png".
                if (files.Count == 1)
                {
                    this.OnFilesUploaded(new FolderStructureEventArgs(this.SelectedFolder.FullName, string.Format(Resources.Messages.UploadFilesSuccessfull_Message, string.Join(", ", files.ToArray()))));
                }
                else
                {
                    this.OnFilesUploaded(new FolderStructureEventArgs(this.SelectedFolder.FullName, string.Format(Messages.UploadFilesSuccessfullPlural_Message, string.Join(", ", files.ToArray()))));
                }

                this.TrackUploadedFilesHistory(files.ToArray());

                // The child controls are rebuilt so the history repeater is bound again and shows
                // the files just uploaded.
                this.RecreateChildControls();
            }
        }

        /// <summary>
        /// Raises the upload canceled event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnFileUploadCancel(EventArgs e)
        {
            // The handler is read from the Events list under the same key used by the event
            // accessors.
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)this.Events[EventUploadCanceled];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the <see cref="FilesUploaded"/> event.
        /// </summary>
        /// <param name="e">The events data.</param>
        protected virtual void OnFilesUploaded(FolderStructureEventArgs e)
        {
            EventHandler<FolderStructureEventArgs> handler = (EventHandler<FolderStructureEventArgs>)this.Events[EventFilesUploaded];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the error event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnError(ErrorEventArgs e)
        {
            EventHandler<ErrorEventArgs> handler = (EventHandler<ErrorEventArgs>)this.Events[EventError];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// This layout is used when neither a template nor a provider template file is available.
        /// Its control IDs must match the lookups in FileUploadContainer.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HtmlGenericControl toolsDiv = new HtmlGenericControl("div");
                toolsDiv.Attributes.Add("class", "ToolsAll");
                container.Controls.Add(toolsDiv);

                MessageControl message = new MessageControl();
                message.ID = "message";
                container.Controls.Add(message);

                // The ID "cancelUploadButton" is required by
                // FileUploadContainer.CancelUploadButton.
                LinkButton topCancel = new LinkButton();
                topCancel.ID = "cancelUploadButton";
                topCancel.CssClass = "cmscclcmd";
                topCancel.Text = Resources.Messages.GoBack;
                toolsDiv.Controls.Add(topCancel);

                HtmlGenericControl uploadDiv = new HtmlGenericControl("div");
                uploadDiv.Attributes.Add("class", "upload");
                container.Controls.Add(uploadDiv);

                HtmlGenericControl uploadMainDiv = new HtmlGenericControl("div");
                uploadMainDiv.Attributes.Add("class", "uploadMain");
                uploadDiv.Controls.Add(uploadMainDiv);

                RadUpload uploader = new RadUpload();
                uploader.ID = "uploader";
                uploader.EnableEmbeddedSkins = false;
                uploader.Skin = "Sitefinity";
                // Only the add button is shown, so the user can add file inputs, starting from
                // one.
                uploader.ControlObjectsVisibility = ControlObjectsVisibility.AddButton;
                uploader.Language = "en-US";
                uploader.InitialFileInputsCount = 1;
                uploadMainDiv.Controls.Add(uploader);

                HtmlGenericControl buttonsDiv = new HtmlGenericControl("p");
                buttonsDiv.Attributes.Add("class", "button_area");
                uploadMainDiv.Controls.Add(buttonsDiv);

                LinkButton uploadButton = new LinkButton();
                uploadButton.ID = "uploadButton";
                uploadButton.CssClass = "CmsButLeft ok";
                buttonsDiv.Controls.Add(uploadButton);

                HtmlGenericControl uploadButtonLiteral = new HtmlGenericControl("strong");
                uploadButtonLiteral.Attributes.Add("class", "CmsButRight light");
                uploadButtonLiteral.InnerText = Resources.Messages.Upload;
                uploadButton.Controls.Add(uploadButtonLiteral);

                HtmlGenericControl orLabel = new HtmlGenericControl("span");
                orLabel.Attributes.Add("class", "cmsorlbl");
                orLabel.InnerHtml = Resources.Messages.Or;
                buttonsDiv.Controls.Add(orLabel);

                // The variable is reused for the second go-back button. Its ID
                // "cancelUploadButton1" is required by CancelUploadButton1.
                topCancel = new LinkButton();
                topCancel.ID = "cancelUploadButton1";
                topCancel.CssClass = "cmscclcmd";
                topCancel.Text = Resources.Messages.GoBack;
                buttonsDiv.Controls.Add(topCancel);

                HtmlGenericControl historyDiv = new HtmlGenericControl("div");
                historyDiv.Attributes.Add("class", "history");
                uploadDiv.Controls.Add(historyDiv);

                HtmlGenericControl historyHeader = new HtmlGenericControl("h4");
                historyHeader.InnerText = Messages.HistoryTitle;
                historyDiv.Controls.Add(historyHeader);

                Repeater historyRepeater = new Repeater();
                // The ID "uploadedHistory" is what LoadOptionalControls searches for.
                historyRepeater.ID = "uploadedHistory";
                historyRepeater.ItemTemplate = new UplFilesHistoryItemTemplate();
                historyDiv.Controls.Add(historyRepeater);
            }
        }

        private class UplFilesHistoryItemTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HtmlGenericControl folderName = new HtmlGenericControl("h5");
                folderName.Attributes.Add("class", "folders");
                Label folderNameCtl = new Label();
                // The IDs "folderName" and "filesList" are looked up in
                // UploadedHistory_ItemDataBound.
                folderNameCtl.ID = "folderName";
                folderName.Controls.Add(folderNameCtl);
                container.Controls.Add(folderName);

                HtmlGenericControl filesList = new HtmlGenericControl("ul");
                Repeater filesRepeater = new Repeater();
                filesRepeater.ID = "filesList";
                filesRepeater.ItemTemplate = new UplFilesHistorySubItemTemplate();
                filesList.Controls.Add(filesRepeater);

                container.Controls.Add(filesList);
            }

            private class UplFilesHistorySubItemTemplate : ITemplate
            {
                public void InstantiateIn(Control container)
                {
                    HtmlGenericControl fileItem = new HtmlGenericControl("li");
                    Label fileName = new Label();
                    // The ID "fileName" is looked up in filesList_ItemDataBound.
                    fileName.ID = "fileName";
                    fileItem.Controls.Add(fileName);

                    container.Controls.Add(fileItem);
                }
            }
        }

        /// <summary>
        /// This container resolves the template's controls by ID. Required ones are looked up
        /// through FindRequiredControl and optional ones may come back null.
        /// </summary>
        private class FileUploadContainer : GenericContainer<FilesUploader>
        {
            private bool optionalLoaded;
      
            private IButtonControl cancelUploadButton;
            private IButtonControl uploadButton;
            private IButtonControl cancelUploadButton1;
            private RadUpload uploader;
            private Repeater uploadedHistory;

            public FileUploadContainer(FilesUploader owner)
                : base(owner)
            {
            }

            public IButtonControl CancelUploadButton
            {
                get
                {
                    if (this.cancelUploadButton == null)
                        this.cancelUploadButton = (IButtonControl)this.FindRequiredControl<Control>("cancelUploadButton");

                    return this.cancelUploadButton;
                }
            }

            public IButtonControl UploadButton
            {
                get
                {
                    if (this.uploadButton == null)
                        this.uploadButton = (IButtonControl)this.FindRequiredControl<Control>("uploadButton");

                    return this.uploadButton;
                }
            }

            public IButtonControl CancelUploadButton1
            {
                get
                {
                    if (this.cancelUploadButton1 == null)
                        this.cancelUploadButton1 = (IButtonControl)this.FindRequiredControl<Control>("cancelUploadButton1");

                    return this.cancelUploadButton1;
                }
            }

            public RadUpload Uploader
            {
                get
                {
                    if (this.uploader == null)
                        this.uploader = this.FindRequiredControl<RadUpload>("uploader");

                    return this.uploader;
                }
            }

            public Repeater UploadedHistory
            {
                get
                {
                    // The optional lookup runs only once. A missing repeater stays null and is not
                    // searched for again.
                    this.LoadOptionalControls();
            
                    return this.uploadedHistory;
                }
            }


            private HtmlGenericControl faqSection;
            public HtmlGenericControl FaqSection
            {
                get
                {
                    // A missing FAQ section leaves the field null, so the search is repeated on
                    // each access.
                    if (this.faqSection == null)
                        this.faqSection = this.FindOptionalControl<HtmlGenericControl>("divFaq");

                    return this.faqSection;
                }
            }
            private HtmlAnchor hideFaqLink;
            public HtmlAnchor HideFaqLink
            {
                get
                {
                    if (this.hideFaqLink == null)
                        this.hideFaqLink = this.FindOptionalControl<HtmlAnchor>("lnkHideFaq");

                    return this.hideFaqLink;
                }
            }
            /// <summary>
            /// Shows the text in the template's "message" MessageControl with the given mode.
            /// </summary>
            public void ShowMessage(string message, MessageMode mode)
            {
                MessageControl messageControl = this.FindRequiredControl<MessageControl>("message");
                messageControl.Message = message;
                messageControl.Mode = mode;
            }

            private void LoadOptionalControls()
            {
                if (!this.optionalLoaded)
                {                                        
                    this.uploadedHistory = this.FindOptionalControl<Repeater>("uploadedHistory");

                    this.optionalLoaded = true;
                }
            }
        }
    }
}
