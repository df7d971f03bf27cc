/*
 * Carries the affected paths and a message for a clipboard event; the array is stored as passed,
 * not copied.
 */
namespace Telerik.FileManager
{
    using System;

    public class ClipboardEventArgs : EventArgs
    {
        private string[] items;
        private string message;

        public ClipboardEventArgs(string[] items, string message)
        {
            this.items = items;
            this.message = message;
        }

        public string[] Items
        {
            get { return this.items; }
        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
