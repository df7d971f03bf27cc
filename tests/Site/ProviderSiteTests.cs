/*
 * Registers a second provider named "Second" with its own upload template and adds a page whose
 * Page_Load points a FilesUploader at the site root and then sets its ProviderName. The test
 * passes when that page's HTML contains the template's marker text, so the provider assigned after
 * init decides which upload template is rendered.
 */
using System.IO;
using Xunit;

namespace Telerik.FileManager.Tests.Site
{
    /// <summary>Job 1 through the site: a provider named after init brings its own template.</summary>
    public class ProviderSiteTests
    {
        [Fact]
        public void AProviderSetAfterInitBringsItsUploadTemplate()
        {
            using (Site site = new Site(folder =>
            {
                string config = Path.Combine(folder, "web.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace("</providers>",
                    "<add name=\"Second\" type=\"Telerik.FileManager.DefaultProvider, Telerik.FileManager\" ctrlPnlFileUploadTemplate=\"~/Templates/Upload.ascx\" /></providers>"));
                // Besides the marker text "Second's upload", which the final assertion looks for,
                // the template declares three link buttons by ID.
                File.WriteAllText(Path.Combine(folder, "Templates", "Upload.ascx"), @"<%@ Control Language=""C#"" %>Second's upload
<asp:LinkButton ID=""uploadButton"" runat=""server"" /><asp:LinkButton ID=""cancelUploadButton"" runat=""server"" /><asp:LinkButton ID=""cancelUploadButton1"" runat=""server"" />");
                // SelectedFolder is set before ProviderName, and both are set in Page_Load, after
                // init.
                File.WriteAllText(Path.Combine(folder, "Upload.aspx"), @"<%@ Page Language=""C#"" %><script runat=""server"">
protected void Page_Load(object sender, EventArgs e) { uploader.SelectedFolder = new System.IO.DirectoryInfo(Server.MapPath(""~/"")); uploader.ProviderName = ""Second""; }
</script><html><body><form runat=""server""><fm:FilesUploader ID=""uploader"" runat=""server"" /></form></body></html>");
            }))
            {
                Assert.Contains("Second's upload", site.SignIn("admin").Get("/Upload.aspx").Html);
            }
        }
    }
}
