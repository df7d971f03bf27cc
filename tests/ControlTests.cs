/*
 * Builds a Toolbar and a FoldersNavigation in memory, with no page or request behind them. It
 * checks that the toolbar creates child controls and reports the root path as its selected folder
 * when none was chosen, and that the navigation keeps a selection assigned before it has built
 * anything.
 */
using System;
using System.IO;
using Telerik.FileManager.WebControls;
using Xunit;

namespace Telerik.FileManager.Tests
{
    /// <summary>Jobs 4 and 9: the toolbar and the folder tree before a folder is selected.</summary>
    public class ControlTests
    {
        private readonly string root = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);

        [Fact]
        public void ToolbarWithNoFolderSelectedShowsTheRoot()
        {
            Toolbar toolbar = new Toolbar { RootFolderPath = root };

            Assert.NotEmpty(toolbar.Controls);
            Assert.Equal(root, toolbar.SelectedFolderName);
        }

        [Fact]
        public void FolderTreeTakesASelectionBeforeItIsBuilt()
        {
            FoldersNavigation navigation = new FoldersNavigation { SelectedFolderName = root };

            Assert.Equal(root, navigation.SelectedFolderName);
        }
    }
}
