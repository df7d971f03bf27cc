/*
 * Contract shared by file system entries: operations to copy, move, delete and rename, plus
 * read-only details such as name, extension, size, modification date, existence and parent folder.
 */
namespace Telerik.FileManager
{
    using System;

    public interface IFileSystemItem
    {
        void CopyTo(string sPath);
        void Delete(bool recursive);
        void MoveTo(string sPath);
        string Rename(string newName);

        System.DateTime DateModified { get; }
        bool Exists { get; }
        string Extension { get; }
        string FullName { get; }
        string Name { get; }
        FolderInformation Parent { get; }
        long Size { get; }
        string Type { get; }
    }
}
