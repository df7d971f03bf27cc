// Stand-in for the UI component library's client script resources: the scripts that the
// stand-in controls register through WebResource.axd.
using System.Web.UI;

[assembly: WebResource("Telerik.Web.UI.Scripts.Common.js", "text/javascript")]
[assembly: WebResource("Telerik.Web.UI.Scripts.Grid.js", "text/javascript")]
[assembly: WebResource("Telerik.Web.UI.Scripts.Controls.js", "text/javascript")]

namespace Telerik.Web.UI
{
    internal static class ScriptResources
    {
        /// <summary>
        /// Registers the common script and then the named one, once each per page.
        /// </summary>
        internal static void Register(Page page, string name)
        {
            page.ClientScript.RegisterClientScriptResource(typeof(ScriptResources), "Telerik.Web.UI.Scripts.Common.js");
            page.ClientScript.RegisterClientScriptResource(typeof(ScriptResources), "Telerik.Web.UI.Scripts." + name);
        }
    }
}
