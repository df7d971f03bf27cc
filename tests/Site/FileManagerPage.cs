using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Telerik.FileManager.Tests.Site
{
    /// <summary>
    /// The file manager on a page, driven with the fields that its client scripts fill, found from
    /// the page's own FilesGrid.Create and FoldersNavigation.Create calls.
    /// </summary>
    public sealed class FileManagerPage
    {
        public FileManagerPage(Browser browser)
        {
            Browser = browser;
        }

        public Browser Browser { get; private set; }

        private string[] Create(string name)
        {
            Match match = Regex.Match(Browser.Html, name + @"\.Create\(([^)]*)\)");
            return match.Groups[1].Value.Split(',').Select(a => a.Trim().Trim('\'')).ToArray();
        }

        /// <summary>The grid's rows: the cells' texts, the name second.</summary>
        public List<string[]> Rows
        {
            get
            {
                string grid = Create("FilesGrid")[2];
                return Regex.Matches(Browser.Html, "<tr id=\"" + grid + @"_r\d+""[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                    .Select(row => Regex.Matches(row.Groups[1].Value, @"<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                        .Select(cell => WebUtility.HtmlDecode(Regex.Replace(cell.Groups[1].Value, "<[^>]+>", string.Empty)).Trim()).ToArray())
                    .ToList();
            }
        }

        public List<string> Names
        {
            get { return Rows.Select(r => r[1]).ToList(); }
        }

        public int Row(string name)
        {
            int row = Names.IndexOf(name);
            if (row < 0)
                throw new InvalidOperationException(name + " is not in the grid: " + string.Join(", ", Names));
            return row;
        }

        /// <summary>The toolbar's message, or its error.</summary>
        public string Message
        {
            get
            {
                Match match = Regex.Match(Browser.Html, @"<div[^>]*class=""(message|error)""[^>]*>([^<]*)</div>");
                return WebUtility.HtmlDecode(match.Groups[2].Value).Trim();
            }
        }

        /// <summary>The tree's selected folder.</summary>
        public string SelectedNode
        {
            get
            {
                Match match = Regex.Match(Browser.Html, @"data-value=""([^""]*)""(?:(?!</li>).)*?rtSelected", RegexOptions.Singleline);
                return WebUtility.HtmlDecode(match.Groups[1].Value);
            }
        }

        /// <summary>Clicks a folder of the tree, as TreeViewBeforeClickHandler posts it; "a,b" drops a on b.</summary>
        public FileManagerPage Tree(string value)
        {
            string[] ids = Create("FoldersNavigation");
            Browser.Post(Target(ids[4]), null, ids[3].Replace('_', '$'), value);
            return this;
        }

        /// <summary>A command of the grid's context menu, opened on a row, with rows selected.</summary>
        public FileManagerPage GridMenu(string command, int row, params int[] selected)
        {
            string[] ids = Create("FilesGrid");
            Browser.Post(MenuTarget(ids[1]), MenuIndex(ids[1], command), ids[0].Replace('_', '$') + "$contextMenuRow", row.ToString(),
                "SelectedIndexes", string.Join(",", selected));
            return this;
        }

        /// <summary>A command of the tree's context menu, opened on a folder.</summary>
        public FileManagerPage TreeMenu(string command, string folder)
        {
            string[] ids = Create("FoldersNavigation");
            Browser.Post(MenuTarget(ids[2]), MenuIndex(ids[2], command), ids[1].Replace('_', '$') + "$contextMenuRow", folder);
            return this;
        }

        /// <summary>Renames a folder of the tree by editing its node, opened from the context menu.</summary>
        public FileManagerPage TreeEdit(string folder, string text)
        {
            string[] ids = Create("FoldersNavigation");
            string tree = Regex.Match(Browser.Html, "\"" + ids[0] + @""", \{uid:""([^""]+)""").Groups[1].Value;
            Browser.Post(tree, "Edit|" + folder + "|" + text, ids[1].Replace('_', '$') + "$contextMenuRow", folder);
            return this;
        }

        /// <summary>Posts the link or button whose text the pattern matches.</summary>
        public FileManagerPage Click(string textPattern, params object[] fields)
        {
            Browser.Post(Browser.Target(textPattern), null, fields);
            return this;
        }

        private string Target(string clientId)
        {
            return Regex.Match(Browser.Html, "id=\"" + clientId + @"""[^>]*__doPostBack\(&#39;([^&]+)&#39;").Groups[1].Value;
        }

        private string MenuTarget(string clientId)
        {
            return Regex.Match(Browser.Html, "\"" + clientId + @""", \{uid:""([^""]+)""").Groups[1].Value;
        }

        private string MenuIndex(string clientId, string command)
        {
            string items = Regex.Match(Browser.Html, "name=\"" + Regex.Escape(MenuTarget(clientId)) + @"\$items"" value=""([^""]*)""").Groups[1].Value;
            List<string> values = items.Split('|').Select(i => i.Split(',')).Select(i => i.Length > 1 ? Uri.UnescapeDataString(i[1]) : null).ToList();
            return values.IndexOf(command).ToString();
        }
    }
}
