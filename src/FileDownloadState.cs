/*
 * Flags enumeration that names the clear, locked and download states of a file.
 */
namespace Telerik.FileManager
{
    using System;

    [Flags]
    public enum FileDownloadState
    {
        fsClear = 1,
        fsDownloadBroken = 10,
        fsDownloadFinished = 0x12,
        fsDownloadInProgress = 6,
        fsLocked = 2
    }
}
