/*
 * Tests the FileInformation and FolderInformation wrappers, and FileSystemDataSource with a
 * filter, against a temporary tree built per test. The tree holds a 2000-byte "a.txt" at the root
 * and "docs/deep/x.txt" below it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using Telerik.FileManager;
using Xunit;

namespace Telerik.FileManager.Tests
{
    /// <summary>
    /// Job 13: FileInformation and FolderInformation; job 11's filter. Run after the others: once
    /// a data source has run, Mono no longer finds the library's section in the tests'
    /// configuration file, so the other tests must have read it first.
    /// </summary>
    [Collection("alone")]
    public class FileSystemItemTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "fm-" + Guid.NewGuid().ToString("N"));

        public FileSystemItemTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "docs", "deep"));
            File.WriteAllText(Path.Combine(root, "docs", "deep", "x.txt"), "x");
            // A 2000-character ASCII string writes 2000 bytes, which is the Size checked at 418.
            File.WriteAllText(Path.Combine(root, "a.txt"), new string('a', 2000));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void FolderListsItsEntries()
        {
            FolderInformation folder = new FolderInformation(root);

            Assert.Equal(new[] { "docs" }, folder.GetFolders().Select(f => f.Name));
            Assert.Equal(new[] { "a.txt" }, folder.GetFiles().Select(f => f.Name));
            // Folders come before files in the combined listing.
            Assert.Equal(new[] { "docs", "a.txt" }, folder.GetAllEntries().Select(f => f.Name));
            FileInformation file = folder.GetFiles()[0];
            Assert.Equal(2000, file.Size);
            // Unlike the stub's GetExtension, this Extension has no leading dot.
            Assert.Equal("txt", file.Extension);
            Assert.Equal(root, file.Parent.FullName);
            // xUnit's Assert.Throws needs the exact type, so a missing path must throw Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(() => new FolderInformation(Path.Combine(root, "none")));
            Assert.Throws<Exception>(() => new FileInformation(Path.Combine(root, "none.txt")));
        }

        [Fact]
        public void FileSystemDataSourceKeepsTheEntriesItsFilterMatches()
        {
            FileSystemDataSource source = new FileSystemDataSource { FullName = root };
            // The parameter's value fills "{0}" in the filter expression, giving "Type = 'file'".
            // The root's folder "docs" drops out and only "a.txt" stays.
            source.FilterParameters.Add("type", "file");
            FileSystemDataSourceView view = (FileSystemDataSourceView)((IDataSource)source).GetView(string.Empty);
            view.FilterExpression = "Type = '{0}'";
            string[] names = null;

            // The view returns its rows to a callback as a DataView; the names are collected there
            // before the assertion.
            view.Select(DataSourceSelectArguments.Empty, rows => names = ((DataView)rows).Cast<DataRowView>().Select(r => (string)r["Name"]).ToArray());

            Assert.Equal(new[] { "a.txt" }, names);
        }

        [Fact]
        public void CopyMoveRenameAndDeleteAFile()
        {
            FileInformation file = new FileInformation(Path.Combine(root, "a.txt"));

            file.CopyTo(Path.Combine(root, "b.txt"));
            // Rename returns the new full path.
            Assert.Equal(Path.Combine(root, "c.txt"), file.Rename("c.txt"));
            new FileInformation(Path.Combine(root, "c.txt")).MoveTo(Path.Combine(root, "docs", "c.txt"));
            new FileInformation(Path.Combine(root, "b.txt")).Delete(false);

            // "a.txt" became "c.txt" and moved into "docs", and the copy "b.txt" was deleted, so
            // only "docs" is left at the root.
            Assert.Equal(new[] { "docs" }, Directory.GetFileSystemEntries(root).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(root, "docs", "c.txt")));
            // Unlike FileManager, these wrappers throw ArgumentException for a name that goes up
            // or down a level.
            Assert.Throws<ArgumentException>(() => new FileInformation(Path.Combine(root, "docs", "c.txt")).Rename("../c.txt"));
            Assert.Throws<ArgumentException>(() => new FileInformation(Path.Combine(root, "docs", "c.txt")).Rename("deep/c.txt"));
        }

        [Fact]
        public void CopyMoveRenameAndDeleteAFolder()
        {
            FolderInformation docs = new FolderInformation(Path.Combine(root, "docs"));

            // The copy is recursive: the nested "deep/x.txt" arrives with its content.
            docs.CopyTo(Path.Combine(root, "copy"));
            Assert.Equal("x", File.ReadAllText(Path.Combine(root, "copy", "deep", "x.txt")));
            Assert.Equal(Path.Combine(root, "renamed"), new FolderInformation(Path.Combine(root, "copy")).Rename("renamed"));
            new FolderInformation(Path.Combine(root, "renamed")).MoveTo(Path.Combine(root, "docs", "moved"));
            Assert.True(File.Exists(Path.Combine(root, "docs", "moved", "deep", "x.txt")));
            Assert.Throws<ArgumentException>(() => docs.Rename("../out"));
            Assert.Throws<ArgumentException>(() => docs.Rename(".."));

            // true allows deleting the folder although it still holds "deep" and "moved".
            docs.Delete(true);
            Assert.False(Directory.Exists(Path.Combine(root, "docs")));
        }
    }
}
