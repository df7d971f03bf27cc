/*
 * Event data naming one folder and a message about it, both set once in the constructor and
 * read-only afterwards.
 */
namespace Telerik.FileManager
{
    using System;

    public class FolderStructureEventArgs : EventArgs
    {
        private string folderName;
        private string message;

        public FolderStructureEventArgs(string folderName, string message)
        {
            this.folderName = folderName;
            this.message = message;
        }

        public string FolderName
        {
            get { return this.folderName; }

        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
