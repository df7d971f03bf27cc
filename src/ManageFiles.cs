/*
 * Hosts a toolbar, a files grid and an uploader as child controls, and keeps the selected folder,
 * the display mode and the clipboard in control state so they survive postbacks. OnInit picks a
 * provider and builds a FileManager. CreateChildControls builds the children from the current
 * state. OnLoad wires the children's events, and those of a FoldersNavigation found anywhere on
 * the page, to private handlers. Each handler updates the shared fields and calls Refresh to push
 * them back to every child. Clearing ChildControlsCreated forces a rebuild when the mode changes,
 * and OnPreRender adds the skin stylesheet and shows collected errors or the last message on the
 * toolbar.
 */
namespace Telerik.FileManager
{
    #region << Using >>

    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using System.Collections;
    using System.Drawing;
    using Telerik.FileManager.WebControls;
    using Telerik.Web.UI;
    using Telerik.Personalization;
    using Telerik.Cms.Web.UI;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Represents the main control through which all functionality is available.
    /// </summary>
    [ToolboxData("<{0}:ManageFiles runat=\"server\"></{0}:ManageFiles>")]
    public class ManageFiles : CompositeControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageFiles"/> class.
        /// </summary>
        public ManageFiles()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageFiles"/> class.
        /// </summary>
        /// <param name="selectedFolderName">Name of the selected folder.</param>
        public ManageFiles(string selectedFolderName)
        {
            // The stored path replaces the application-root default that CreateChildControls would
            // otherwise use; on a postback LoadControlState overwrites it with the persisted
            // value.
            this.selectedFolderName = selectedFolderName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageFiles"/> class.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public ManageFiles(FileManagerMode mode)
        {
            // The mode decides which child is visible: Upload shows the uploader and limits the
            // toolbar to breadcrumbs, while Grid and None show the grid.
            this.mode = mode;
        }


        #endregion
        #region Private members

        #region Events

        /// <summary>
        /// Each event is identified only by the reference of its key object, which is used in the
        /// Events list. Reusing one key for two events would merge their handler lists.
        /// </summary>
        private static readonly object EventItemDeleted = new object();
        private static readonly object EventItemCreated = new object();
        private static readonly object EventItemRenamed = new object();
        private static readonly object EventSelectedFolderChanged = new object();
        private static readonly object EventClipboardChanged = new object();
        private static readonly object EventNewFolderCreated = new object();
        private static readonly object EventFolderChanged = new object();

        #endregion

        //controls
        private FilesGrid filesGrid;
        private Toolbar toolbar;
        private FilesUploader filesUploader;
        private FoldersNavigation foldersNavigation;
        /// <summary>
        /// Stays null until the first AddError. OnPreRender treats null as "no errors", so the list
        /// must never be created empty ahead of time.
        /// </summary>
        private List<string> errors;

        //for serialization
        private string selectedFolderName;
        /// <summary>
        /// Only selectedFolderName, mode and clipboard go into control state. The other fields
        /// below must be set again on every request, for example from markup.
        /// </summary>
        private FileManagerMode mode = FileManagerMode.Grid;
        /// <summary>
        /// Starts as an empty array rather than null, so SaveControlState and Refresh always hand
        /// the children an array, even before anything has been copied.
        /// </summary>
        private string[] clipboard = new string[] { };
        /// <summary>
        /// Created in OnInit for the resolved provider name, and replaced there when its provider's
        /// name no longer matches.
        /// </summary>
        private FileManager manager;
        private string providerName;
        private string skin;
        private bool showFileType=true;
        private bool showDateModified = true;
        private bool showDownloadLink = false;
        private bool showSize=true;

        //for templates
        private ITemplate toolbarTemplate;
        private ITemplate filesGridTemplate;
        private ITemplate filesUploaderTemplate;
        /// <summary>
        /// Holds the latest informational text from a child handler, with the last write winning.
        /// OnPreRender shows it only when no error was collected.
        /// </summary>
        private string message;
        
        
        #endregion
        #region Public members

        /// <summary>
        /// Gets or sets the name of the FileManger provider that will be used.
        /// </summary>
        /// <value>The name of the provider.</value>
        public string ProviderName
        {
            get
            {
                return this.providerName;
            }
            set
            {
                this.providerName = value;
            }
        }

        /// <summary>
        /// Gets or sets info for the folder that is currently displayed in FilesGrid.
        /// </summary>
        /// <value>The selected folder.</value>
        public DirectoryInfo SelectedFolder
        {
            get
            {
                // Builds a fresh DirectoryInfo from the stored path on every read. The
                // application-root default is only filled in by CreateChildControls, so reading
                // this earlier with no folder set passes null to the constructor, which throws
                // ArgumentNullException.
                return new DirectoryInfo(this.selectedFolderName);   
            }

            set
            {
                // A path that does not exist is ignored and the previous folder is kept. The
                // children are still marked for rebuilding either way.
                if (Directory.Exists(value.FullName))
                {
                    this.selectedFolderName = value.FullName;
                }
				// kind of reinitializing
				this.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Gets the full names of all the selected files in FilesGrid.
        /// </summary>
        /// <value>The selected files.</value>
        public string[] SelectedFiles
        {
            get
            {
                ArrayList items = new ArrayList();
                // Needs the child controls to exist already, because filesGrid is only assigned in
                // CreateChildControls and this getter does not call EnsureChildControls.
                foreach (GridDataItem filesGridItem in this.filesGrid.SelectedItems)
                {
                    // Rows whose Icon cell reads "folder", in any letter case, are skipped so that
                    // only files are returned. Each value is the Name cell's text exactly as the
                    // grid holds it.
                    if (!filesGridItem["Icon"].Text.Equals("folder", StringComparison.OrdinalIgnoreCase))
                        items.Add(filesGridItem["Name"].Text);
                }
                return (string[])items.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Read-only from outside: the mode changes only through the constructor, LoadControlState
        /// and the upload and cancel handlers.
        /// </summary>
        public FileManagerMode Mode
        {
            get
            {
                return this.mode;
            }
        }

        /// <summary>
        /// These flags are copied into the grid only in CreateChildControls, so changes made after
        /// the children are built take effect only at the next rebuild.
        /// </summary>
        public bool ShowFileType
        {
            get
            {
                return this.showFileType;
            }
            set
            {
                this.showFileType = value;
            }
        }

        public bool ShowDateModified
        {
            get
            {
                return this.showDateModified;
            }
            set
            {
                this.showDateModified = value;
            }
        }

        public bool ShowDownloadLink
        {
            get
            {
                return this.showDownloadLink;
            }
            set
            {
                this.showDownloadLink = value;
            }
        }

        public bool ShowSize
        {
            get
            {
                return this.showSize;
            }
            set
            {
                this.showSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the skin that will be applied.
        /// </summary>
        /// <value>The skin.</value>
        public string Skin
        {
            get
            {
                // A null or empty skin is replaced by the built-in default name and stored. For
                // example, skin "Blue" gives the CSS class FileManager_Blue and the stylesheet
                // path .../FileManager/Blue/styles.css.
                if (string.IsNullOrEmpty(this.skin))
                    this.skin = "Sitefinity";
                return this.skin;
            }
            set
            {
                this.skin = value;
            }
        }

        /// <summary>
        /// Gets or sets the template for the Toolbar.
        /// </summary>
        /// <value>The toolbar template.</value>
        [
        Browsable(false),
        DefaultValue(typeof(ITemplate), ""),
        Description("Toolbar template"),
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(FoldersNavigation)),
        ]
        public virtual ITemplate ToolbarTemplate
        {
            get
            {
                return this.toolbarTemplate;
            }
            set
            {
                this.toolbarTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the template for the FilesGrid.
        /// </summary>
        /// <value>The files grid template.</value>
        [
        Browsable(false),
        DefaultValue(typeof(ITemplate), ""),
        Description("Files Grid template"),
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(FoldersNavigation)),
        ]
        public virtual ITemplate FilesGridTemplate
        {
            get
            {
                return this.filesGridTemplate;
            }
            set
            {
                this.filesGridTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the template for the FilesUploader.
        /// </summary>
        /// <value>The files uploader template.</value>
        [
        Browsable(false),
        DefaultValue(typeof(ITemplate), ""),
        Description("Toolbar template"),
        PersistenceMode(PersistenceMode.InnerProperty),
        TemplateContainer(typeof(FoldersNavigation)),
        ]
        public virtual ITemplate FilesUploaderTemplate
        {
            get
            {
                return this.filesUploaderTemplate;
            }
            set
            {
                this.filesUploaderTemplate = value;
            }
        }

        /// <summary>
        /// Calls EnsureChildControls first, so the grid's client ID can be read before the children
        /// would normally be created.
        /// </summary>
        public string GridClientID
        {
            get
            {
                this.EnsureChildControls();
                return this.filesGrid.GridClientID;
            }
        }

        #endregion
        #region Events


        /// <summary>
        /// Occurs when [item deleted].
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler ItemDeleted
        {
            // Handlers are stored in the control's Events list under the static key, so an event
            // with no subscribers costs no delegate field.
            add
            {
                Events.AddHandler(EventItemDeleted, value);
            }
            remove
            {
                Events.RemoveHandler(EventItemDeleted, value);
            }
        }

        /// <summary>
        /// Occurs when [item created].
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler ItemCreated
        {
            add
            {
                Events.AddHandler(EventItemCreated, value);
            }
            remove
            {
                Events.RemoveHandler(EventItemCreated, value);
            }
        }

        /// <summary>
        /// Occurs when [item renamed].
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler ItemRenamed
        {
            add
            {
                Events.AddHandler(EventItemRenamed, value);
            }
            remove
            {
                Events.RemoveHandler(EventItemRenamed, value);
            }
        }

        /// <summary>
        /// Occurs when [selected folder changed].
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler SelectedFolderChanged
        {
            add
            {
                Events.AddHandler(EventSelectedFolderChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventSelectedFolderChanged, value);
            }
        }

        /// <summary>
        /// Occurs when [folder changed].
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler FolderChanged
        {
            add
            {
                Events.AddHandler(EventFolderChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventFolderChanged, value);
            }
        }

        /// <summary>
        /// Occurs when [clipboard changed].
        /// </summary>
        [Category("Action")]
        public event EventHandler ClipboardChanged
        {
            add
            {
                Events.AddHandler(EventClipboardChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventClipboardChanged, value);
            }
        }

        /// <summary>
        /// Occurs when [new folder created].
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler NewFolderCreated
        {
            add
            {
                Events.AddHandler(EventNewFolderCreated, value);
            }
            remove
            {
                Events.RemoveHandler(EventNewFolderCreated, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ItemDeleted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected virtual void OnItemDeleted(FileSystemEventArgs e)
        {
            // The combined delegate is read from the Events list; null means nobody subscribed,
            // and then raising the event does nothing.
            FileSystemEventHandler eventDelegate = (FileSystemEventHandler)Events[EventItemDeleted];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ItemCreated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected virtual void OnItemCreated(FileSystemEventArgs e)
        {
            FileSystemEventHandler eventDelegate =
                (FileSystemEventHandler)Events[EventItemCreated];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ItemRenamed"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected virtual void OnItemRenamed(FileSystemEventArgs e)
        {
            FileSystemEventHandler eventDelegate =
                (FileSystemEventHandler)Events[EventItemRenamed];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:SelectedFolderChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSelectedFolderChanged(FileSystemEventArgs e)
        {
            FileSystemEventHandler eventDelegate =
                (FileSystemEventHandler)Events[EventSelectedFolderChanged];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ClipboardChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnClipboardChanged(EventArgs e)
        {
            // Uses a plain EventHandler because clipboard changes carry no path, unlike the
            // FileSystemEventHandler events.
            EventHandler eventDelegate =
                (EventHandler)Events[EventClipboardChanged];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:NewFolderCreated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected virtual void OnNewFolderCreated(FileSystemEventArgs e)
        {
            FileSystemEventHandler eventDelegate =
                (FileSystemEventHandler)Events[EventNewFolderCreated];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }

        }

        /// <summary>
        /// Raises the <see cref="E:FolderChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected virtual void OnFolderChanged(FileSystemEventArgs e)
        {
            FileSystemEventHandler eventDelegate =
                (FileSystemEventHandler)Events[EventFolderChanged];
            if (eventDelegate != null)
            {
                eventDelegate(this, e);
            }
        }

        #endregion
        #region Overrides

        /// <summary>
        /// Overrides base method in order to do nothing.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Overrides base method in order to do nothing.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event to initialize the page.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Registering makes the page call SaveControlState and LoadControlState. Without it,
            // the folder, mode and clipboard would reset on every postback, even with view state
            // turned off. A control that is not on a page skips registration.
            if(this.Page != null)
                this.Page.RegisterRequiresControlState(this);
            // Falls back to the configured default provider when no name was set.
            if (string.IsNullOrEmpty(this.providerName))
            {
                this.providerName = FileManager.DefaultProviderName;
            }
            // Reuses an existing manager only when it already serves the same provider. For
            // example, after providerName changes from "A" to "B", a new FileManager("B") is
            // built.
            if (manager == null || manager.Provider.Name != this.providerName)
            {
                manager = new FileManager(this.providerName);
            }
        }

        /// <summary>
        /// Saves any state that was modified after the <see cref="M:System.Web.UI.WebControls.CompositeControl.CreateChildControls"></see> method is called.
        /// </summary>
        /// <returns>
        /// An object that contains state.
        /// </returns>
        protected override object SaveControlState()
        {
            // The slot order must match LoadControlState: [0] folder path, [1] mode, [2] clipboard
            // array.
            object[] state = new object[3];
            state[0] = this.selectedFolderName;
            state[1] = this.mode;
            state[2] = this.clipboard;
            return state;
        }

        /// <summary>
        /// Restores control-state information from a previous page request that was saved by the <see cref="M:System.Web.UI.Control.SaveControlState"></see> method.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Object"></see> that contains the saved view state values for the control.</param>
        protected override void LoadControlState(object savedState)
        {
            // Assumes the three-element array written by SaveControlState. Control state loads
            // after Init and before Load, so OnLoad and CreateChildControls see the restored
            // values.
            object[] state = (object[])savedState;
            this.selectedFolderName = (string)state[0];
            this.mode = (FileManagerMode)state[1];
            this.clipboard = (string[])state[2];
        }

        /// <summary>
        /// Determines the tag for the ManageFiles
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Renders the HTML markup for the ManageFiles control.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"></see> object that receives the server control content.</param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // An explicitly set CssClass wins; otherwise it is derived from Skin and stored on the
            // control.
            if (string.IsNullOrEmpty(this.CssClass))
                this.CssClass = String.Concat("FileManager", "_", Skin);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The children must exist before the handlers below are attached to them.
            EnsureChildControls();

            //get the folderNavigation if you can find it
            this.foldersNavigation = (FoldersNavigation)FindControl("foldersNavigation", this.Page.Controls);
            if(foldersNavigation != null)
            {
                // Subscriptions are not persisted between requests, so they are attached on every
                // Load. That is before postback events fire, so the handlers are in place when a
                // child raises one.
                this.foldersNavigation.SelectedFolderChanged +=new FileSystemEventHandler(Control_SelectedFolderChanged);
                this.foldersNavigation.FolderStructureChanged +=new EventHandler<FolderStructureEventArgs>(Control_FolderStructureChanged);
                this.foldersNavigation.CopiedToClipboard +=new EventHandler<ClipboardEventArgs>(Control_CopiedToClipboard);
                this.foldersNavigation.FileUpload +=new EventHandler<EventArgs>(Control_FileUpload);
                this.foldersNavigation.Error +=new EventHandler<ErrorEventArgs>(Control_ErrorOccured);
                this.foldersNavigation.ItemRenamed += new FileSystemEventHandler(Control_ItemRenamed);
            }

            //attach events of the child controls
            this.toolbar.SelectedFolderChanged +=new FileSystemEventHandler(Control_SelectedFolderChanged);
            this.toolbar.FolderStructureChanged +=new EventHandler<FolderStructureEventArgs>(Control_FolderStructureChanged);
            this.toolbar.FileUpload +=new EventHandler<EventArgs>(Control_FileUpload);
            this.toolbar.Error +=new EventHandler<ErrorEventArgs>(Control_ErrorOccured);

            this.filesGrid.SelectedFolderChanged +=new FileSystemEventHandler(Control_SelectedFolderChanged);
            this.filesGrid.FolderStructureChanged +=new EventHandler<FolderStructureEventArgs>(Control_FolderStructureChanged);
            this.filesGrid.CopiedToClipboard +=new EventHandler<ClipboardEventArgs>(Control_CopiedToClipboard);
            this.filesGrid.Error += new EventHandler<ErrorEventArgs>(Control_ErrorOccured);
            this.filesGrid.ItemRenamed += new FileSystemEventHandler(Control_ItemRenamed);

            // The uploader's cancel and finish events switch the mode back or report a message,
            // and its errors join the same collection as the other children's.
            this.filesUploader.UploadCanceled +=new EventHandler<EventArgs>(filesUploader_UploadCanceled);
            this.filesUploader.FilesUploaded += new EventHandler<FolderStructureEventArgs>(filesUploader_FilesUploaded);
            this.filesUploader.Error += new EventHandler<ErrorEventArgs>(Control_ErrorOccured);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // A new stylesheet link is added to the page head on every PreRender. This needs a
            // server-side head, because Page.Header is null otherwise.
            HtmlLink stylesControl = new HtmlLink();
            stylesControl.Href = this.ResolveUrl(String.Format("~/Sitefinity/Admin/Themes/Default/Skins/FileManager/{0}/styles.css", Skin));
            stylesControl.Attributes.Add("rel", "stylesheet");
            stylesControl.Attributes.Add("type", "text/css");
            this.Page.Header.Controls.Add(stylesControl);

            // Errors take precedence over a plain message. For example, two errors "A" and "B"
            // show as "A\nB" in Error mode, and any pending message is not shown.
            if (this.errors != null)
            {
                this.toolbar.Message = String.Join("\n", this.errors.ToArray());
                this.toolbar.MsgMode = MessageMode.Error;
            }
            else if (!String.IsNullOrEmpty(this.message))
            {
                this.toolbar.Message = this.message;
                this.toolbar.MsgMode = MessageMode.Message;
            }
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first means a rebuild triggered by ChildControlsCreated = false replaces
            // the old children instead of adding a second set.
            this.Controls.Clear();
            this.toolbar = new Toolbar();
            this.toolbar.ShowOnlyBreadCrumbs = this.mode == FileManagerMode.Upload;
            this.filesGrid = new FilesGrid();
            this.filesUploader = new FilesUploader();
            if (String.IsNullOrEmpty(selectedFolderName))
            {
                // The default is the physical path of the application root with any trailing
                // separator removed, for example "C:\site\" becomes "C:\site". This needs a live
                // HttpContext.
                this.selectedFolderName = System.Web.Hosting.HostingEnvironment.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
            }
            // All three children start from the same folder so that the breadcrumbs, the listing
            // and the upload target agree.
            this.toolbar.SelectedFolderName = selectedFolderName;
            this.filesGrid.SelectedFolderName = selectedFolderName;
            this.filesUploader.SelectedFolder = new DirectoryInfo(selectedFolderName);

            this.toolbar.Template = this.toolbarTemplate;

            this.filesGrid.Template = this.filesGridTemplate;

            this.filesUploader.Template = this.filesUploaderTemplate;

            this.filesGrid.ShowSize = this.showSize;
            this.filesGrid.ShowFileType = this.showFileType;
            this.filesGrid.ShowDateModified = this.showDateModified;
            this.filesGrid.ShowDownloadLink = this.showDownloadLink;

            this.Controls.Add(this.toolbar);
            this.Controls.Add(this.filesGrid);
            this.Controls.Add(this.filesUploader);

            // None shows the grid just as Grid does, the uploader appears only in Upload, and the
            // toolbar is always visible.
            filesGrid.Visible = (this.mode == FileManagerMode.Grid || this.mode == FileManagerMode.None);
            filesUploader.Visible = (this.mode == FileManagerMode.Upload);
        }

        /// <summary>
        /// Sets the visibility of the 3 default files grid columns
        /// </summary>
        /// <param name="showSize">if set to <c>true</c> the size column is shown.</param>
        /// <param name="showFileType">if set to <c>true</c> the file type column is shown.</param>
        /// <param name="showDateModified">if set to <c>true</c> the date modified column is shown.</param>
        public void SetFilesGridColumnVisibility(bool showSize, bool showFileType, bool showDateModified)
        {
            // Only stores the flags; the grid picks them up at the next CreateChildControls.
            // ShowDownloadLink is not touched.
            this.showSize = showSize;
            this.showFileType = showFileType;
            this.showDateModified = showDateModified;
        }
        #endregion
        #region Extra methods

        /// <summary>
        /// Tries to find the FoldersNavigation instance
        /// </summary>
        /// <param name="controlID">The ID of the control to find.</param>
        /// <param name="controls">The controls to search recursively.</param>
        /// <returns>The found control or null.</returns>
        private Control FindControl(string controlID, ControlCollection controls)
        {
            // Depth-first walk that returns the first match. IDs are compared with ordinal,
            // case-sensitive string equality, and null is returned when nothing matches.
            foreach (Control control in controls)
            {
                if (control.ID == controlID)
                    return control;

                if (control.HasControls())
                {
                    Control returnValue = FindControl(controlID, control.Controls);
                    if (returnValue != null)
                        return returnValue;
                }
            }
            return null;
        

        }

        /// <summary>
        /// ToolBar, Uploader and ManageFiles may have been updated, so feed them with the current data
        /// </summary>
        private void Refresh()
        {
            // Called after every handler changes the shared fields. The grid and the navigation
            // receive both the folder and the clipboard, the toolbar receives only the folder, and
            // the uploader receives nothing here.
            filesGrid.SelectedFolderName = this.selectedFolderName;
            filesGrid.ClipboardItems = this.clipboard;

            toolbar.SelectedFolderName = this.selectedFolderName;

            if (foldersNavigation != null)
            {
                foldersNavigation.SelectedFolderName = this.selectedFolderName;
                foldersNavigation.ClipboardItems = this.clipboard;
            }
        }

        /// <summary>
        /// Appends an error in control's error collection
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="innerMessage">The inner message.</param>
        private void AddError(string errorMessage, string innerMessage)
        {
            // For example, "Cannot copy" with inner text "disk full" becomes "Cannot copy (disk
            // full)".
            AddError(String.Format("{0} ({1})", errorMessage, innerMessage));
        }

        /// <summary>
        /// Appends an error in control's error collection
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        private void AddError(string errorMessage)
        {
            // Created on first use so that a null list keeps meaning "no errors" for OnPreRender.
            if (errors == null) errors = new List<string>();
            errors.Add(errorMessage);
        }

        #endregion
        #region Events

        void Control_SelectedFolderChanged(object sender, FileSystemEventArgs e)
        {
            // The event's path becomes the folder shown by every child and is persisted through
            // control state.
            this.selectedFolderName = e.Path;
            Refresh();
            OnSelectedFolderChanged(new FileSystemEventArgs(e.Path));
        }

        void Control_FolderStructureChanged(object sender, FolderStructureEventArgs e)
        {
            // Replaces any earlier message from this request rather than appending to it.
            this.message = e.Message;
            Refresh();
        }

        void Control_ErrorOccured(object sender, ErrorEventArgs e)
        {
            // The error is collected and Refresh still runs, so the children stay in sync after a
            // failure.
            AddError(e.ErrorMessage);
            Refresh();
        }

        void Control_CopiedToClipboard(object sender, ClipboardEventArgs e)
        {
            this.message = e.Message;
            // The clipboard is replaced wholesale by the event's items, not merged, and it
            // persists in control state for later pastes.
            this.clipboard = e.Items;
            Refresh();
            OnClipboardChanged(EventArgs.Empty);
        }

        void Control_FileUpload(object sender, EventArgs e)
        {
            // Clearing ChildControlsCreated makes the next EnsureChildControls, at the latest
            // before rendering, rebuild the children with the uploader visible and the grid
            // hidden.
            this.mode = FileManagerMode.Upload;
            // kind of reinitializing
            this.ChildControlsCreated = false;
        }

        void filesUploader_UploadCanceled(object sender, EventArgs e)
        {
            // State is pushed to the current children first; then Grid mode is set and the
            // children are rebuilt for it.
            Refresh();
            this.mode = FileManagerMode.Grid;
            
            // kind of reinitializing
            this.ChildControlsCreated = false;
        }
        void filesUploader_FilesUploaded(object sender, FolderStructureEventArgs e)
        {
            // The mode is not changed here, so the uploader stays visible after a successful
            // upload.
            this.message = e.Message;
            Refresh();
        }

        private void Control_ItemRenamed(object source, FileSystemEventArgs e)
        {
            // Re-raises a child's rename as this control's ItemRenamed, with this control as the
            // sender and new arguments carrying only the path.
            OnItemRenamed(new FileSystemEventArgs(e.Path));
        }

        #endregion
    }
}
