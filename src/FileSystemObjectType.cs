/*
 * Byte-sized enumeration telling whether a file system entry is a file, a folder, or unknown.
 */
namespace Telerik.FileManager
{
    public enum FileSystemObjectType : byte
    {
        File = 2,
        Folder = 1,
        Unknown = 0
    }
}
