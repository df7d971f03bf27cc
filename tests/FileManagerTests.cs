/*
 * Exercises FileManager against a fresh temporary folder per test, created in the constructor and
 * deleted recursively in Dispose. The provider tests read named providers from the configuration
 * section. The remaining tests cover lookups, creation, deletion, moving, copying and renaming.
 * They pin the naming rule shared by those operations: a taken name gets " (n)" before its
 * extension, counting up from 1 past every taken number. Names that would leave the folder, or
 * clash on rename, must throw FileManagerException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telerik.FileManager;
using Telerik.FileManager.Configuration;
using Xunit;

namespace Telerik.FileManager.Tests
{
    /// <summary>Jobs 1 and 2: the provider from configuration and its file operations.</summary>
    public class FileManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder under the
        /// temp path and none see another's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "fm-" + Guid.NewGuid().ToString("N"));

        public FileManagerTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Recursive, so whatever a test leaves behind, nested or not, is removed with the
            // folder.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// With no text, the relative path becomes a folder; with text, it becomes a file holding
        /// that text, so a parent folder must be made first. Returns the full path either way.
        /// </summary>
        private string Make(string relative, string text = null)
        {
            string path = Path.Combine(root, relative);
            if (text == null)
                Directory.CreateDirectory(path);
            else
                File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ProvidersComeFromTheConfigurationSection()
        {
            // The parameterless constructor takes the section's default provider; the string names
            // one of the configured providers.
            FileManager byDefault = new FileManager();
            FileManager named = new FileManager("Second");

            Assert.IsType<DefaultProvider>(byDefault.Provider);
            Assert.Equal("DefaultProvider", byDefault.Provider.Name);
            Assert.Equal("~/Templates/FilesGrid.ascx", byDefault.Provider.CtrlPnlFileGridTemplate);
            Assert.Equal("~/Templates/Toolbar.ascx", byDefault.Provider.CtrlPnlToolbarTemplate);
            Assert.Equal("Second", named.Provider.Name);
            // The second provider sets no grid template, so the property stays null rather than
            // inheriting the default's value.
            Assert.Null(named.Provider.CtrlPnlFileGridTemplate);
            // An unknown name fails only when Provider is read, not at construction, and the
            // message has to carry the name.
            Exception error = Assert.ThrowsAny<Exception>(() => new FileManager("Missing").Provider);
            Assert.Contains("Missing", error.Message);
        }

        [Fact]
        public void GetFolderAndGetFileGiveNullWhenMissing()
        {
            FileManager manager = new FileManager();
            string file = Make("a.txt", "a");

            Assert.Equal(file, manager.GetFile(file).FullName);
            // The trim lets the check pass whether or not the returned FullName ends in a
            // separator.
            Assert.Equal(root, manager.GetFolder(root).FullName.TrimEnd(Path.DirectorySeparatorChar));
            // A missing path yields null rather than an exception.
            Assert.Null(manager.GetFile(Path.Combine(root, "none.txt")));
            Assert.Null(manager.GetFolder(Path.Combine(root, "none")));
        }

        [Fact]
        public void CreateNewFolderNumbersATakenName()
        {
            FileManager manager = new FileManager();

            Assert.True(manager.CreateNewFolder(root, "New Folder"));
            // Each repeat finds the name taken and numbers it: the second call makes "New Folder
            // (1)", the third "New Folder (2)".
            Assert.True(manager.CreateNewFolder(root, "New Folder"));
            Assert.True(manager.CreateNewFolder(root, "New Folder"));

            Assert.True(Directory.Exists(Path.Combine(root, "New Folder")));
            Assert.True(Directory.Exists(Path.Combine(root, "New Folder (1)")));
            Assert.True(Directory.Exists(Path.Combine(root, "New Folder (2)")));
            // A name that climbs out of the parent throws instead of returning false.
            Assert.Throws<FileManagerException>(() => manager.CreateNewFolder(root, "../outside"));
        }

        [Fact]
        public void DeletesFilesAndFolders()
        {
            FileManager manager = new FileManager();
            string folder = Make("docs");
            Make("docs/inner.txt", "x");
            string file = Make("a.txt", "a");
            string other = Make("b.txt", "b");
            string single = Make("single");

            // The list mixes a non-empty folder and a file, so deletion must handle both kinds and
            // recurse into the folder.
            manager.DeleteFileSystemObjects(new List<FileSystemInfo> { new DirectoryInfo(folder), new FileInfo(file) });
            Assert.True(manager.DeleteFile(new FileInfo(other)));
            Assert.True(manager.DeleteDirectory(new DirectoryInfo(single)));

            Assert.Empty(Directory.GetFileSystemEntries(root));
        }

        [Fact]
        public void MoveDirectoryTakesAFreeNameOrAFullPath()
        {
            FileManager manager = new FileManager();
            string source = Make("src/Docs");
            Make("src/Docs/a.txt", "a");
            Make("target/Docs");

            // The three-argument form moves into a parent folder under a name. "target/Docs"
            // already exists, so the folder lands as "Docs (1)" with its file inside.
            Assert.True(manager.MoveDirectory(source, Path.Combine(root, "target"), "Docs"));
            Assert.True(File.Exists(Path.Combine(root, "target", "Docs (1)", "a.txt")));
            // The two-argument form takes the full destination path and uses it as given.
            Assert.True(manager.MoveDirectory(Path.Combine(root, "target", "Docs (1)"), Path.Combine(root, "moved")));
            Assert.True(File.Exists(Path.Combine(root, "moved", "a.txt")));
        }

        [Fact]
        public void CopyFileSystemObjectCopiesToAFreeName()
        {
            FileManager manager = new FileManager();
            string folder = Make("docs");
            Make("docs/a.txt", "a");
            string file = Make("b.txt", "b");

            // Copying "docs" into the folder it already sits in takes the next free name, "docs
            // (1)", and copies its contents.
            Assert.True(manager.CopyFileSystemObject(folder, root, "docs"));
            // For a file, the number goes before the extension: "b.txt" becomes "b (1).txt".
            Assert.True(manager.CopyFileSystemObject(file, root, "b.txt"));
            // The name is free inside "docs", so the copy keeps "b.txt".
            Assert.True(manager.CopyFileSystemObject(file, folder, "b.txt"));
            // A missing source gives false rather than an exception.
            Assert.False(manager.CopyFileSystemObject(Path.Combine(root, "none"), root, "none"));

            Assert.Equal("a", File.ReadAllText(Path.Combine(root, "docs (1)", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(root, "b (1).txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "b.txt")));
        }

        [Fact]
        public void RenameRefusesATakenNameOrOneThatLeavesTheFolder()
        {
            FileManager manager = new FileManager();
            Make("a.txt", "a");
            Make("b.txt", "b");
            Make("one");
            Make("two");
            DirectoryInfo parent = new DirectoryInfo(root);

            Assert.True(manager.RenameFile(new FileInfo(Path.Combine(root, "a.txt")), "a.txt", "c.txt"));
            Assert.True(manager.RenameFolder(parent, "one", "three"));
            Assert.True(File.Exists(Path.Combine(root, "c.txt")));
            Assert.True(Directory.Exists(Path.Combine(root, "three")));

            // "b.txt" already exists, so renaming onto it throws instead of overwriting.
            Assert.Throws<FileManagerException>(() => manager.RenameFile(new FileInfo(Path.Combine(root, "c.txt")), "c.txt", "b.txt"));
            // A new name with a path part throws, whether it goes up with ".." or down into a
            // subfolder as at 358.
            Assert.Throws<FileManagerException>(() => manager.RenameFile(new FileInfo(Path.Combine(root, "c.txt")), "c.txt", "../c.txt"));
            Assert.Throws<FileManagerException>(() => manager.RenameFolder(parent, "three", "two"));
            Assert.Throws<FileManagerException>(() => manager.RenameFolder(parent, "three", "two/three"));
            // A file that does not exist gives false, not an exception.
            Assert.False(manager.RenameFile(new FileInfo(Path.Combine(root, "gone.txt")), "gone.txt", "d.txt"));
        }

        [Fact]
        public void NewNamesCountUpPastTakenOnes()
        {
            FileManager manager = new FileManager();
            Make("notes.txt", "n");
            Make("notes (1).txt", "n");
            Make("New Folder");

            // Both "notes.txt" and "notes (1).txt" are taken, so the count moves on to 2. The
            // result is a full path, not a bare name.
            Assert.Equal(Path.Combine(root, "notes (2).txt"), manager.GetNewFileName(root, "notes.txt"));
            Assert.Equal(Path.Combine(root, "free.txt"), manager.GetNewFileName(root, "free.txt"));
            Assert.Equal(Path.Combine(root, "New Folder (1)"), manager.GetNewFolderName(root, "New Folder"));
        }
    }
}
