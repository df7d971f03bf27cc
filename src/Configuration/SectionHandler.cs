/*
 * Maps the telerik/fileManager configuration section: the name of the default provider, the
 * impersonation element with its account and access rules, and the list of provider entries. Each
 * is read through the base section's indexer by its attribute or element name.
 */
namespace Telerik.FileManager.Configuration
{
    using System.Configuration;

    public class SectionHandler : ConfigurationSection
    {
        [ConfigurationProperty("defaultProvider")]
        [StringValidator]
        public string DefaultProvider
        {
            get
            {
                return (string)this["defaultProvider"];
            }
            set
            {
                this["defaultProvider"] = value;
            }
        }

        [ConfigurationProperty("impersonation")]
        public ImpersonationSettings Impersonation
        {
            get
            {
                return (ImpersonationSettings)this["impersonation"];
            }
        }
        

        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)this["providers"];
            }
        }
    }
}
