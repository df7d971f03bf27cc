/*
 * Exception type for file manager failures; the parameterless constructor supplies a default
 * message.
 */
namespace Telerik.FileManager
{
    using System;

    public class FileManagerException : Exception
    {
        public FileManagerException()
            : this("File manager excepton")
        {
        }

        public FileManagerException(string message)
            : base(message)
        {
        }
    }
}
