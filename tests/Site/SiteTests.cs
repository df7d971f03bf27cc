/*
 * Runs every fact against one shared Site from the "site" collection fixture, so all tests use the
 * same running server and copied folder. Each test works in its own subfolder, t4 to t12, creates
 * files there with Folder and drives the file manager through FileManagerPage or raw Browser
 * posts. It then checks the HTML, the file system or both. Nothing is cleaned up between tests, so
 * each one relies on its folder name being its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.FileManager.Tests.Site
{
    /// <summary>
    /// xUnit creates one Site for the classes marked [Collection("site")], passes it to their
    /// constructors and disposes it after the last test; tests in one collection do not run in
    /// parallel.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    /// <summary>Jobs 1 and 4 to 12 through the example site, as a browser posts them.</summary>
    [Collection("site")]
    public class SiteTests
    {
        private readonly Site site;

        public SiteTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Creates the folder with any missing parents and writes each file with 2000 'x'
        /// characters; a file of this size shows as "2 KB" in the grid.
        /// </summary>
        private string Folder(string relative, params string[] files)
        {
            string path = site.PathOf(relative);
            Directory.CreateDirectory(path);
            foreach (string file in files)
                File.WriteAllText(Path.Combine(path, file), new string('x', 2000));
            return path;
        }

        /// <summary>
        /// Signs in anew on each call, loads Default.aspx and posts the folder's full path to the
        /// tree, so the grid starts on that folder.
        /// </summary>
        private FileManagerPage Open(string folder, string user = "admin")
        {
            return new FileManagerPage(site.SignIn(user).Get("/Default.aspx")).Tree(folder);
        }

        [Fact]
        public void BrowseFoldersPagesAndBreadcrumbs()
        {
            string root = Folder("t4");
            Folder("t4/browse/sub");
            // Range(10, 11) gives f10.txt to f20.txt, eleven files. With the sub folder that makes
            // twelve rows: ten on the first page, two on the second.
            Folder("t4/browse", Enumerable.Range(10, 11).Select(i => "f" + i + ".txt").ToArray());
            FileManagerPage page = Open(root);

            Assert.Equal(new[] { "browse" }, page.Names);
            page.Click("browse");
            string[] sub = page.Rows[page.Row("sub")];
            string[] file = page.Rows.First(r => r[1].EndsWith(".txt"));
            // In a folder row the first and third cells are empty and the type cell reads "File
            // Folder".
            Assert.Equal(new[] { string.Empty, "sub", string.Empty, "File Folder" }, sub.Take(4));
            Assert.Equal(new[] { "2 KB", "txt File" }, file.Skip(2).Take(2));
            Assert.Equal(10, page.Names.Count);

            // The pager target is the __doPostBack target ending in fileGrid, and "Page|1" moves
            // to the second page.
            page.Browser.Post(Regex.Match(page.Browser.Html, @"__doPostBack\(&#39;([^&]+fileGrid)&#39;,&#39;Page\|1").Groups[1].Value, "Page|1");
            Assert.Equal(2, page.Names.Count);

            // Click posts the link whose text matches the pattern: first the "t4" link, then Up to
            // t4's parent, where t4 is listed.
            page.Click("t4");
            Assert.Equal(new[] { "browse" }, page.Names);
            page.Click("<strong>Up");
            Assert.Contains("t4", page.Names);
        }

        [Fact]
        public void NewFolderFromTheToolbar()
        {
            string root = Folder("t5");
            // The second click finds "New Folder" taken, so its folder is named "New Folder (1)".
            FileManagerPage page = Open(root).Click("<strong>Create New Folder").Click("<strong>Create New Folder");

            Assert.True(Directory.Exists(Path.Combine(root, "New Folder")));
            Assert.True(Directory.Exists(Path.Combine(root, "New Folder (1)")));
            Assert.Equal("Folder was created successfully", page.Message);
            Assert.Equal(new[] { "New Folder", "New Folder (1)" }, page.Names.OrderBy(n => n));
        }

        [Fact]
        public void UploadSavesNumberedFilesAndKeepsTheHistory()
        {
            string root = Folder("t6");
            FileManagerPage page = Open(root).Click("<strong>Select one or more files");
            string input = Regex.Match(page.Browser.Html, @"<input type=""file"" name=""([^""]+)""").Groups[1].Value;
            Assert.NotEmpty(input);

            // Each Upload post sends the file input, bytes and name. The second a.txt becomes "a
            // (1).txt" holding { 4 } and leaves the first file as it was. The third post sends no
            // file.
            page.Click("<strong[^>]*>Upload", input, new byte[] { 1, 2, 3 }, "a.txt");
            page.Click("<strong[^>]*>Upload", input, new byte[] { 4 }, "a.txt");
            page.Click("<strong[^>]*>Upload");

            Assert.Equal(new[] { "a (1).txt", "a.txt" }, Directory.GetFiles(root).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(root, "a (1).txt")));
            Assert.Contains("a (1).txt", page.Browser.Html);
            // After an upload the page shows the uploaded names without the grid; Back brings the
            // grid back.
            Assert.DoesNotContain("FilesGrid.Create", page.Browser.Html);
            page.Click("Back");
            Assert.Equal(new[] { "a (1).txt", "a.txt" }, page.Names.OrderBy(n => n));
        }

        [Fact]
        public void GridContextMenuRenamesCopiesPastesAndDeletes()
        {
            string root = Folder("t7", "a.txt", "b.txt");
            Folder("t7/d");
            Folder("t7/v1.0");
            FileManagerPage page = Open(root);

            // GridMenu takes the row the menu was opened on, then the selected rows; here both are
            // a.txt.
            page.GridMenu("Rename", page.Row("a.txt"), page.Row("a.txt"));
            // The rename box is the field whose name ends in $Name. Posting it empty gives the
            // warning and leaves a.txt as it was.
            string box = Regex.Match(page.Browser.Html, @"name=""([^""]+\$Name)""").Groups[1].Value;
            page.Browser.Post(null, null, box, string.Empty, "submit", string.Empty);
            Assert.Equal("You should enter some text in order to rename a file or folder", page.Message);
            Assert.True(File.Exists(Path.Combine(root, "a.txt")));
            page.GridMenu("Rename", page.Row("a.txt"), page.Row("a.txt"));
            // After the "already exists" message the next post renames to c.txt without opening
            // the menu again, so the box is still on the page.
            page.Browser.Post(null, null, box, "b.txt", "submit", string.Empty);
            Assert.Contains("already exists", page.Message);
            page.Browser.Post(null, null, box, "c.txt", "submit", string.Empty);
            Assert.Equal("The item \"a.txt\" was renamed successfully to \"c.txt\"", page.Message);
            // The new name is expected exactly as typed, "v2", with nothing kept after the dot in
            // "v1.0". The box name is read again from the new page.
            page.GridMenu("Rename", page.Row("v1.0"), page.Row("v1.0"));
            box = Regex.Match(page.Browser.Html, @"name=""([^""]+\$Name)""").Groups[1].Value;
            page.Browser.Post(null, null, box, "v2", "submit", string.Empty);
            Assert.Equal("The item \"v1.0\" was renamed successfully to \"v2\"", page.Message);

            page.GridMenu("Copy", page.Row("b.txt"), page.Row("b.txt"));
            // Pasting with folder d as the menu row puts the copy inside d.
            page.GridMenu("Paste", page.Row("d"), page.Row("d"));
            Assert.True(File.Exists(Path.Combine(root, "d", "b.txt")));
            // Pasting with file c.txt as the menu row and nothing selected puts the copy in the
            // current folder as "b (1).txt".
            page.GridMenu("Paste", page.Row("c.txt"));
            Assert.True(File.Exists(Path.Combine(root, "b (1).txt")));

            // Deleting c.txt and d together leaves b (1).txt, b.txt and v2, and the message ends
            // in " were deleted".
            page.GridMenu("Delete", page.Row("c.txt"), page.Row("c.txt"), page.Row("d"));
            Assert.Equal(new[] { "b (1).txt", "b.txt", "v2" }, Directory.GetFileSystemEntries(root).Select(Path.GetFileName).OrderBy(n => n));
            Assert.EndsWith(" were deleted", page.Message);
        }

        [Fact]
        public void ColumnsAndDownloadLinks()
        {
            string root = Folder("t8", "a.txt");
            FileManagerPage page = Open(root);
            Assert.Matches("href=\"[^\"]*t8/a.txt\">Download<", page.Browser.Html);
            // Default.aspx's grid has six cells a row and a Download link; the grid on
            // UrlEditor.aspx has two cells and no such link.
            Assert.Equal(6, page.Rows[0].Length);

            Browser editor = site.SignIn("admin").Get("/UrlEditor.aspx");
            Assert.Equal(2, new FileManagerPage(editor).Rows[0].Length);
            Assert.DoesNotContain(">Download<", editor.Html);
        }

        [Fact]
        public void FolderTreeSelectsChangesAndMovesFolders()
        {
            string root = Folder("t9");
            Folder("t9/one/inner");
            Folder("t9/two", "file.txt");
            FileManagerPage page = Open(root);
            Assert.Equal(root, page.SelectedNode);
            // Tree nodes carry full physical paths in data-value, and SelectedNode reads the node
            // marked rtSelected.
            Assert.Contains("data-value=\"" + Path.Combine(root, "one") + "\"", page.Browser.Html);

            page.Click("two");
            Assert.Equal(Path.Combine(root, "two"), page.SelectedNode);
            Assert.Equal(new[] { "file.txt" }, page.Names);

            // TreeMenu finds a command by the menu item's value, such as "NewFolder", "Copy" or
            // "Paste", and posts its index.
            page.TreeMenu("NewFolder", Path.Combine(root, "two"));
            Assert.True(Directory.Exists(Path.Combine(root, "two", "New Folder")));
            // TreeEdit posts "Edit|path|text" to the tree, renaming New Folder to three.
            page.TreeEdit(Path.Combine(root, "two", "New Folder"), "three");
            Assert.True(Directory.Exists(Path.Combine(root, "two", "three")));

            page.TreeMenu("Copy", Path.Combine(root, "two", "three"));
            page.TreeMenu("Paste", Path.Combine(root, "one"));
            Assert.True(Directory.Exists(Path.Combine(root, "one", "three")));
            page.TreeMenu("Delete", Path.Combine(root, "two", "three"));
            Assert.False(Directory.Exists(Path.Combine(root, "two", "three")));

            // Posting "source,target" drops inner on two, which moves the folder; afterwards the
            // target is the selected node.
            page.Tree(Path.Combine(root, "one", "inner") + "," + Path.Combine(root, "two"));
            Assert.True(Directory.Exists(Path.Combine(root, "two", "inner")));
            Assert.Equal(Path.Combine(root, "two"), page.SelectedNode);

            page.TreeMenu("UploadFile", Path.Combine(root, "one"));
            Assert.Contains("type=\"file\"", page.Browser.Html);

            // Root.aspx sets RootFolder in Page_Init to t9/one. The rooted tree lists
            // t9/one/three, pasted earlier, so it shows folders below the given root.
            File.WriteAllText(site.PathOf("Root.aspx"), @"<%@ Page Language=""C#"" %><script runat=""server"">
protected void Page_Init(object sender, EventArgs e) { tree.RootFolder = new System.IO.DirectoryInfo(Server.MapPath(""~/t9/one"")); }
</script><html><body><form runat=""server""><fm:FoldersNavigation ID=""tree"" runat=""server"" /></form></body></html>");
            Browser rooted = site.SignIn("admin").Get("/Root.aspx");
            Assert.Contains("data-value=\"" + Path.Combine(root, "one", "three") + "\"", rooted.Html);
        }

        [Fact]
        public void UrlEditorGivesTheChosenFilesVirtualPath()
        {
            string root = Folder("t10", "pic.png");
            Folder("t10/sub");
            Browser browser = site.SignIn("admin").Get("/UrlEditor.aspx");
            FileManagerPage page = new FileManagerPage(browser);

            // Setting ~/t10/pic.png opens t10 in the grid, with the folder sub listed before the
            // file.
            browser.Post(null, null, "valueBox", "~/t10/pic.png", "setValue", "Set value");
            Assert.Equal(new[] { "sub", "pic.png" }, page.Names);
            browser.Post(null, null, "readValue", "Read value");
            Assert.Contains(">(no file)<", browser.Html);
            // Read value gives "(no file)" with no selection and "~/t10/pic.png" when
            // SelectedIndexes names the pic.png row.
            browser.Post(null, null, "SelectedIndexes", page.Row("pic.png").ToString(), "readValue", "Read value");
            Assert.Contains(">~/t10/pic.png<", browser.Html);

            page.Click("sub");
            // Opening sub raises ValueChanged, which the page prints with the folder's physical
            // path.
            Assert.Contains("ValueChanged: " + Path.Combine(root, "sub"), browser.Html);
        }

        [Fact]
        public void FileSystemDataSourceListsAFolderInTheGridsOrder()
        {
            Folder("t11", "b.txt", "a.txt");
            Folder("t11/c");
            Browser browser = site.SignIn("admin").Get("/DataSources.aspx?folder=t11");
            // names reads the first cell of each plain <tr> row.
            Func<string[]> names = () => Regex.Matches(browser.Html, @"<tr>\s*<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

            // Whitespace is removed so the row is compared cell by cell: a.txt, 2, file, txt.
            Assert.Contains("<td>a.txt</td><td>2</td><td>file</td><td>txt</td>", Regex.Replace(browser.Html, @"\s+", string.Empty));
            Assert.Contains("~/t11/c", browser.Html);
            // The first Sort$Name gives a.txt, b.txt, c and the second reverses it to c, b.txt,
            // a.txt.
            browser.Post("filesView", "Sort$Name");
            Assert.Equal(new[] { "a.txt", "b.txt", "c" }, names());
            browser.Post("filesView", "Sort$Name");
            Assert.Equal(new[] { "c", "b.txt", "a.txt" }, names());
            // An unknown folder still gives 200, with no rows.
            browser = site.SignIn("admin").Get("/DataSources.aspx?folder=none");
            Assert.Equal(HttpStatusCode.OK, browser.Status);
            Assert.Empty(names());
        }

        [Fact]
        public void HierarchicalDataSourceServesOnlySignedInLocalUsers()
        {
            Folder("t12");
            // Signed in, the hierarchical listing includes t12.
            Assert.Contains(">t12<", site.SignIn("admin").Get("/DataSources.aspx").Html);

            // A browser that never signed in gets a 500 whose body names NotSupportedException.
            Browser anonymous = new Browser(site).Get("/DataSources.aspx");
            Assert.Equal(HttpStatusCode.InternalServerError, anonymous.Status);
            Assert.Contains("NotSupportedException", anonymous.Html);
        }
    }
}
