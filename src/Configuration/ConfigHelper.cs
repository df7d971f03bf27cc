/*
 * Reads the telerik/fileManager section once, on first use of the class, and returns that same
 * object to every caller.
 */
namespace Telerik.FileManager.Configuration
{
    using System.Configuration;

    public class ConfigHelper
    {
        private static SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/fileManager");
        public static SectionHandler Handler
        {
            get
            {
                return handler;
            }
        }
    }
}
