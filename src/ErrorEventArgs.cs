/*
 * Event data holding a single error message, fixed when the object is constructed.
 */
namespace Telerik.FileManager
{
    using System;

    public class ErrorEventArgs : EventArgs
    {
        private string errorMessage;

        public ErrorEventArgs(string errorMessage)
        {
            this.errorMessage = errorMessage;
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
        }
    }
}
