/*
 * Enumeration of the file manager's display modes: none, grid, or upload.
 */
namespace Telerik.FileManager
{
    public enum FileManagerMode
    {
        Grid = 1,
        None = 0,
        Upload = 2
    }
}
