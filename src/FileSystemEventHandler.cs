/*
 * Delegate type for events that pass a FileSystemEventArgs, such as the toolbar's folder change.
 */
namespace Telerik.FileManager
{
    public delegate void FileSystemEventHandler(object source, FileSystemEventArgs e);
}
