/*
 * The client scripts that FilesGrid and FoldersNavigation register with RegisterClientScriptResource,
 * and the test assembly's access to the internal rule checks.
 */
using System.Runtime.CompilerServices;
using System.Web.UI;

[assembly: WebResource("Telerik.FileManager.Resources.FilesGridClientScripts.js", "text/javascript")]
[assembly: WebResource("Telerik.FileManager.Resources.FoldersNavigationClientScript.js", "text/javascript")]
[assembly: InternalsVisibleTo("Telerik.FileManager.Tests")]
