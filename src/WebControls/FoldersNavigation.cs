/*
 * Shows the folders under a root folder as a tree and lets the user select, create, rename,
 * delete, copy, paste, move and upload into folders. CreateChildControls builds the tree from a
 * template and expands only the branch that leads to the selected folder. It uses a stack of
 * ancestor folders, which LoadNodes pops one level at a time. The selected folder, provider name
 * and clipboard are kept in control state across postbacks. User actions come back as tree events,
 * context menu clicks, or a click on a hidden link button that reads a hidden field. The handlers
 * call FileManager, raise this control's events and set ChildControlsCreated to false, so the tree
 * is rebuilt around the new selection before OnPreRender registers the client script with the
 * current client IDs.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Telerik.FileManager.Resources;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using Telerik.Cms.Web.UI;

namespace Telerik.FileManager.WebControls
{
	[ToolboxData("<{0}:FoldersNavigation runat=\"server\"></{0}:FoldersNavigation>")]
	public class FoldersNavigation : System.Web.UI.WebControls.CompositeControl
	{
        #region Private and Protected Members
		/// <summary>
		/// Keys into the control's Events list; each static object only serves as a unique identity
		/// for one event.
		/// </summary>
		private static readonly object EventSelectedFolderChanged = new object();
        private static readonly object EventFolderStructureChanged = new object();
        private static readonly object EventCopyToClipboard = new object();
        private static readonly object EventFileUpload = new object();
        private static readonly object EventError = new object();
        private static readonly object EventItemRenamed = new object();

		/// <summary>
		/// Kept in control state; when empty at build time, CreateChildControls replaces it with
		/// the default provider name.
		/// </summary>
		private string providerName;
		/// <summary>
		/// Reused across rebuilds only while its provider's name still equals providerName.
		/// </summary>
		private FileManager manager;
        
		private ITemplate template;
		/// <summary>
		/// Null until CreateChildControls runs; the tree and context menu are reached through it.
		/// </summary>
		private DefaultContainer container;
		/// <summary>
		/// Full physical path of the selected folder, kept in control state. When empty,
		/// SelectedFolderName falls back to the root folder.
		/// </summary>
		private string selectedFolderName;
        /// <summary>
        /// Element 0 is the source folder and each later element is an item name inside it, as
        /// built by the Copy menu action. Only the property setter and LoadControlState assign it.
        /// </summary>
        private string[] clipBoard = new string[0];
        /// <summary>
        /// Read by the context menu and rename handlers; the client fills it before posting back.
        /// </summary>
        private HtmlInputHidden contextMenuRow;

        /// <summary>
        /// Hidden input element which will be true when postback occurs from popups
        /// </summary>
        private HtmlInputHidden isPostbackInProgress;
		/// <summary>
		/// Path of the node whose rename failed. LoadNodes selects that node again and OnPreRender
		/// asks the client to restart editing it.
		/// </summary>
		private string problemNodeEdit;
		/// <summary>
		/// Filled by the client before the hidden button posts. It holds either one folder path or
		/// "source,target" for a drag and drop.
		/// </summary>
		private HtmlInputHidden selectedNode;
		/// <summary>
		/// Hidden button the client clicks to post back; submit_Command handles its Command.
		/// </summary>
		private LinkButton submitButton;
		/// <summary>
		/// Ancestors of the selected folder, with the child of the root on top, so each LoadNodes
		/// level pops the next folder on the path.
		/// </summary>
		private Stack<DirectoryInfo> route; 
        #endregion

        #region Properties

        [System.ComponentModel.Category("Data")]
        public string ProviderName
        {
            get
            {
                return this.providerName;
            }
            set
            {
                this.providerName = value;
                // A new provider needs a new FileManager and tree, so the next EnsureChildControls
                // rebuilds them.
                this.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Example for the setter: with an application path of C:\site\, the folder C:\site\files
        /// becomes "C:\site\files\", then "~/files\", then "~/files/".
        /// </summary>
        public DirectoryInfo RootFolder
        {
            get{ return new DirectoryInfo(this.RootFolderPath);}
            // RootFolderPath holds a virtual path, so the folder is stored as its path under the
            // application.
            set { this.RootFolderPath = (value.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).Replace(HostingEnvironment.ApplicationPhysicalPath, "~/").Replace('\\', '/'); }
        }

        [System.ComponentModel.Category("Behavior")]
        public string RootFolderPath
        {
            // Returns a physical path, while the setter takes a virtual path, as the RootFolder
            // setter shows.
            get 
            {
                object val = this.ViewState["RootFolderPath"];
                if (val != null)
                {
                    // The trailing separator is trimmed so that RootFolder.FullName compares equal
                    // to the FullName reached by walking Parent in CreateChildControls.
                    return HostingEnvironment.MapPath((string)val).TrimEnd(Path.DirectorySeparatorChar);
                }
                else
                {
                    // With nothing stored, the root is the web application's own folder.
                    return HostingEnvironment.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
                }
            }
            set { this.ViewState["RootFolderPath"] = value; }
        }

        /// <summary>
        /// The getter goes through SelectedFolderName, so it yields the root when nothing is
        /// selected. The setter stores the path without the existence check done by
        /// SelectedFolderName.
        /// </summary>
        public DirectoryInfo SelectedFolder
        {
                    get { return new DirectoryInfo(this.SelectedFolderName); }
                    set
                    {
                        this.selectedFolderName = value.FullName;
                        this.ChildControlsCreated = false;
                    }

        }

        /// <summary>
        /// Assigning this does not rebuild anything. The Paste menu item only reads the length when
        /// FillContextMenu runs at pre-render.
        /// </summary>
        public string[] ClipboardItems
        {
            get { return this.clipBoard; }
            set
            {
                this.clipBoard = value;
            }
        }
        
        public string SelectedFolderName
        {
            get
            {
                // An empty selection means the root folder, so callers always get a path.
                if (!string.IsNullOrEmpty(this.selectedFolderName))
                    return this.selectedFolderName;
                else
                    return this.RootFolderPath;
            }
            set
            {
                // A path that does not exist is ignored silently and keeps the previous selection.
                if (Directory.Exists(value))
                {
                    this.selectedFolderName = value;
                    // Before the child controls exist there is no tree; it is built with the
                    // selection.
                    if (this.container != null)
                        this.SelectNodeByValue(this.selectedFolderName);
                    this.ChildControlsCreated = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// When left null, CreateChildControls uses the provider's ascx template if the file
        /// exists, otherwise DefaultTemplate.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
		[System.ComponentModel.DefaultValue(typeof(ITemplate), "")]
		[TemplateContainer(typeof(FoldersNavigation))]
		[System.ComponentModel.Description("Folders Navigation template")]
		[System.ComponentModel.Browsable(false)]
		public virtual ITemplate FoldersNavigationTemplate
		{
			get
			{
				return this.template;
			}
			set
			{
				this.template = value;
			}
		}

		#region Events

		/// <summary>
		/// Handlers for every event are stored in the inherited Events list under the static keys,
		/// and the protected On methods near the end raise them.
		/// </summary>
		[System.ComponentModel.Category("Action")]
		public event FileSystemEventHandler SelectedFolderChanged
		{
			add{this.Events.AddHandler(EventSelectedFolderChanged, value);}
			remove{this.Events.RemoveHandler(EventSelectedFolderChanged, value);}
		}

		/// <summary>
		/// When user renames, creates new folder, or deletes folder
		/// </summary>
		[System.ComponentModel.Category("Action")]
		public event EventHandler<FolderStructureEventArgs> FolderStructureChanged
		{
			add { this.Events.AddHandler(EventFolderStructureChanged, value); }
			remove { this.Events.RemoveHandler(EventFolderStructureChanged, value); }
		}

		/// <summary>
		/// Raised when selected items are copied.
		/// </summary>
		[System.ComponentModel.Category("Action")]
		public event EventHandler<ClipboardEventArgs> CopiedToClipboard
        {
            add { this.Events.AddHandler(EventCopyToClipboard, value); }
            remove { this.Events.RemoveHandler(EventCopyToClipboard, value); }
        }

        /// <summary>
        /// Raised when the user click "Upload"
        /// </summary>
		[System.ComponentModel.Category("Action")]
        public event EventHandler<EventArgs> FileUpload
        {
            add { this.Events.AddHandler(EventFileUpload, value); }
            remove { this.Events.RemoveHandler(EventFileUpload, value); }
        }

        /// <summary>
        /// Raised when an error occurs.
        /// </summary>
		[System.ComponentModel.Category("Action")]
        public event EventHandler<ErrorEventArgs> Error
        {
            add { this.Events.AddHandler(EventError, value); }
            remove { this.Events.RemoveHandler(EventError, value); }
        }

		/// <summary>
		/// Raised when item (folder) renamed
		/// </summary>
		[System.ComponentModel.Category("Action")]
		public event FileSystemEventHandler ItemRenamed
		{
			add { this.Events.AddHandler(EventItemRenamed, value); }
			remove { this.Events.RemoveHandler(EventItemRenamed, value); }
		}
		#endregion 

		#region Overrides
		/// <summary>
		/// Without this registration SaveControlState and LoadControlState never run, and the
		/// selection, provider and clipboard would be lost on each postback.
		/// </summary>
		protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }            
        }

        /// <summary>
        /// The order of these three values must match the indices read in LoadControlState.
        /// </summary>
        protected override object SaveControlState()
        {
            return new object[]{this.selectedFolderName ,
                this.providerName, 
                this.clipBoard};
        }

        protected override void LoadControlState(object savedState)
        {
            // Expects the three-element array written by SaveControlState: folder, provider,
            // clipboard.
            object[] state = (object[])savedState;
            this.selectedFolderName=(string)state[0];
            this.providerName = (string)state[1];
            this.clipBoard = (string[])state[2];
        }


        /// <summary>
        /// The framework ensures child controls before pre-render, so a rebuild requested by an
        /// event handler has already happened and these client IDs belong to the current tree.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (this.Page != null)
			{
                // Register Client Script for OnClick, OnOpen and OnBlur handlers of the TreeView's context menu
                this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.FileManager.Resources.FoldersNavigationClientScript.js");
                // Argument order is tree, this control, context menu (empty when there is none),
                // selected-node field, submit button and postback flag field. The fixed key
                // "create" registers it once per page.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "create",
                   string.Format("FoldersNavigation.Create('{0}', '{1}','{2}','{3}', '{4}', '{5}');",
                                 this.container.FoldersTree.ClientID,
                                 this.ClientID,
                                 this.container.ContextMenu == null ? string.Empty : this.container.ContextMenu.ClientID,
                                 this.selectedNode.ClientID,
                                 this.submitButton.ClientID,
                                 this.isPostbackInProgress.ClientID), true);

                // Only set after a failed rename, so the client reopens the editor on the node
                // that LoadNodes selected.
                if (!string.IsNullOrEmpty(problemNodeEdit))
                {
                    string script = "foldersNavigation.StartNodeEdit()";
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "EditNodeScript", script, true);
                }

				// Rebuilt on every pre-render, so the Paste item follows the clipboard as it
				// stands after this request's handlers.
				FillContextMenu();
			}
		}
		#endregion

		protected override void CreateChildControls()
		{
			// Rebuilding can happen several times in one request, because handlers reset
			// ChildControlsCreated, so old children must be dropped first.
			this.Controls.Clear();
			if (string.IsNullOrEmpty(this.providerName))
			{
				this.providerName = FileManager.DefaultProviderName;
			}
			// A new FileManager is created only on the first build or after the provider changed.
			if (this.manager == null || this.manager.Provider.Name != this.providerName)
				this.manager = new FileManager(this.providerName);
			
			this.container = new DefaultContainer(this);

            // In the Control Panel, use ascx template if it exists, 
            // otherwise (for example in Content Editor) use default template; either is chosen
            // on every build, so that it follows the provider
            ITemplate template = this.template;
            if (template == null)
            {
                if (this.Page != null)
                {
                    string templateLocation = this.manager.Provider.CtrlPnlFolderNavigationTemplate;
                    // The provider's template path is mapped to disk and used only when that file
                    // exists.
                    if (File.Exists(this.Page.MapPath(templateLocation)))
                    {
                        template = Page.LoadTemplate(templateLocation);
                    }
                }
                if (template == null)
                {
                    template = new DefaultTemplate();
                }
            }
            // The template must supply controls with the IDs "foldersTree" and
            // "foldersContextMenu", which DefaultContainer looks up.
            template.InstantiateIn(this.container);

			if (this.container.FoldersTree != null)
			{
				// Server handlers: expanding loads children on demand, editing renames the folder,
				// and clicking changes the selection.
				this.container.FoldersTree.NodeExpand += new RadTreeViewEventHandler(this.OnNodeExpand);
				// These strings name client-side functions, which run before a click or drop posts
				// back.
				this.container.FoldersTree.OnClientNodeClicking = "TreeViewBeforeClickHandler";
				this.container.FoldersTree.OnClientNodeDropping = "TreeViewBeforeDropHandler";
				this.container.FoldersTree.NodeEdit += new RadTreeViewEditEventHandler(this.OnNodeRename);
                this.container.FoldersTree.OnClientContextMenuShowing = "OnFoldersTreeOpenContextMenu";
				this.container.FoldersTree.NodeClick += new RadTreeViewEventHandler(this.FoldersTree_NodeClick);
				// Each node's Value is a full physical path, and every handler passes that path on
				// to FileManager.
				RadTreeNode rootNode = new RadTreeNode();
				rootNode.Text = this.RootFolder.Name;
				rootNode.Value = this.RootFolder.FullName;
				rootNode.ImageUrl = "~/Sitefinity/Admin/Themes/Default/Skins/Filemanager/Sitefinity/Img/FolderClosed.gif";
				rootNode.ExpandedImageUrl = "~/Sitefinity/Admin/Themes/Default/Skins/Filemanager/Sitefinity/Img/FolderOpen.gif";
				rootNode.Expanded = true;
				this.container.FoldersTree.Nodes.Add(rootNode);
				// Example: with root C:\site and selection C:\site\a\b\c, the loop pushes c, b, a,
				// so a is on top for the first LoadNodes level.
				this.route = new Stack<DirectoryInfo>();
				// With no selection the stack stays empty, so only the first level under the root
				// is listed.
				if (!string.IsNullOrEmpty(this.selectedFolderName))
				{
					DirectoryInfo dir = new DirectoryInfo(this.selectedFolderName);
					while (dir != null && dir.FullName != this.RootFolder.FullName)
					{
						this.route.Push(dir);
						dir = dir.Parent;
					}
				}
				this.LoadNodes(rootNode);
			}

			this.container.ContextMenu.ItemClick += new RadMenuEventHandler(this.treeContextMenu_ItemClick);
			this.container.ContextMenu.OnClientItemClicking = "OnFoldersTreeContextClick";
			this.container.ContextMenu.OnClientHidden = "OnFoldersTreeContextBlur";
			this.Controls.Add(this.container);

			// These controls have no explicit IDs, so creating them in the same order on every
			// build keeps their generated IDs, and so their posted values, stable across
			// postbacks.
			this.selectedNode = new HtmlInputHidden();
			this.Controls.Add(this.selectedNode);
			this.submitButton = new LinkButton();
            
			// Kept invisible; it exists only so client script can trigger a postback carrying the
			// selectedNode value.
			this.submitButton.Style.Add(HtmlTextWriterStyle.Display, "none");
			this.submitButton.Command += new CommandEventHandler(this.submit_Command);
			this.Controls.Add(this.submitButton);

            contextMenuRow = new HtmlInputHidden();
            contextMenuRow.ID = "contextMenuRow";
            this.Controls.Add(this.contextMenuRow);

            isPostbackInProgress = new HtmlInputHidden();
            isPostbackInProgress.ID = "postbackInProgress";
            // Starts at "false" on every build; the client changes it when a popup posts back.
            isPostbackInProgress.Value = "false";
            this.Controls.Add(this.isPostbackInProgress);

		}

		/// <summary>
		/// Replaces the children of the given node with the folders that FileManager returns for
		/// its path. Only the child that matches the next route entry is expanded and loaded
		/// recursively. The other children that have subfolders load later through OnNodeExpand.
		/// </summary>
		private void LoadNodes(RadTreeNode root)
		{
			root.Nodes.Clear();
			DirectoryInfo nextDir = null;
			// One entry is consumed per level whether or not a child matches it. Calls from
			// OnNodeExpand pop whatever this build's route still holds.
			if (route.Count > 0)
			{
				nextDir = route.Pop();
			}
			foreach (DirectoryInfo dir in manager.GetFolder(root.Value).GetDirectories())
			{
				int subFoldersCount = dir.GetDirectories().Length;
				RadTreeNode node = new RadTreeNode();
				node.Text = dir.Name;
				node.Value = dir.FullName;
				node.ImageUrl = "~/Sitefinity/Admin/Themes/Default/Skins/Filemanager/Sitefinity/Img/FolderClosed.gif";
				node.ExpandedImageUrl = "~/Sitefinity/Admin/Themes/Default/Skins/Filemanager/Sitefinity/Img/FolderOpen.gif";
				// Exact, case-sensitive comparison of full paths.
				if (nextDir != null && nextDir.FullName == dir.FullName)
				{
					// A folder on the route is expanded only if it has subfolders, so a leaf
					// selection stops the recursion there.
					if (dir.GetDirectories().Length > 0)
					{
						node.Expanded = true;
						this.LoadNodes(node);
					}
					// Example: the selection C:\site\a\b is marked on the b node, which is reached
					// while the route is at b.
					if (dir.FullName == this.selectedFolderName)
					{
						node.Selected = true;
					}
				}
				else
				{
					if (subFoldersCount > 0)
					{
						// Children of this node are requested from the server when it is expanded,
						// which runs OnNodeExpand.
						node.ExpandMode = TreeNodeExpandMode.ServerSideCallBack;
					}
				}
				// Reselects the node whose rename failed, so the edit script started in
				// OnPreRender acts on it.
				if (node.Value == problemNodeEdit)
				{
					node.Selected = true;
				}
				root.Nodes.Add(node);
			}
		}

		/// <summary>
		/// Moves the tree selection to the node with the given path, resets the closed-folder image
		/// on the previous node, and loads the new node's children.
		/// </summary>
		public void SelectNodeByValue(string nodeValue)
		{
            if (this.container.FoldersTree.SelectedNode != null && nodeValue != this.container.FoldersTree.SelectedNode.Value)
            {
                this.container.FoldersTree.SelectedNode.ImageUrl = "~/Sitefinity/Admin/Themes/Default/Skins/Filemanager/Sitefinity/Img/FolderClosed.gif";
                this.container.FoldersTree.SelectedNode.Selected = false;
            }
			DirectoryInfo relevantDir = new DirectoryInfo(nodeValue);
            
			// A path not present in the loaded tree leaves no node selected, because the previous
			// node was already deselected.
			RadTreeNode realRelevantNode = this.container.FoldersTree.FindNodeByValue(nodeValue);
			if (realRelevantNode != null)
			{
				realRelevantNode.Selected = true;
				realRelevantNode.ImageUrl = "~/Sitefinity/Admin/Themes/Default/Skins/Filemanager/Sitefinity/Img/FolderOpen.gif";
				// Its children are loaded here on the server, so expanding no longer needs a
				// callback.
				realRelevantNode.ExpandMode = TreeNodeExpandMode.ClientSide;
				realRelevantNode.Expanded = true;
				this.LoadNodes(realRelevantNode);				
			}
		}

		#region ContextMenu Methods

		/// <summary>
		/// Rebuilds the menu on every pre-render. The five fixed items each post back with a Value
		/// matched by the switch in treeContextMenu_ItemClick, and their text comes from the
		/// resource strings.
		/// </summary>
		private void FillContextMenu()
		{
			if (this.container.ContextMenu != null)
			{
				this.container.ContextMenu.Items.Clear();
				RadMenuItem item;
                string[] itemsToBeCreated = new string[5] {"NewFolder",
                                                           "Rename",
                                                           "Delete",
                                                           "Copy",
                                                           "UploadFile"
                                                           };
                
                foreach (string itemToBeCreated in itemsToBeCreated)
                {
                    item = new RadMenuItem(Messages.ResourceManager.GetString(itemToBeCreated));
                    item.Attributes.Add("CommandName", itemToBeCreated);
                    item.Value = itemToBeCreated;
                    item.PostBack = true;
                    this.container.ContextMenu.Items.Add(item);
                }
				
                {
                    // Paste appears only when the clipboard holds a source folder plus at least
                    // one item name, which is the same minimum that PasteClipboardItems requires.
                    if (this.ClipboardItems.Length > 1)
                    {
                        string itemToBeCreated = "Paste";
                        item = new RadMenuItem(Messages.ResourceManager.GetString(itemToBeCreated));
                        item.Value = itemToBeCreated;
                        item.PostBack = true;
                        this.container.ContextMenu.Items.Add(item);
                    }
                }
			}
		}

		/// <summary>
		/// Node values are physical paths, so the target folder is just the node's Value.
		/// </summary>
		private string GetTargetFolderByTreeNode(RadTreeNode target)
		{
            return target.Value;
		}
		#endregion

		#region Folder Navigation Methods

		/// <summary>
		/// Reports failures through the Error event instead of throwing.
		/// </summary>
		private void NewFolder(string parentFolder)
		{
			try
			{
				// The free name is asked for before creation, so that the selection can point to
				// the new folder.
				string newFolderName = this.manager.GetNewFolderName(parentFolder, Messages.NewFolder);
				manager.CreateNewFolder(parentFolder, Messages.NewFolder);
                //Dispatches SelectedFolderChanged, FolderStructureChanged
                this.selectedFolderName = newFolderName;
                // Raises FolderStructureChanged with the parent folder first, then
                // SelectedFolderChanged with the new folder.
                OnFolderStructureChanged(new FolderStructureEventArgs(parentFolder, Messages.NewFolderCreated_Message));
                OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                this.ChildControlsCreated = false;
            }
            catch (Exception exc)
            {
                OnError(new ErrorEventArgs(exc.Message));
            }
        }

        /// <summary>
        /// After deleting, the parent folder becomes the selection. SelectedFolderChanged is raised
        /// here before FolderStructureChanged, which is the reverse of NewFolder.
        /// </summary>
        private void DeleteFolder(string folder)
        {
            try
            {
                DirectoryInfo dirToDelete = new DirectoryInfo(folder);
                if (dirToDelete != null)
                {
                    string rootFullPath = dirToDelete.Parent.FullName;
                    manager.DeleteDirectory(dirToDelete);
                    this.selectedFolderName = rootFullPath;
                    //Dispatches SelectedFolderChanged, FolderStructureChanged
                    OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                    this.ChildControlsCreated = false;
                    OnFolderStructureChanged(new FolderStructureEventArgs(rootFullPath, string.Format(Telerik.FileManager.Resources.Messages.DeleteSuccessfull_Message, dirToDelete)));
                }
            }
            catch (Exception exc)
            {
                OnError(new ErrorEventArgs(exc.Message));
            }
        }

        /// <summary>
        /// Returns true only when FileManager reports success, and then points the selection at
        /// parent plus new name. The caller raises the events.
        /// </summary>
        private bool RenameFolder(DirectoryInfo parentDir, string oldName, string newName)
        {
            try
            {
                if (manager.RenameFolder(parentDir, oldName, newName))
                {
                    this.selectedFolderName = Path.Combine(parentDir.FullName, newName);
                    return true;
                }
            }
            catch (Exception exc)
            {
                OnError(new ErrorEventArgs(exc.Message));                
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the source and target are the same folder, when the source already
        /// sits directly in the target, or when the target lies inside the source.
        /// </summary>
        private void MoveFolder(string sourceFolder, string targetFolder) 
        {
            DirectoryInfo sourceDir = new DirectoryInfo(sourceFolder);
            DirectoryInfo targetDir = new DirectoryInfo(targetFolder);
            if (sourceDir == null || targetDir == null || string.Equals(sourceDir.FullName.TrimEnd(Path.DirectorySeparatorChar), targetDir.FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return;
            if (sourceDir.Parent != null && string.Equals(sourceDir.Parent.FullName.TrimEnd(Path.DirectorySeparatorChar), targetDir.FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return;
            // The separators stop false matches. Example: source C:\a and target C:\a\b gives
            // "C:\a\b\" starting with "C:\a\", so the move is blocked. Target C:\ab gives
            // "C:\ab\", which is allowed.
            if ((targetFolder + Path.DirectorySeparatorChar).StartsWith(sourceFolder + Path.DirectorySeparatorChar))
                return;
            try
            {
                if (manager.MoveDirectory(sourceFolder, targetFolder, sourceDir.Name))
                {
                    // The change is reported on the source's old parent, and the selection moves
                    // to the target.
                    OnFolderStructureChanged(new FolderStructureEventArgs(sourceDir.Parent.FullName, string.Format(Messages.FolderMoved_Message, sourceDir.Name, targetDir.Name)));
                    this.selectedFolderName = targetFolder;
                    OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                    this.ChildControlsCreated = false;
                }
            }
            catch (Exception exc)
            {
                OnError(new ErrorEventArgs(exc.Message));
            }
        }

        /// <summary>
        /// Only raises CopiedToClipboard with the items. ClipboardItems is not set here, so a
        /// handler must assign it for Paste to appear.
        /// </summary>
        private void CopyToClipboard(string[] items)
        {
            // Element 0 is the source folder, so only the names after it go into the message.
            // Example: ["C:\site", "docs"] gives "docs" with the singular message.
            string[] itemsForMessage = new string[items.Length - 1];
            for (int i = 0; i < items.Length - 1; i++)
            {
                itemsForMessage[i] = items[i + 1];
            }
            if (itemsForMessage.Length == 1)
            {
                OnCopyToClipboard(new ClipboardEventArgs(items, string.Format(Messages.Copy_Message, string.Join(", ", itemsForMessage))));
            }
            else
            {
                OnCopyToClipboard(new ClipboardEventArgs(items, string.Format(Messages.CopyPlural_Message, string.Join(", ", itemsForMessage))));
            }
        }

        /// <summary>
        /// Copies every named item from the source folder (element 0) into the target, then selects
        /// the target.
        /// </summary>
        private bool PasteClipboardItems(string targetFolder)
        {
            if (this.ClipboardItems == null || this.ClipboardItems.Length < 2)
                return false;
            string sourceFolder = this.ClipboardItems[0];
            try
            {
                // If a copy throws, items copied before it stay in the target, Error is raised and
                // false is returned.
                string[] itemsForMessage = new string[this.ClipboardItems.Length - 1];
                for (int i = 1; i < this.ClipboardItems.Length; i++)
                {
                    string itemName = this.ClipboardItems[i];
                    string sourcePath = Path.Combine(sourceFolder, itemName);
                    manager.CopyFileSystemObject(sourcePath, targetFolder, itemName);
                    if (i != 0)
                    {
                        itemsForMessage[i - 1] = itemName;
                    }
                }
                if (itemsForMessage.Length == 1)
                {
                    // The event carries the selection as it was before the paste, because
                    // selectedFolderName is only changed afterwards.
                    OnFolderStructureChanged(new FolderStructureEventArgs(this.selectedFolderName, string.Format(Messages.Paste_Message, string.Join(", ", itemsForMessage), targetFolder)));
                }
                else
                {
                    OnFolderStructureChanged(new FolderStructureEventArgs(this.selectedFolderName, string.Format(Messages.PastePlural_Message, string.Join(", ", itemsForMessage), targetFolder)));
                }
                // Dispatches SelectedFolderChanged      
                this.selectedFolderName = targetFolder;
                OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                this.ChildControlsCreated = false;
                return true;
            }
            catch (Exception exc)
            {
                OnError(new ErrorEventArgs(exc.Message));
            }
            return false;
        }
        #endregion

		#region Widget Events
		private void submit_Command(object sender, CommandEventArgs e)
		{
			// A drop posts "source,target"; a click posts the folder, whose name may hold a comma.
			if (selectedNode.Value.IndexOf(',') > -1 && !Directory.Exists(selectedNode.Value))
			{
				// Example: "C:\site\a,C:\site\b" is not an existing folder, so folder a is moved
				// into b. "C:\site\x,y" exists as a folder, so it is treated as a click.
				string[] parts = selectedNode.Value.Split(',');
				string source = parts[0];
				string target = parts[1];
				MoveFolder(source, target);
			}
			else
			{
				// A click posted through the hidden button selects that folder and rebuilds the
				// tree around it.
				selectedFolderName = selectedNode.Value;
                //Dispatches SelectedFolderChanged
                OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                this.ChildControlsCreated = false;
            }
        }

        private void FoldersTree_NodeClick(object o, RadTreeNodeEventArgs e)
        {
            // The node's Value is the folder's full path.
            this.selectedFolderName = e.Node.Value;
            // Dispatches SelectedFolderChanged
            OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Called by the callback for nodes marked ServerSideCallBack; it fills in only that node's
        /// children.
        /// </summary>
        private void OnNodeExpand(object o, RadTreeNodeEventArgs e)
        {
            this.LoadNodes(e.Node);
		}

		private void OnNodeRename(object o, RadTreeNodeEditEventArgs e)
		{
            //If the user has renamed the node by dbl-clicking it,
            //it must be set as the selected node in the tree
            if (e.Node != null)
            {
                if (e.Node.TreeView.SelectedNodes != null)
                    e.Node.TreeView.SelectedNodes.Clear();
                e.Node.Selected = true;
            }

            // The right-clicked row takes priority, for a rename started from the menu; otherwise
            // the edited node's own value is used.
            string renamedNodeValue = string.Empty;
            if (!string.IsNullOrEmpty(this.contextMenuRow.Value))
            {
                renamedNodeValue = this.contextMenuRow.Value;
            }
            else if(e.Node!=null)
            {
                renamedNodeValue = e.Node.Value;
            }
            
			// The parent is read before renaming so that the structure event still names the
			// folder that contains both the old and new names.
			string parentFolder = Directory.GetParent(renamedNodeValue).FullName;
            // If it is not possible to rename a folder (for example the name is already taken) exception will be raised
            // and the node will not be renamed
            bool wasRenamed = RenameFolder(Directory.GetParent(renamedNodeValue), renamedNodeValue, e.Text);
            if (wasRenamed)
            {
                //Dispatches ItemRenamed, SelectedFolderChanged
                OnItemRenamed(new FileSystemEventArgs(this.selectedFolderName));
                OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                OnFolderStructureChanged(new FolderStructureEventArgs(parentFolder, string.Format(Telerik.FileManager.Resources.Messages.RenameSuccessfull_Message, renamedNodeValue, e.Text)));
                // Clears the failed-edit marker, so the edit script is not registered again.
                problemNodeEdit = string.Empty;
                this.ChildControlsCreated = false;
            }
            else
            {
                if (e.Node != null)
                {
                    // Remembered so the rebuilt tree reselects this node and the client reopens
                    // the editor.
                    problemNodeEdit = e.Node.Value;
                    this.ChildControlsCreated = false;
                }
            }
		}

		private void treeContextMenu_ItemClick(object sender, RadMenuEventArgs e)
		{
            //Hidden input that contains the path to the node that was right-clicked
            string contextMenuRowValue = this.contextMenuRow.Value;
            // Matches the Value set in FillContextMenu. An item without a case here does nothing
            // on the server.
            switch (e.Item.Value)
            {
                case "Delete":
                    DeleteFolder(contextMenuRowValue);
                    break;
                case "Copy":
                    // Builds the [parent folder, name] layout that PasteClipboardItems expects.
                    DirectoryInfo dir = new DirectoryInfo(contextMenuRowValue);
                    string[] items = new string[] {  Directory.GetParent(contextMenuRowValue).FullName, 
                                                     dir.Name };
                    CopyToClipboard(items);
                    break;
                case "NewFolder":
                    NewFolder(contextMenuRowValue);
                    break;
                case "UploadFile":
                    // Selects the right-clicked folder first, so FileUpload handlers see it in
                    // SelectedFolderName.
                    if (this.selectedFolderName != contextMenuRowValue)
                    {
                        this.selectedFolderName = contextMenuRowValue;
                        //Dispatches SelectedFolderChanged
                        OnSelectedFolderChanged(new FileSystemEventArgs(this.selectedFolderName));
                        this.ChildControlsCreated = false;
                    }
                    OnFileUpload(EventArgs.Empty);
                    break;
                case "Paste":
                    // The paste target is the path of the right-clicked node as found in the
                    // current tree.
                    string targetFolder = GetTargetFolderByTreeNode(container.FoldersTree.FindNodeByValue(contextMenuRowValue));
                    PasteClipboardItems(targetFolder);
                    break;
            }
		}
        #endregion

        #region  Event Handlers
		/// <summary>
		/// Each On method looks up its delegate in Events by key and invokes it only when a handler
		/// is attached.
		/// </summary>
		protected virtual void OnSelectedFolderChanged(FileSystemEventArgs e)
		{
			FileSystemEventHandler evnt = (FileSystemEventHandler)this.Events[FoldersNavigation.EventSelectedFolderChanged];
			if (evnt != null)
				evnt(this, e);
		}

		protected virtual void OnFolderStructureChanged(FolderStructureEventArgs e)
		{
			EventHandler<FolderStructureEventArgs> evnt = (EventHandler<FolderStructureEventArgs>)this.Events[FoldersNavigation.EventFolderStructureChanged];
			if (evnt != null)
				evnt(this, e);
		}

        /// <summary>
        /// Raises the FileUpload event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFileUpload(EventArgs e)
        {
            EventHandler<EventArgs> evnt = (EventHandler<EventArgs>)this.Events[FoldersNavigation.EventFileUpload];
            if (evnt != null)
                evnt(this, e);
        }

        /// <summary>
        /// All folder actions send caught exception messages here. With no handler attached, those
        /// errors are dropped without a trace.
        /// </summary>
        protected virtual void OnError(ErrorEventArgs e)
        {
            EventHandler<ErrorEventArgs> evnt = (EventHandler<ErrorEventArgs>)this.Events[FoldersNavigation.EventError];
            if (evnt != null)
                evnt(this, e);
        }

        protected virtual void OnCopyToClipboard(ClipboardEventArgs e)
        {
            EventHandler<ClipboardEventArgs> evnt = (EventHandler<ClipboardEventArgs>)this.Events[FoldersNavigation.EventCopyToClipboard];
            if (evnt != null)
                evnt(this, e);
        }

        protected virtual void OnItemRenamed(FileSystemEventArgs e)
        {
            FileSystemEventHandler evnt = (FileSystemEventHandler)this.Events[FoldersNavigation.EventItemRenamed];
            if (evnt != null)
                evnt(this, e);
        }
        #endregion
        /// <summary>This generic container represents a strongly typed access to the template.</summary>
		private class DefaultContainer : GenericContainer<FoldersNavigation>
		{
			#region Construction
			/// <summary>Initializes a new instance of the <see cref="DefaultContainer">DefaultContainer</see> class.</summary>
			public DefaultContainer(FoldersNavigation owner)
				: base(owner)
			{ }
			#endregion

			#region Properties
			/// <summary>
			/// Looked up by ID in the instantiated template on first use, then cached for this
			/// container.
			/// </summary>
			private RadTreeView foldersTree;
            public RadTreeView FoldersTree
			{
				get
				{
					if (this.foldersTree == null)
                        this.foldersTree = this.FindRequiredControl<RadTreeView>("foldersTree");
					return this.foldersTree;
				}
			}

			/// <summary>
			/// Found by the ID "foldersContextMenu", which the template must use.
			/// </summary>
			private RadContextMenu contextMenu;
            public RadContextMenu ContextMenu
			{
				get
				{
					if (this.contextMenu == null)
                        this.contextMenu = this.FindRequiredControl<RadContextMenu>("foldersContextMenu");
					return this.contextMenu;
				}
			}

			private Control foldersTreeHolder;
			public Control FoldersTreeHolder
			{
				get
				{
					if (this.foldersTreeHolder == null)
                       this.foldersTreeHolder = (RadMenu)this.FindRequiredControl<Control>("foldersTreeHolder");
					return this.foldersTreeHolder;	
				}
			}
			#endregion
        }

        /// <summary>
        /// The default control template of the FoldersNavigation.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            #region ITemplate Members

            /// <summary>
            /// Creates the two controls with the IDs DefaultContainer looks up. Drag and drop gives
            /// the "source,target" postbacks, node editing raises NodeEdit, and SingleExpandPath
            /// keeps one branch open at a time.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                RadTreeView tree = new RadTreeView();
                tree.ID = "foldersTree";
                tree.EnableDragAndDrop = true;
                tree.AllowNodeEditing = true;
                tree.SingleExpandPath = true;
                tree.EnableDragAndDropBetweenNodes = true;
                container.Controls.Add(tree);

                RadContextMenu menu = new RadContextMenu();
				menu.ID = "foldersContextMenu";
                container.Controls.Add(menu);
            }

            #endregion
        }
    }
}
