/*
 * Shows the files and folders of one server folder in a Telerik RadGrid, and lets the user open
 * folders and rename, delete, copy or paste items through a context menu that posts back.
 * CreateChildControls builds the grid from the Template property, from the provider's template
 * file or from DefaultTemplate. It binds the grid to a FileSystemDataSource aimed at the selected
 * folder and wires the grid and menu handlers. OnPreRender then registers the client script and
 * refills the menu. File work goes through a FileManager for the current provider; results reach
 * the page only through this control's events, and the grid is rebound afterwards. The provider,
 * selected folder, clipboard, edited row index and page index survive postbacks in control state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;

using Telerik.Cms.Web.UI;

using Telerik.Web.UI;
using Telerik.Personalization;
using Telerik.FileManager.Resources;

namespace Telerik.FileManager.WebControls
{
    /// <summary>
    /// Displays the contents of the selected folder in a grid.
    /// </summary>
    public class FilesGrid : CompositeControl
    {
        #region Events

        /// <summary>
        /// Each static object is only an identity key into the inherited Events list, so a control
        /// instance stores only the handlers that are actually attached, and the On... methods
        /// fetch them with the same key.
        /// </summary>
        private static readonly object EventSelectedFolderChanged = new object();
        private static readonly object EventFolderStructureChanged = new object();
        private static readonly object EventCopyToClipboard = new object();
        private static readonly object EventError = new object();
        private static readonly object EventItemRenamed = new object();

        /// <summary>
        /// Occurs when selected folder is changed.
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler SelectedFolderChanged
        {
            // Handlers are kept in Events under EventSelectedFolderChanged and are invoked by
            // OnSelectedFolderChanged, which also resets the grid page.
            add { Events.AddHandler(EventSelectedFolderChanged, value); }
            remove { Events.RemoveHandler(EventSelectedFolderChanged, value); }
        }

        /// <summary>
        /// Occurs when folder structure is changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler<FolderStructureEventArgs> FolderStructureChanged
        {
            // Raised after a delete, paste or rename succeeds, with a ready-made message from the
            // Messages resources describing the change.
            add { Events.AddHandler(EventFolderStructureChanged, value); }
            remove { Events.RemoveHandler(EventFolderStructureChanged, value); }
        }

        /// <summary>
        /// Occurs when grid row item is copied into clipboard.
        /// </summary>
        [Category("Action")]
        public event EventHandler<ClipboardEventArgs> CopiedToClipboard
        {
            // Raised by CopyToClipboard with the whole clipboard array (source folder first, then
            // item names); this control does not store that array into ClipboardItems itself.
            add { Events.AddHandler(EventCopyToClipboard, value); }
            remove { Events.RemoveHandler(EventCopyToClipboard, value); }
        }

        /// <summary>
        /// Occurs when there happens some error.
        /// </summary>
        [Category("Action")]
        public event EventHandler<ErrorEventArgs> Error
        {
            // Every caught exception from a file operation, and each validation failure, is
            // reported only through this event; nothing is rethrown to the page.
            add { Events.AddHandler(EventError, value); }
            remove { Events.RemoveHandler(EventError, value); }
        }

        /// <summary>
        /// Occurs when grid row item is renamed.
        /// </summary>
        [Category("Action")]
        public event FileSystemEventHandler ItemRenamed
        {
            // Raised after a successful file or folder rename, with the new full path built from
            // SelectedFolderName and the new name.
            add { Events.AddHandler(EventItemRenamed, value); }
            remove { Events.RemoveHandler(EventItemRenamed, value); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Layout used by copy and paste: element 0 is the source folder's full path and the rest
        /// are item names inside it, so a usable clipboard has at least two entries.
        /// </summary>
        private string[] clipBoard = new string[] { };
        private string providerName;
        private string selectedFolderName = null;
        /// <summary>
        /// Index of the grid row currently being renamed; -1 means no row is in edit mode, and any
        /// value of 0 or more makes the hidden submit button the form's default button.
        /// </summary>
        private int editGridItemIndex = -1;
        private bool showFileType = true;
        private bool showDateModified = true;
        private bool showSize = true;

        /// <summary>
        /// Gets/sets current data source provider name.
        /// </summary>
        [Category("Data")]
        public string ProviderName
        {
            get { return providerName; }
            set
            {
                // Setting the same provider again leaves the built controls alone; a new one
                // forces them to be rebuilt, and CreateChildControls then creates a FileManager
                // for it.
                if (providerName != value)
                {
                    providerName = value;
                    base.ChildControlsCreated = false;
                }
            }
        }

        /// <summary>
        /// Gets/sets the current selected folder's name.
        /// </summary>
        public string SelectedFolderName
        {
            get { return selectedFolderName; }
            set
            {
                // Moving to a different folder starts the grid at page 0, while reassigning the
                // same folder keeps the current page but still forces a rebuild.
                if (selectedFolderName != value)
                {
                    gridPageIndex = 0;
                }
                selectedFolderName = value;
                base.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Gets grid items collection.
        /// </summary>
        public GridItemCollection SelectedItems
        {
            get
            {
                // The grid only exists after the template has been instantiated, so child controls
                // are created on demand before the selection is read.
                this.EnsureChildControls();
                return this.container.FileGrid.SelectedItems;
            }
        }

        /// <summary>
        /// Gets/sets the clipboard items.
        /// </summary>
        public string[] ClipboardItems
        {
            get { return clipBoard; }
            set { clipBoard = value; }
        }
        /// <summary>
        /// FileManager for providerName, created in OnInit or CreateChildControls whenever it is
        /// missing or belongs to another provider.
        /// </summary>
        private FileManager manager;

        /// <summary>
        /// When left null, CreateChildControls falls back to the provider's template file and then
        /// to DefaultTemplate.
        /// </summary>
        private ITemplate template;
        /// <summary>
        /// Gets/sets the component template.
        /// </summary>
        public ITemplate Template
        {
            get { return this.template; }
            set { this.template = value; }
        }

        /// <summary>
        /// Gets/sets ShowFileType.
        /// </summary>
        public bool ShowFileType
        {
            get { return this.showFileType; }
            set { this.showFileType = value; }
        }

        /// <summary>
        /// Gets/sets ShowDateModified.
        /// </summary>
        public bool ShowDateModified
        {
            get { return this.showDateModified; }
            set { this.showDateModified = value; }
        }

        /// <summary>
        /// Gets/sets ShowDownloadLink.
        /// </summary>
        public bool ShowDownloadLink
        {
            get { return this.showDownloadLink; }
            set { this.showDownloadLink = value; }
        }

        /// <summary>
        /// Rebuilt on every CreateChildControls; its lazy control lookups are therefore cached only
        /// for one build.
        /// </summary>
        private FileGridContainer container;
        /// <summary>
        /// Hidden input whose value the context menu handlers parse as an integer row index, so it
        /// must hold a number when Rename or Paste is clicked.
        /// </summary>
        private HtmlInputHidden contextMenuRow;

        private bool showDownloadLink = false;

        /// <summary>
        /// Gets/sets ShowSize.
        /// </summary>
        public bool ShowSize
        {
            get { return this.showSize; }
            set { this.showSize = value; }
        }

        public string GridClientID
        {
            get
            {
                // The client ID is only known after the grid has been created by the template.
                this.EnsureChildControls();
                return this.container.FileGrid.ClientID;
            }
        }
        #endregion

        #region Private Methods

        #region Overrided methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Without this registration ASP.NET would never call SaveControlState or
                // LoadControlState, and the folder, clipboard and edit row would be lost on
                // postback.
                this.Page.RegisterRequiresControlState(this);
            }

            // Set default provider if none is set
            if (string.IsNullOrEmpty(this.providerName))
            {
                // An empty provider name falls back to FileManager.DefaultProviderName, so the
                // manager below is never built for an empty name.
                this.providerName = FileManager.DefaultProviderName;
            }

            // Load the file manager if the providers differ
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
            {
                this.manager = new FileManager(this.providerName);
            }
        }

        protected override object SaveControlState()
        {
            // The five slots must stay in the same order as in LoadControlState, which casts each
            // slot back by position.
            object[] state = new object[5];

            state[0] = this.providerName;
            state[1] = this.editGridItemIndex;
            state[2] = this.clipBoard;
            state[3] = this.selectedFolderName;
            state[4] = this.gridPageIndex;

            return state;
        }
        protected override void LoadControlState(object savedState)
        {
            // The casts assume the array written by SaveControlState; int slots are unboxed, so a
            // changed layout throws InvalidCastException.
            object[] state = (object[])savedState;
            this.providerName = (string)state[0];

            this.editGridItemIndex = (int)state[1];
            this.clipBoard = (string[])state[2];
            this.selectedFolderName = (string)state[3];
            this.gridPageIndex = (int)state[4];
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (this.Page != null)
            {
                // The embedded script resource must be registered before the startup script that
                // calls FilesGrid.Create from it.
                this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.FileManager.Resources.FilesGridClientScripts.js");
                // Passes the control, context menu and grid client IDs to the client; an empty
                // string stands for a missing menu.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "create", string.Format("FilesGrid.Create('{0}', '{1}', '{2}');", this.ClientID, (this.container.GridContextMenu != null) ? this.container.GridContextMenu.ClientID : string.Empty, this.container.FileGrid.ClientID), true);
                // The menu is rebuilt on each render, so the Paste entry reflects the clipboard as
                // it stands after this request's event handlers have run.
                FillContextMenu();
            }
        }

        protected override void CreateChildControls()
        {
            // Clearing first lets RecreateChildControls and the ChildControlsCreated resets run
            // this method again without duplicating the data source, hidden field or button.
            this.Controls.Clear();
            container = new FileGridContainer(this);

            // A provider set after init, or restored from control state, gets its own manager.
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
            {
                this.manager = new FileManager(this.providerName);
            }

            // Add template; the provider's or the default one is chosen on every build
            ITemplate template = this.template;
            if (template == null)
            {
                if (this.Page != null)
                {
                    string templatePath = this.manager.Provider.CtrlPnlFileGridTemplate;

                    // MapPath turns the app-relative template path into a disk path; if no file
                    // exists there, the code falls through to DefaultTemplate instead of failing
                    // in LoadTemplate.
                    if (System.IO.File.Exists(this.Page.MapPath(templatePath)))
                    {
                        template = this.Page.LoadTemplate(templatePath);
                    }
                }

                if (template == null)
                {
                    template = new DefaultTemplate();
                }
            }
            // The template must create a RadGrid with ID "fileGrid" and a RadContextMenu with ID
            // "gridContextMenu", because FileGridContainer looks them up by those IDs.
            template.InstantiateIn(container);

            FileSystemDataSource filesSource = new FileSystemDataSource();
            filesSource.ID = "filesSource";
            // Add the new DataSource to the page's controls collection
            // so that ASP.NET can track it across Postbacks.
            filesSource.FullName = selectedFolderName;
            this.Controls.Add(filesSource);
            this.filesSource = filesSource;

            // Restores the page saved in control state, or 0 after a folder change, before the
            // grid binds.
            this.container.FileGrid.CurrentPageIndex = gridPageIndex;

            this.container.FileGrid.ItemDataBound += new GridItemEventHandler(FileGrid_ItemDataBound);
            this.container.FileGrid.PageIndexChanged += new GridPageChangedEventHandler(FileGrid_PageIndexChanged);

            // FullName and VirtualPath are the row keys on both server and client, so the data
            // source must supply both columns.
            this.container.FileGrid.MasterTableView.DataKeyNames = new string[] { "FullName", "VirtualPath" };
            // Columns are not kept in view state, because the template recreates them and the show
            // flags below may remove some on every build.
            this.container.FileGrid.MasterTableView.EnableColumnsViewState = false;
            // The grid asks for data through NeedDataSource, which only points it at filesSource
            // by ID; the grid then pulls rows from that control.
            this.container.FileGrid.NeedDataSource += FileGrid_NeedDataSource;
            this.container.FileGrid.MasterTableView.ClientDataKeyNames = new string[] { "FullName", "VirtualPath" };

            this.container.GridContextMenu.ItemClick += new Telerik.Web.UI.RadMenuEventHandler(contextMenu_ItemClick);

            // Missing columns are ignored: FindByUniqueNameSafe gives null when a template has no
            // such column, so each column is removed only when it exists and its show flag is
            // false.
            GridColumn sizeColumn = this.container.FileGrid.MasterTableView.Columns.FindByUniqueNameSafe("Size");
            if (sizeColumn != null && !this.showSize)
                this.container.FileGrid.MasterTableView.Columns.Remove(sizeColumn);

            GridColumn typeColumn = this.container.FileGrid.MasterTableView.Columns.FindByUniqueNameSafe("Extension");
            if (typeColumn != null && !this.showFileType)
                this.container.FileGrid.MasterTableView.Columns.Remove(typeColumn);

            GridColumn dateModifiedColumn = this.container.FileGrid.MasterTableView.Columns.FindByUniqueNameSafe("DateModified");
            if (dateModifiedColumn != null && !this.showDateModified)
                this.container.FileGrid.MasterTableView.Columns.Remove(dateModifiedColumn);

            // DefaultTemplate adds no DownloadLink column, so ShowDownloadLink only matters with a
            // template that defines one.
            GridColumn downloadLinkColumn = this.container.FileGrid.MasterTableView.Columns.FindByUniqueNameSafe("DownloadLink");
            if (downloadLinkColumn != null && !this.showDownloadLink)
                this.container.FileGrid.MasterTableView.Columns.Remove(downloadLinkColumn);

            contextMenuRow = new HtmlInputHidden();
            contextMenuRow.ID = "contextMenuRow";
            this.Controls.Add(contextMenuRow);
            this.Controls.Add(container);

            if (this.Page != null)
            {
                // The folder links are LinkButtons with ID "btnOpenFolder" that ItemDataBound adds
                // at bind time; rebinding here when one of them posted back recreates them so the
                // click can reach OpenFolder.
                string eventTarget = this.Page.Request.Params.Get("__EVENTTARGET");
                if (!string.IsNullOrEmpty(eventTarget) && eventTarget.Contains("btnOpenFolder"))
                {
                    this.container.FileGrid.Rebind();
                }
            }

            // Hidden button that posts the rename edit form; it is made the form's default button
            // so Enter in the edit box raises Submit_Click.
            this.btnSubmit = new Button();
            this.btnSubmit.ID = "submit";
            this.btnSubmit.Click += Submit_Click;
            this.btnSubmit.Style.Add("display", "none");
            this.btnSubmit.Style.Add("visibility", "hidden");

            if (this.container.FaqSection != null)
            {
                // Reads the global personalization value "showFaq", defaulting to true, so the
                // section shows until it has been hidden.
                this.container.FaqSection.Visible = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                if (this.container.FaqSection.Visible && this.container.HideFaqLink != null)
                {
                    // The link's client onclick passes the section's client ID to
                    // Personalization.hideFaqSection; it is wired only when the section is visible
                    // and the template has the link.
                    string script = string.Format("javascript:Personalization.hideFaqSection('{0}')", this.container.FaqSection.ClientID);
                    this.container.HideFaqLink.Attributes.Add("onclick", script);
                }
            }

            this.Controls.Add(this.btnSubmit);

            // A row still in edit mode after a postback keeps Enter bound to the hidden submit
            // button.
            if (this.Page != null && this.editGridItemIndex >= 0)
            {
                this.Page.Form.DefaultButton = this.btnSubmit.UniqueID;
            }
        }
        private void FileGrid_NeedDataSource(object sender, EventArgs e)
        {
            // The grid binds through filesSource again on every rebind, so each Rebind call
            // re-reads the folder.
            this.container.FileGrid.DataSourceID = this.filesSource.ID;
        }

        #endregion

        /// <summary>
        /// Creates the context menu and adds the appropriate items in it.
        /// </summary>
        private void FillContextMenu()
        {
            // A template may produce no menu here; then the control shows no context menu items.
            if (this.container.GridContextMenu != null)
            {
                this.container.GridContextMenu.Items.Clear();

                RadMenuItem item;

                // Items - Rename, Delete, Copy
                string[] items = new string[] { "Rename", "Delete", "Copy" };
                // Each entry's text is the localized resource for its key and its Value is the key
                // itself, which contextMenu_ItemClick switches on; PostBack makes a click run that
                // handler on the server.
                foreach (string curItem in items)
                {
                    item = new RadMenuItem(Messages.ResourceManager.GetString(curItem));
                    item.Value = curItem;
                    item.PostBack = true;
                    this.container.GridContextMenu.Items.Add(item);
                }

                // Item - Paste
                if (ClipboardItems.Length > 1)
                {
                    string pasteItem = "Paste";
                    item = new RadMenuItem(Messages.ResourceManager.GetString(pasteItem));
                    item.Value = pasteItem;
                    item.PostBack = true;
                    this.container.GridContextMenu.Items.Add(item);
                }
            }
        }

        private string GetIcon(string extension)
        {
            // Builds an app-relative icon URL from the extension text, e.g. "pdf" gives a path
            // ending in "/Img/pdf.gif"; the caller checks that the file exists.
            return string.Format("~/Sitefinity/Admin/Themes/Default/Skins/{0}/{1}/Img/{2}.gif", "FileManager", "Sitefinity", extension);
        }

        /// <summary>
        /// Deleted grid items and rebinds the data.
        /// </summary>
        /// <param name="items">The files or folders in the current folder.</param>
        private void DeleteItems(List<System.IO.FileSystemInfo> items)
        {
            try
            {
                string[] names = new string[items.Count];
                // Names are read after deletion from the FileSystemInfo objects already held, so
                // they stay available once the items are gone.
                this.manager.DeleteFileSystemObjects(items);
                for (int i = 0; i < items.Count; i++)
                {
                    names[i] = items[i].Name;
                }

                // Exactly one name uses the singular message; two or more, and an empty list, use
                // the plural one, e.g. "a.txt, b.txt".
                if (names.Length == 1)
                {
                    OnFolderStructureChanged(new FolderStructureEventArgs(this.SelectedFolderName, string.Format(Messages.DeleteSuccessfull_Message, string.Join(", ", names))));
                }
                else
                {
                    OnFolderStructureChanged(new FolderStructureEventArgs(this.SelectedFolderName, string.Format(Messages.DeleteSuccessfullPlural_Message, string.Join(", ", names))));
                }
                // Runs only if no exception was thrown; on failure the Error event is raised and
                // the grid is not rebound here.
                this.container.FileGrid.Rebind();
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Copies items to clipboard and rebinds the data.
        /// </summary>
        /// <param name="items">The items.</param>
        private void CopyToClipboard(string[] items)
        {
            // Drops element 0, the source folder, so the message lists only item names, e.g.
            // {"C:\\site\\docs", "a.txt", "b.pdf"} gives "a.txt, b.pdf" and the plural message.
            string[] dirs = new string[items.Length - 1];

            for (int i = 0; i < items.Length - 1; i++)
            {
                dirs[i] = items[i + 1];
            }

            if (dirs.Length == 1)
            {
                // The event carries the full array including the source folder, in the same layout
                // that PasteClipboardItems reads from ClipboardItems.
                OnCopyToClipboard(new ClipboardEventArgs(items, string.Format(Messages.Copy_Message, string.Join(", ", dirs))));
            }
            else
            {
                OnCopyToClipboard(new ClipboardEventArgs(items, string.Format(Messages.CopyPlural_Message, string.Join(", ", dirs))));
            }

            this.container.FileGrid.Rebind();
        }

        /// <summary>
        /// Renames the folder.
        /// </summary>
        /// <param name="parentDir">The parent dir.</param>
        /// <param name="oldName">The old folder's name.</param>
        /// <param name="newName">The new folder's name.</param>
        private bool RenameFolder(DirectoryInfo parentDir, string oldName, string newName)
        {
            // Rejects empty names and names that contain a path part, so a rename cannot move the
            // folder elsewhere.
            if (!IsValidItemName(newName))
            {
                OnError(new ErrorEventArgs("The name contains characters that are not allowed."));
                return false;
            }

            try
            {
                // False from the manager, an invalid name or a caught exception all make this
                // method return false, which Submit_Click treats as a failed rename.
                if (this.manager.RenameFolder(parentDir, oldName, newName))
                {
                    // If the folder being shown is the one renamed, assigning through the property
                    // updates the path, resets the page to 0 and forces a rebuild, so the grid
                    // does not point at a path that no longer exists.
                    if (SelectedFolderName == Path.Combine(parentDir.FullName, oldName))
                    {
                        // The current folder is the renamed one
                        SelectedFolderName = Path.Combine(parentDir.FullName, newName);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Renames the file.
        /// </summary>
        /// <param name="filePath">The path to the file to be renamed.</param>
        /// <param name="oldName">The old file's name.</param>
        /// <param name="newName">The new file's name.</param>
        private bool RenameFile(FileInfo filePath, string oldName, string newName)
        {
            // Same name check as for folders, done before the manager is called, so invalid names
            // never reach the file system.
            if (!IsValidItemName(newName))
            {
                OnError(new ErrorEventArgs("The name contains characters that are not allowed."));
                return false;
            }

            try
            {
                // Only the manager's result decides success; an exception is turned into the Error
                // event and the method returns false.
                if (this.manager.RenameFile(filePath, oldName, newName))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Determines whether the name is a single file or folder name without any path parts.
        /// </summary>
        /// <param name="name">The name to check.</param>
        private static bool IsValidItemName(string name)
        {
            // "sub/new.txt" fails because '/' is among the invalid file name characters, and "."
            // and ".." fail explicitly because they would refer to the current or parent folder.
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }

        /// <summary>
        /// Pastes the clipboard items and rebinds the data.
        /// </summary>
        /// <param name="targetFolder">The target folder.</param>
        private bool PasteClipboardItems(string targetFolder)
        {
            // Needs the source folder plus at least one item name; with fewer entries nothing is
            // copied and no event is raised.
            if (ClipboardItems == null || ClipboardItems.Length < 2)
            {
                return false;
            }

            string sourceFolder = ClipboardItems[0];

            try
            {
                string targetPath;

                string[] dirs = new string[ClipboardItems.Length - 1];
                for (int i = 1; i < ClipboardItems.Length; i++)
                {
                    string sourceItemName = ClipboardItems[i];
                    // Each source path is the clipboard's source folder joined with the item name,
                    // e.g. "C:\\site\\docs" and "a.txt" give "C:\\site\\docs\\a.txt", which is
                    // copied into targetFolder under the same name.
                    targetPath = Path.Combine(sourceFolder, sourceItemName);
                    manager.CopyFileSystemObject(targetPath, targetFolder, sourceItemName);

                   if(i != 0)
                   {
                       dirs[i - 1] = sourceItemName;
                   }
                }

                // One pasted item uses the singular message; the messages take the joined item
                // names and the target folder.
                if (dirs.Length == 1)
                {
                    OnFolderStructureChanged(new FolderStructureEventArgs(this.SelectedFolderName, string.Format(Messages.Paste_Message, string.Join(", ", dirs), targetFolder)));
                }
                else
                {
                    OnFolderStructureChanged(new FolderStructureEventArgs(SelectedFolderName, string.Format(Messages.PastePlural_Message, string.Join(", ", dirs), targetFolder)));
                }

                this.container.FileGrid.Rebind();

                return true;
            }
            catch (Exception ex)
            {
                // A failure part-way through leaves copies that already finished in place; the
                // Error event is raised and the grid is rebound so it shows what now exists.
                OnError(new ErrorEventArgs(ex.Message));
            }
            this.container.FileGrid.Rebind();
            return false;
        }

        /// <summary>
        /// Click event handler.
        /// </summary>
        private void Submit_Click(object sender, EventArgs e)
        {
            // Uses the row index stored when Rename was chosen from the menu, so the submit only
            // makes sense while a row is in edit mode.
            GridEditableItem item = this.container.FileGrid.Items[editGridItemIndex];

            if (item != null)
            {
                var newValues = new Hashtable();
                // In DefaultTemplate every column but Name is read-only, so the extracted values
                // hold just the edited name.
                item.OwnerTableView.ExtractValuesFromItem(newValues, item);

                string oldName = item.SavedOldValues["Name"].ToString();
                string newName = string.Empty;

                if (newValues["Name"] != null)
                {
                    newName = newValues["Name"].ToString();
                }
                else
                {
                    // A missing new value leaves newName empty, so after this error the else
                    // branch below also cancels the edit.
                    OnError(new ErrorEventArgs(Messages.NewNameEmptyError));
                }

                if (oldName != newName && !string.IsNullOrEmpty(newName))
                {
                    // Whether the old name is an existing file in the selected folder decides
                    // between a file rename and a folder rename; anything else is tried as a
                    // folder.
                    if (File.Exists(Path.Combine(this.SelectedFolderName, oldName)))
                    {
                        var filePath = new FileInfo(Path.Combine(this.SelectedFolderName, oldName));
                        if (this.RenameFile(filePath, oldName, newName))
                        {
                            // On success the edit ends: the edit index is cleared and Enter no
                            // longer posts the hidden button.
                            editGridItemIndex = -1;
                            if (this.Page != null)
                            {
                                this.Page.Form.DefaultButton = string.Empty;
                            }
                            OnItemRenamed(new FileSystemEventArgs(Path.Combine(this.SelectedFolderName, newName)));
                            // The folder-structure event carries the new name plus the localized
                            // rename message built from the old and new names.
                            OnFolderStructureChanged(new FolderStructureEventArgs(newName, string.Format(Messages.RenameSuccessfull_Message, oldName, newName)));
                        }
                        else
                        {
                            // On failure editGridItemIndex is kept, so the rebuilt grid puts the
                            // same row back into edit mode for another try.
                            base.ChildControlsCreated = false;
                        }

                    }
                    else
                    {
                        if (this.RenameFolder(new DirectoryInfo(this.SelectedFolderName), oldName, newName))
                        {
                            editGridItemIndex = -1;
                            if (this.Page != null)
                            {
                                this.Page.Form.DefaultButton = string.Empty;
                            }
                            OnItemRenamed(new FileSystemEventArgs(Path.Combine(this.SelectedFolderName, newName)));
                            OnFolderStructureChanged(new FolderStructureEventArgs(newName, string.Format(Messages.RenameSuccessfull_Message, oldName, newName)));
                        }
                        else
                        {
                            // rollback the edit item
                            base.ChildControlsCreated = false;
                        }
                    }
                }
                else
                {
                    // An unchanged or empty name just leaves edit mode and rebuilds the grid
                    // without touching the file system.
                    editGridItemIndex = -1;
                    if (this.Page != null)
                    {
                        this.Page.Form.DefaultButton = string.Empty;
                    }

                    base.ChildControlsCreated = false;
                }
            }
        }

        private void contextMenu_ItemClick(object sender, RadMenuEventArgs e)
        {
            // Proccess click event
            switch (e.Item.Value)
            {
                case "Rename":
                    // Rename
                    editGridItemIndex = Convert.ToInt32(this.contextMenuRow.Value);
                    this.container.FileGrid.EditIndexes.Clear();
                    this.container.FileGrid.EditIndexes.Add(editGridItemIndex);
                    this.container.FileGrid.Rebind();
                    if (this.Page != null)
                    {
                        // Makes Enter in the edit form post the hidden submit button, which
                        // performs the rename in Submit_Click.
                        this.Page.Form.DefaultButton = this.btnSubmit.UniqueID;
                    }
                    break;

                case "Delete":
                    List<FileSystemInfo> itemsToDelete = new List<FileSystemInfo>();
                    foreach (GridItem item in this.container.FileGrid.SelectedItems)
                    {
                        FileSystemInfo path = null;
                        // Each selected row's Name text is joined to the current folder; rows
                        // whose Icon text is "folder" are looked up as folders and all others as
                        // files.
                        var filePath = Path.Combine(SelectedFolderName, (item as GridDataItem)["Name"].Text);
                        if ((item as GridDataItem)["Icon"].Text.Equals("folder"))
                        {
                            path = manager.GetFolder(filePath);
                        }
                        else
                        {
                            path = manager.GetFile(filePath);
                        }

                        // Items the manager cannot find give null and are skipped, so only
                        // existing items are passed to DeleteItems.
                        if (path != null)
                        {
                            itemsToDelete.Add(path);
                        }
                    }

                    // Delete items
                    this.DeleteItems(itemsToDelete);
                    break;
                case "Copy":
                    // Copy to clipboard
                    var selectedItems = new ArrayList();
                    // The current folder goes first so the array matches the clipboard layout:
                    // source folder, then item names.
                    selectedItems.Add(SelectedFolderName);
                    foreach (GridDataItem item in this.container.FileGrid.SelectedItems)
                    {
                        selectedItems.Add(item["Name"].Text);
                    }
                    this.CopyToClipboard((string[])selectedItems.ToArray(typeof(string)));
                    break;
                case "Paste":
                    // Paste from clipboard
                    string targetFolder = GetTargetFolderByGridRowId(Convert.ToInt32(this.contextMenuRow.Value));
                    this.PasteClipboardItems(targetFolder);
                    break;
            }
        }
        private void FileGrid_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            // Stored so control state keeps the chosen page across postbacks; CreateChildControls
            // applies it on the next build.
            this.gridPageIndex = e.NewPageIndex;
        }

        private void FileGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            GridItem item = e.Item;

            // Only data rows are changed here; header, footer and pager items pass through
            // untouched.
            if (item.ItemType == GridItemType.AlternatingItem || item.ItemType == GridItemType.Item || e.Item.ItemType == GridItemType.SelectedItem)
            {
                if (e.Item.ItemIndex == this.editGridItemIndex)
                {
                    // A row that matches the edit index but was bound outside edit mode is
                    // switched to edit and the grid rebound; on that second bind IsInEditMode is
                    // true, so this does not repeat.
                    if (!e.Item.IsInEditMode)
                    {
                        e.Item.Edit = true;
                        this.container.FileGrid.Rebind();
                    }
                }

                var element = (GridDataItem)item;

                // In DefaultTemplate the Icon column is bound to Extension, so rows whose
                // extension text is "folder" are treated as folders throughout this method.
                bool isFolder = element["Icon"].Text.Equals("folder");

                System.Web.UI.WebControls.Image imgIcon = new System.Web.UI.WebControls.Image();
                string path = this.GetIcon(element["Icon"].Text);
                // Falls back to the "unknown" icon when no image file for that extension exists on
                // disk.
                if (File.Exists(this.Page.Server.MapPath(path)))
                {
                    imgIcon.ImageUrl = path;
                }
                else
                {
                    imgIcon.ImageUrl = this.GetIcon("unknown");
                }

                if (element.OwnerTableView.Columns.FindByUniqueNameSafe("Icon") != null)
                    element["Icon"].Controls.Add(imgIcon);
                if (element.OwnerTableView.Columns.FindByUniqueNameSafe("Size") != null)
                    element["Size"].Text = (isFolder) ? "&nbsp;" : element["Size"].Text + " KB";
                if (element.OwnerTableView.Columns.FindByUniqueNameSafe("Extension") != null)
                    element["Extension"].Text = (isFolder) ? "File Folder" : element["Icon"].Text + " File";
                if (element.OwnerTableView.Columns.FindByUniqueNameSafe("DownloadLink") != null && element["DownloadLink"].Controls.Count > 0)
                {
                    var link = element["DownloadLink"].Controls[0] as HyperLink;
                    if (link != null && !string.IsNullOrEmpty(this.selectedFolderName))
                    {
                        string selectedFolderPath = this.selectedFolderName;
                        // Builds an app-relative URL from the folder's disk path, e.g. app root
                        // "C:\\site" and folder "C:\\site\\files\\img" give "~/files/img/", while
                        // the app root itself gives "~/".
                        string appFolderPath = this.Page.Server.MapPath(this.Page.Request.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
                        if (selectedFolderPath != appFolderPath)
                        {
                            appFolderPath += Path.DirectorySeparatorChar;
                            selectedFolderPath = selectedFolderPath.Replace(appFolderPath, "~\\");
                        }
                        else
                        {
                            selectedFolderPath = "~\\";
                        }

                        selectedFolderPath = selectedFolderPath.Replace("\\", "/");

                        if (!selectedFolderPath.EndsWith("/")) { selectedFolderPath += "/"; }

                        // Folders never get a download link; files get one only if IsDownloadable
                        // allows it, otherwise the link is hidden.
                        if (!isFolder && this.IsDownloadable(selectedFolderPath + element["Name"].Text))
                        {
                            link.NavigateUrl = selectedFolderPath + element["Name"].Text;
                        }
                        else
                        {
                            link.Visible = false;
                        }
                    }
                }

                // Rows in edit mode keep the editable name field; only folders outside edit mode
                // get a clickable name.
                if (!item.IsInEditMode)
                {
                    if (isFolder)
                    {
                        element["Name"].Controls.Clear();

                        LinkButton lb = new LinkButton();
                        // This ID is what CreateChildControls looks for in __EVENTTARGET to rebind
                        // before the click is handled.
                        lb.ID = "btnOpenFolder";
                        lb.Text = element["Name"].Text;
                        lb.CommandName = "Open";
                        // The folder's full path comes from the bound row, so the data item must
                        // be a DataRowView or this cast throws.
                        lb.CommandArgument = ((DataRowView)item.DataItem)["FullName"].ToString();
                        lb.Command += new CommandEventHandler(OpenFolder);
                        element["Name"].Controls.Add(lb);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the file can be downloaded.
        /// </summary>
        protected virtual bool IsDownloadable(string filePath)
        {
            // Override to hide download links; it receives the app-relative URL, e.g.
            // "~/files/a.txt", and the default allows every file.
            return true;
        }

        /// <summary>
        /// Click event handler.
        /// </summary>
        private void OpenFolder(object sender, CommandEventArgs e)
        {
            // The field is set directly, so the setter's page reset does not run here;
            // OnSelectedFolderChanged resets the page after the handlers, and the rebuild lists
            // the new folder.
            this.selectedFolderName = e.CommandArgument.ToString();
            OnSelectedFolderChanged(new FileSystemEventArgs(e.CommandArgument.ToString()));
            this.RecreateChildControls();
        }

        /// <summary>
        /// Gets the target folder by grid row id.
        /// </summary>
        /// <param name="rowId">The row id.</param>
        private string GetTargetFolderByGridRowId(int rowId)
        {
            foreach (GridDataItem item in this.container.FileGrid.SelectedItems)
            {
                // Only a row that is both selected and a folder counts; RowIndex is compared with
                // the row number from the hidden field.
                if (item.RowIndex == rowId && item["Icon"].Text.Equals("folder"))
                {
                    return Path.Combine(this.selectedFolderName, item["Name"].Text);
                }
            }

            // With no matching folder row, paste targets the folder currently shown.
            return this.selectedFolderName;
        }

        /// <summary>
        /// Raises the SelectedFolderChanged event.
        /// </summary>
        /// <param name="e">An FileSystemEventArgs that contains the event data.</param>
        protected virtual void OnSelectedFolderChanged(FileSystemEventArgs e)
        {
            FileSystemEventHandler handler = (FileSystemEventHandler)this.Events[EventSelectedFolderChanged];
            if (handler != null)
            {
                handler(this, e);
            }
            // Runs after the handlers, so the grid of the new folder starts at page 0 on the next
            // rebuild.
            this.gridPageIndex = 0;
        }

        /// <summary>
        /// Raises the FolderStructureChanged event.
        /// </summary>
        /// <param name="e">An FolderStructureEventArgs that contains the event data.</param>
        protected virtual void OnFolderStructureChanged(FolderStructureEventArgs e)
        {
            EventHandler<FolderStructureEventArgs> handler = (EventHandler<FolderStructureEventArgs>)this.Events[EventFolderStructureChanged];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the CopiedToClipboard event.
        /// </summary>
        /// <param name="e">An ClipboardEventArgs that contains the event data.</param>
        protected virtual void OnCopyToClipboard(ClipboardEventArgs e)
        {
            EventHandler<ClipboardEventArgs> handler = (EventHandler<ClipboardEventArgs>)this.Events[EventCopyToClipboard];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the Error event.
        /// </summary>
        /// <param name="e">An ErrorEventArgs that contains the event data.</param>
        protected virtual void OnError(ErrorEventArgs e)
        {
            EventHandler<ErrorEventArgs> handler = (EventHandler<ErrorEventArgs>)this.Events[EventError];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the ItemRenamed event.
        /// </summary>
        /// <param name="e">An FileSystemEventArgs that contains the event data.</param>
        protected virtual void OnItemRenamed(FileSystemEventArgs e)
        {
            FileSystemEventHandler handler = (FileSystemEventHandler)this.Events[EventItemRenamed];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion


        /// <summary>
        /// Used when neither a Template nor an existing provider template file is available; it
        /// creates the "fileGrid" grid and "gridContextMenu" menu that FileGridContainer requires.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                var fileGrid = new RadGrid();
                fileGrid.ID = "fileGrid";
                fileGrid.BorderWidth = Unit.Pixel(0);
                fileGrid.EnableEmbeddedSkins = false;
                fileGrid.Skin = "SitefinityThumbnails";
                fileGrid.MasterTableView.GridLines = GridLines.None;
                // Edit forms are used for the inline rename; Name is the only column not marked
                // read-only, so it is the only field shown.
                fileGrid.MasterTableView.EditMode = GridEditMode.EditForms;
                fileGrid.AutoGenerateColumns = false;
                fileGrid.AllowSorting = true;
                // Numeric paging is on, and multi-row selection lets Delete and Copy act on
                // several items at once.
                fileGrid.AllowPaging = true;
                fileGrid.PagerStyle.Mode = GridPagerMode.NumericPages;
                fileGrid.AllowMultiRowSelection = true;
                fileGrid.AllowAutomaticUpdates = false;
                fileGrid.CellPadding = 3;
                fileGrid.ShowHeader = false;

                fileGrid.ClientSettings.Resizing.AllowColumnResize = true;
                fileGrid.ClientSettings.Resizing.AllowRowResize = false;
                fileGrid.ClientSettings.AllowColumnsReorder = false;
                fileGrid.ClientSettings.Selecting.AllowRowSelect = true;
                // The client event names must match functions in the registered client script; the
                // context menu event opens the menu for a row.
                fileGrid.ClientSettings.ClientEvents.OnRowContextMenu = "OnFilesListContextClick";
                fileGrid.ClientSettings.ClientEvents.OnRowCreated = "OnFilesListRowCreated";
                fileGrid.ClientSettings.Selecting.EnableDragToSelectRows = false;
                fileGrid.EnableEmbeddedScripts = true;

                // The Icon column binds the same Extension field as the type column; ItemDataBound
                // reads its text to tell folders apart and to pick the icon image.
                GridBoundColumn iconColumn = new GridBoundColumn();
                iconColumn.DataField = "Extension";
                iconColumn.UniqueName = "Icon";
                iconColumn.HeaderStyle.Width = Unit.Pixel(30);
                iconColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                iconColumn.ReadOnly = true;
                fileGrid.MasterTableView.Columns.Add(iconColumn);

                GridBoundColumn nameColumn = new GridBoundColumn();
                nameColumn.DataField = "Name";
                nameColumn.UniqueName = "Name";
                nameColumn.HeaderText = Messages.Column_Name;
                fileGrid.MasterTableView.Columns.Add(nameColumn);

                GridBoundColumn sizeColumn = new GridBoundColumn();
                sizeColumn.DataField = "Size";
                sizeColumn.UniqueName = "Size";
                sizeColumn.HeaderText = Messages.Column_Size;
                sizeColumn.HeaderStyle.Width = Unit.Pixel(60);
                sizeColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                sizeColumn.ReadOnly = true;
                fileGrid.MasterTableView.Columns.Add(sizeColumn);

                GridBoundColumn typeColumn = new GridBoundColumn();
                typeColumn.DataField = "Extension";
                typeColumn.UniqueName = "Extension";
                typeColumn.HeaderText = Messages.Column_Type;
                typeColumn.HeaderStyle.Width = Unit.Pixel(60);
                typeColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
                typeColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                typeColumn.ReadOnly = true;
                fileGrid.MasterTableView.Columns.Add(typeColumn);

                GridBoundColumn dateModifiedColumn = new GridBoundColumn();
                dateModifiedColumn.DataField = "DateModified";
                dateModifiedColumn.UniqueName = "DateModified";
                dateModifiedColumn.HeaderText = Messages.DateModified;
                // Dates show as, e.g., "Mon, 05 Jan 2009 14:30" through this format string.
                dateModifiedColumn.DataFormatString = "{0:ddd, dd MMM yyyy HH:mm}";
                dateModifiedColumn.HeaderStyle.Width = Unit.Pixel(130);
                dateModifiedColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
                dateModifiedColumn.ReadOnly = true;
                fileGrid.MasterTableView.Columns.Add(dateModifiedColumn);

                container.Controls.Add(fileGrid);

                // context menu
                var gridContextMenu = new RadContextMenu();
                gridContextMenu.ID = "gridContextMenu";
                container.Controls.Add(gridContextMenu);
            }
        }

        /// <summary>
        /// Holds the instantiated template and gives typed access to its parts by control ID, each
        /// looked up once and cached.
        /// </summary>
        private class FileGridContainer : GenericContainer<FilesGrid>
        {
            public FileGridContainer(FilesGrid owner)
                : base(owner)
            {
            }

            private RadGrid fileGrid;
            public RadGrid FileGrid
            {
                get
                {
                    if (this.fileGrid == null)
                        this.fileGrid = this.FindRequiredControl<RadGrid>("fileGrid");
                    return this.fileGrid;
                }
            }

            RadContextMenu gridContextMenu;
            public RadContextMenu GridContextMenu
            {
                get
                {
                    if (this.gridContextMenu == null)
                        this.gridContextMenu = this.FindRequiredControl<RadContextMenu>("gridContextMenu");
                    return this.gridContextMenu;
                }
            }

            private HtmlGenericControl faqSection;
            public HtmlGenericControl FaqSection
            {
                get
                {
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
        }

        /// <summary>
        /// Data source created in each CreateChildControls; NeedDataSource hands its ID to the
        /// grid.
        /// </summary>
        private FileSystemDataSource filesSource;
        /// <summary>
        /// Saved in control state slot 4; reset to 0 when the selected folder changes and updated
        /// when the grid page changes.
        /// </summary>
        private int gridPageIndex;

        /// <summary>
        /// Hidden submit button created in each CreateChildControls; its UniqueID is used as the
        /// form's default button while a row is being renamed.
        /// </summary>
        private Button btnSubmit;
    }
}
