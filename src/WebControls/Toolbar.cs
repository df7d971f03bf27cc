/*
 * Renders a folder toolbar with a breadcrumb trail of links from a root folder to the selected
 * folder, plus Up, Upload and New Folder buttons, a message area and instructions. The markup
 * comes from the Template property, else from the provider's template file if it exists, else from
 * a built-in default. ToolbarContainer finds the parts by fixed control IDs, so every template
 * must supply them. The root path, the selected folder and the breadcrumbs-only flag are kept in
 * control state across postbacks. Clicks change the selection or call the FileManager, raise an
 * event, and mark the child controls for rebuilding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Hosting;
using Telerik.Cms.Web.UI;

using Telerik.FileManager.Resources;


namespace Telerik.FileManager.WebControls
{
    
    public class Toolbar : CompositeControl
    {
        /// <summary>
        /// Each object is a unique key into the control's Events list, so every event keeps its own
        /// handler chain.
        /// </summary>
        private static readonly object EventSelectedFolderChanged = new object();
        private static readonly object EventFolderStructureChanged = new object();
        private static readonly object EventFileUpload = new object();
        private static readonly object EventError = new object();

        #region Private fields

        /// <summary>
        /// When this is empty at init, it is replaced with FileManager.DefaultProviderName.
        /// </summary>
        private string providerName;
        private string rootFolderPath;
        
        /// <summary>
        /// Created in OnInit. It is created again in CreateChildControls when its provider's name
        /// no longer matches providerName.
        /// </summary>
        private FileManager manager;
        /// <summary>
        /// The raw selection, which may end in a separator; null or empty means the root folder.
        /// </summary>
        private string selectedFolderName;
        private ITemplate template;
        /// <summary>
        /// Built anew on each CreateChildControls; Message and MsgMode reach it only after
        /// EnsureChildControls.
        /// </summary>
        private ToolbarContainer container;
        bool showOnlyBreadcrumbs;

        #endregion

        #region Public properties

        [Category("Data")]
        public string ProviderName
        {
            get { return this.providerName; }
            set
            {
                this.providerName = value;
                // Forces the next EnsureChildControls to rebuild with the new provider's manager
                // and template.
                this.ChildControlsCreated = false;
            }
        }

        public string SelectedFolderName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.selectedFolderName))
                {
                    // Trailing separators are stripped so comparisons with RootFolderPath match;
                    // for example "C:\site\docs\" becomes "C:\site\docs".
                    return selectedFolderName.TrimEnd(Path.DirectorySeparatorChar);
                }
                else
                    return RootFolderPath;
            }
            set
            {
                // A path that doesn't exist on disk (including null) is ignored and the previous
                // selection stays. Only a real change triggers a rebuild.
                if (Directory.Exists(value) && selectedFolderName != value)
                {
                    selectedFolderName = value;
                    ChildControlsCreated = false;
                }
            }
        }

        /// <summary>
        /// Lazily maps the application's virtual root to a physical path and drops the trailing
        /// separator, so "C:\site\" becomes "C:\site". This needs a current HTTP request. A value
        /// passed to the setter is stored as given; the comparisons below trim only the other side,
        /// so set it without a trailing separator.
        /// </summary>
        [Category("Behavior")]
        public string RootFolderPath
        {
            get
            {
                // An empty string is treated like null and the path is mapped again.
                if (string.IsNullOrEmpty(this.rootFolderPath))
                {
                    this.rootFolderPath = HostingEnvironment.MapPath(HttpContext.Current.Request.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
                }
                return this.rootFolderPath;

            }
            set { this.rootFolderPath = value; }
        }

        /// <summary>
        /// Read only in CreateChildControls, so a change shows at the next build of the child
        /// controls.
        /// </summary>
        public bool ShowOnlyBreadCrumbs
        {
            get { return this.showOnlyBreadcrumbs; }
            set { this.showOnlyBreadcrumbs = value; }
        }
		
        /// <summary>
        /// Message and MsgMode build the child controls on first use, because they live on the
        /// template's MessageControl.
        /// </summary>
        public string Message
        {
            get
            {
                this.EnsureChildControls();
                return this.container.Message.Message;
            }
            set
            {
                this.EnsureChildControls();
                this.container.Message.Message = value;
            }
        }

        public MessageMode MsgMode
        {
            get
            {
                this.EnsureChildControls();
                return this.container.Message.Mode;
            }
            set
            {
                this.EnsureChildControls();
                this.container.Message.Mode = value;
            }
        }

        /// <summary>
        /// Takes precedence over the provider's template file and the default template. The setter
        /// does not reset the child controls, so a new value applies at the next build.
        /// </summary>
        public ITemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        #endregion

        #region Event

        /// <summary>
        /// Raised after a breadcrumb link or the Up button changes the selection, with the new
        /// folder path.
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler SelectedFolderChanged
        {
            add { this.Events.AddHandler(EventSelectedFolderChanged, value); }
            remove { this.Events.RemoveHandler(EventSelectedFolderChanged, value); }
        }
             
        /// <summary>
        /// Raised after a new folder was created under the selected folder.
        /// </summary>
        [Category("Action")]
        public event EventHandler<FolderStructureEventArgs> FolderStructureChanged
        {
            add { this.Events.AddHandler(EventFolderStructureChanged, value); }
            remove { this.Events.RemoveHandler(EventFolderStructureChanged, value); }
        }

        [Category("Action")]
        public event EventHandler<EventArgs> FileUpload
        {
            add { this.Events.AddHandler(EventFileUpload, value); }
            remove { this.Events.RemoveHandler(EventFileUpload, value); }
        }
        
        /// <summary>
        /// Raised with the exception's message when creating a folder fails.
        /// </summary>
        [Category("Action")]
        public event EventHandler<ErrorEventArgs> Error
        {
            add { this.Events.AddHandler(EventError, value); }
            remove { this.Events.RemoveHandler(EventError, value); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Left empty so no wrapping tag is written; only the container's own markup renders.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }
        /// <summary>
        /// Registering for control state keeps the root, the selection and the flag across
        /// postbacks even when view state is off.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
                this.Page.RegisterRequiresControlState(this);

            if (string.IsNullOrEmpty(providerName))
                providerName = FileManager.DefaultProviderName;

            // Builds a manager only when none exists or the provider name changed.
            if (manager == null || manager.Provider.Name != providerName)
                manager = new FileManager(providerName);
        }

        /// <summary>
        /// The slot order here must match the one that LoadControlState reads.
        /// </summary>
        protected override object SaveControlState()
        {
            object[] state = new object[3];
            state[0] = this.rootFolderPath;
            state[1] = this.selectedFolderName;
            state[2] = this.showOnlyBreadcrumbs;
            return state;
        }

        /// <summary>
        /// Expects the three-slot array from SaveControlState, in the same order.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            object[] state = (object[])savedState;

            this.rootFolderPath = (string)state[0];
            this.selectedFolderName = (string)state[1];
            this.showOnlyBreadcrumbs = (bool)state[2];
        }

        #endregion 

        #region Private methods

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from adding a second container with duplicate control
            // IDs.
            Controls.Clear();
            this.container = new ToolbarContainer(this);

            // A provider set after init gets its own manager.
            if (manager == null || manager.Provider.Name != providerName)
                manager = new FileManager(providerName);

            // A local copy, so a template picked from the provider or the default is not kept in
            // the field and is chosen again on the next build.
            ITemplate template = this.template;
            if (template == null)
            {
                if (Page != null)
                {
                    // A template file named by the provider is used only when it exists on disk.
                    // Otherwise the built-in default template is used. Either is chosen on every
                    // build, so that it follows the provider.
                    string controlPath = manager.Provider.CtrlPnlToolbarTemplate;
                    if (File.Exists(Page.MapPath(controlPath)))
                    {
                        template = Page.LoadTemplate(controlPath);
                    }
                }
                if (template == null)
                {
                    template = new DefaultTemplate();
                }
            }

            // The template must create controls with the IDs backendBreadcrumb, folderUpButton,
            // uploadButton, newFolderButton, message, buttonsArea and instructions, because the
            // container looks them up by those names.
            template.InstantiateIn(this.container);
            // Handlers are attached on every build because each build creates new controls. The
            // three buttons are cast with "as IButtonControl", so a template control with one of
            // those IDs that is not a button gives null, and attaching Click then throws.
            this.container.Breadcrumb.ItemCommand += new RepeaterCommandEventHandler(breadcrumb_ItemCommand);
            this.container.FolderUpButton.Click += new EventHandler(btnFolderUp_Click);
            this.container.UploadButton.Click += new EventHandler(btnUploadFile_Click);
            this.container.NewFolderButton.Click += new EventHandler(btnNewFolder_Click);
            
            // In breadcrumbs-only mode, only the breadcrumb trail stays visible.
            this.container.ButtonsArea.Visible = !this.ShowOnlyBreadCrumbs;
            this.container.Instructions.Visible = !this.ShowOnlyBreadCrumbs;
            this.container.Message.Visible = !this.showOnlyBreadcrumbs;
			
            this.Controls.Add(this.container);
            // Binding happens after the container is added to the control tree.
            this.BindBreadcrumb();
        }

        /// <summary>
        /// Builds the breadcrumb list from the root down to the selected folder. For example, with
        /// root "C:\site" and selection "C:\site\docs\img", FillList returns [C:\site,
        /// C:\site\docs, C:\site\docs\img], which the Repeater renders as links separated by "/".
        /// </summary>
        private void BindBreadcrumb()
        {
            List<DirectoryInfo> dirs = new List<DirectoryInfo>();
            // With no folder selected, the SelectedFolderName property falls back to the root.
            DirectoryInfo selectedDir = new DirectoryInfo(this.SelectedFolderName);
            // The trimmed comparison treats "C:\site\" and "C:\site" as the root.
            if (selectedDir.FullName.TrimEnd(Path.DirectorySeparatorChar) != RootFolderPath)
            {
                FillList(selectedDir, dirs);
            }
            else
            {
                // At the root, the trail is the root folder alone.
                dirs.Add(selectedDir);
            }

            container.Breadcrumb.DataSource = dirs;
            container.Breadcrumb.DataBind();
        }

        /// <summary>
        /// Recurses to the parent first and appends the current folder afterwards, so the list runs
        /// top-down. Recursion stops at the root or where Parent is null; a selection outside the
        /// root therefore lists every ancestor up to the drive root.
        /// </summary>
        private void FillList(DirectoryInfo dir, List<DirectoryInfo> list)
        {
            if (dir.FullName != RootFolderPath && dir.Parent != null)
            {
                FillList(dir.Parent, list);
            }

            list.Add(dir);
        }

        private void breadcrumb_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // CommandArgument holds the full path set in BreadcrumbItemTemplate. It is written to
            // the field directly, so the setter's existence check does not apply.
            this.selectedFolderName = (string)e.CommandArgument;
            this.OnSelectedFolderChanged(new FileSystemEventArgs(this.SelectedFolderName));
        }

        private void btnFolderUp_Click(object sender, EventArgs e)
        {
            // At the root the selection stays unchanged, but the event is still raised. Example:
            // "C:\site\docs" moves up to "C:\site".
            if (SelectedFolderName != RootFolderPath)
            {
                DirectoryInfo info = new DirectoryInfo(this.SelectedFolderName);
                // Parent is null at a drive root, which leaves the selection as it is.
                if (info.Parent != null)
                {
                    selectedFolderName = info.Parent.FullName;
                }
            }
            this.OnSelectedFolderChanged(new FileSystemEventArgs(this.SelectedFolderName));
        }

        /// <summary>
        /// Only raises FileUpload; the upload itself is left to subscribers.
        /// </summary>
        private void btnUploadFile_Click(object sender, EventArgs e)
        {
            this.OnFileUpload(EventArgs.Empty);
        }

        /// <summary>
        /// Creates a folder named Messages.NewFolder inside the selected folder. On success it
        /// raises FolderStructureChanged with a confirmation message. Any exception is caught and
        /// turned into the Error event, so it never reaches the page.
        /// </summary>
        private void btnNewFolder_Click(object sender, EventArgs e)
        {
            try
            {
                manager.CreateNewFolder(this.SelectedFolderName, Messages.NewFolder);
                this.OnFolderStructureChanged(new FolderStructureEventArgs(this.SelectedFolderName, Messages.NewFolderCreated_Message));
            }
            catch (Exception ex)
            {
                this.OnError(new ErrorEventArgs(ex.Message));
            }
        }

        protected virtual void OnSelectedFolderChanged(FileSystemEventArgs e)
        {
            // The breadcrumb is bound again for the folder that the Up button or a link chose.
            this.ChildControlsCreated = false;
            // The Events list returns null when no handler is subscribed, hence the check.
            FileSystemEventHandler eventHandler = (FileSystemEventHandler)this.Events[EventSelectedFolderChanged];
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        /// <summary>
        /// Uses the same lookup-and-invoke pattern as OnSelectedFolderChanged, under its own event
        /// key.
        /// </summary>
        protected virtual void OnFolderStructureChanged(FolderStructureEventArgs e)
        {
            EventHandler<FolderStructureEventArgs> eventHandler = (EventHandler<FolderStructureEventArgs>)this.Events[EventFolderStructureChanged];
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected virtual void OnFileUpload(EventArgs e)
        {
            EventHandler<EventArgs> eventHandler = (EventHandler<EventArgs>)this.Events[EventFileUpload];
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected virtual void OnError(ErrorEventArgs e)
        {
            EventHandler<ErrorEventArgs> eventHandler = (EventHandler<ErrorEventArgs>)this.Events[EventError];
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }       

        #endregion

        #region Default template

        /// <summary>
        /// Builds the default markup with every control ID ToolbarContainer looks up. A title div
        /// holds the breadcrumb Repeater, followed by the message control, the buttons div with
        /// three link buttons, and the instructions paragraph.
        /// </summary>
        class DefaultTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl ContainerTitle = new HtmlGenericControl("div");
                ContainerTitle.Attributes.Add("class", "ContorlPanelTitle");
                container.Controls.Add(ContainerTitle);
                Repeater containerList = new Repeater();
                containerList.ID = "backendBreadcrumb";
                // Items render as folder links, and a "/" separator goes between them.
                containerList.ItemTemplate = new BreadcrumbItemTemplate();
                containerList.SeparatorTemplate = new BreadcrumbSeparatorTemplate();
                ContainerTitle.Controls.Add(containerList);

                MessageControl msgControl = new MessageControl();
                msgControl.ID = "message";
                // With view state off, a message set on one request is not restored on the next
                // postback.
                msgControl.EnableViewState = false;
                container.Controls.Add(msgControl);

                HtmlGenericControl ToolsAll = new HtmlGenericControl("div");
                ToolsAll.ID = "buttonsArea";
                ToolsAll.Attributes.Add("class", "ToolsAll");
                container.Controls.Add(ToolsAll);

                LinkButton FolderUp = new LinkButton();
                FolderUp.ID = "folderUpButton";
                FolderUp.CssClass = "folderUp";
                ToolsAll.Controls.Add(FolderUp);
                HtmlGenericControl StrongTools = new HtmlGenericControl("strong");
                StrongTools.InnerText = Messages.FolderUp;
                FolderUp.Controls.Add(StrongTools);
                LinkButton lkbUploadFiles = new LinkButton();
                lkbUploadFiles.ID = "uploadButton";
                lkbUploadFiles.CssClass = "upload";
                ToolsAll.Controls.Add(lkbUploadFiles);
                StrongTools = new HtmlGenericControl("strong");
                StrongTools.InnerText = Messages.UploadFiles;
                lkbUploadFiles.Controls.Add(StrongTools);
                LinkButton lkbCreateNewFolder = new LinkButton();
                lkbCreateNewFolder.ID = "newFolderButton";
                lkbCreateNewFolder.CssClass = "newFolder";
                StrongTools = new HtmlGenericControl("strong");
                StrongTools.InnerText = Messages.CreateNewFolder;
                lkbCreateNewFolder.Controls.Add(StrongTools);
                ToolsAll.Controls.Add(lkbCreateNewFolder);
                HtmlGenericControl paragraph = new HtmlGenericControl("p");
                paragraph.ID = "instructions";
                paragraph.Attributes.Add("class", "instruct");
                // Set as InnerHtml, so the resource text is written as markup, not encoded.
                paragraph.InnerHtml = Messages.Instructions;
                container.Controls.Add(paragraph);
            }

            #endregion
        }

        /// <summary>
        /// Renders the selected folder's name during data binding.
        /// </summary>
        internal class BreadcrumbFooterTemplate : ITemplate
        {
            private Toolbar owner;
            public BreadcrumbFooterTemplate(Toolbar owner)
            {
                this.owner = owner;
            }

            #region ITemplate Members

            void ITemplate.InstantiateIn(Control container)
            {
                Literal literal = new Literal();
                literal.DataBinding += new EventHandler(literal_DataBinding);
                container.Controls.Add(literal);
            }

            /// <summary>
            /// At the root the bare name is shown; otherwise it gets a "/" prefix. For example,
            /// "C:\site" shows "site", and "C:\site\docs" shows "/docs".
            /// </summary>
            private void literal_DataBinding(object sender, EventArgs e)
            {
                Literal literal = (Literal)sender;
                DirectoryInfo info = new DirectoryInfo(owner.SelectedFolderName);
                if (info.FullName.TrimEnd(Path.DirectorySeparatorChar).Equals(owner.RootFolderPath))
                {
                    literal.Text = info.Name;
                    return;
                }
                literal.Text = "/" + info.Name;
            }

            #endregion
        }

        internal class BreadcrumbSeparatorTemplate : ITemplate
        {
            #region ITemplate Members

            void ITemplate.InstantiateIn(Control container)
            {
                container.Controls.Add(new LiteralControl("/"));
            }

            #endregion

        }

        internal class BreadcrumbItemTemplate : ITemplate
        {
            #region ITemplate Members

            void ITemplate.InstantiateIn(Control container)
            {
                // The link button is created empty and filled in during data binding from its
                // row's DirectoryInfo.
                LinkButton lb = new LinkButton();
                lb.DataBinding += new EventHandler(btn_DataBinding);                
                container.Controls.Add(lb);
            }

            private void btn_DataBinding(object sender, EventArgs e)
            {
                LinkButton lb = (LinkButton)sender;
                // The button sits directly in the RepeaterItem, so its NamingContainer is that
                // item and DataItem is the bound DirectoryInfo.
                RepeaterItem item = (RepeaterItem)lb.NamingContainer;
                DirectoryInfo info = (DirectoryInfo)item.DataItem;
                lb.Text = info.Name;
                // The full path travels as CommandArgument. A click bubbles up as the Repeater's
                // ItemCommand, which breadcrumb_ItemCommand reads.
                lb.CommandArgument = info.FullName;
            }

            #endregion

        }
        #endregion
    

        /// <summary>
        /// Gives typed access to the template's parts by their fixed IDs. Each lookup is cached in
        /// a field after first use, and a new container is made on every rebuild, so the cache
        /// never outlives its controls.
        /// </summary>
        class ToolbarContainer : GenericContainer<Toolbar>
        {
            private Repeater breadcrumb;
            private IButtonControl folderUpButton;
            private IButtonControl uploadButton;
            private IButtonControl newFolderButton;
            private MessageControl message;
            private Control buttonsArea;
            private Control instructions;

            public ToolbarContainer(Toolbar owner) : base(owner) { }

            public Repeater Breadcrumb
            {
                get
                {
                    if (breadcrumb == null)
                    {
                        breadcrumb = this.FindRequiredControl<Repeater>("backendBreadcrumb");
                    }
                    return breadcrumb;
                }
            }

            public IButtonControl FolderUpButton
            {
                get 
                {
                    if (folderUpButton == null)
                    {
                        // Looked up as a plain Control and cast with "as", which yields null if
                        // the control is not an IButtonControl.
                        folderUpButton = this.FindRequiredControl<Control>("folderUpButton") as IButtonControl;
                    }
                    return folderUpButton;
                }
            }
            public IButtonControl UploadButton
            {
                get
                {
                    if (uploadButton == null)
                    {
                        uploadButton = this.FindRequiredControl<Control>("uploadButton") as IButtonControl;
                    }
                    return uploadButton;
                }
            }
            public IButtonControl NewFolderButton
            {
                get
                {
                    if (newFolderButton == null)
                    {
                        newFolderButton = this.FindRequiredControl<Control>("newFolderButton") as IButtonControl;
                    }
                    return newFolderButton;
                }
            }

            public MessageControl Message
            {
                get
                {
                    if (message == null)
                    {
                        // The control with ID "message" must be a MessageControl, since the
                        // Message and MsgMode properties work through it.
                        message = this.FindRequiredControl<MessageControl>("message");
                    }
                    return message;
                }
            }

            public Control ButtonsArea
            {
                get
                {
                    if (buttonsArea == null)
                    {
                        // Any control type will do here; the toolbar only toggles its visibility.
                        buttonsArea = this.FindRequiredControl<Control>("buttonsArea");
                    }
                    return buttonsArea;
                }
            }

            public Control Instructions
            {
                get
                {
                    if (instructions == null)
                    {
                        instructions = this.FindRequiredControl<Control>("instructions");
                    }
                    return instructions;
                }
            }
        }
    }
}
