// Stand-in for the CMS host's ManagerBase<TProvider>: builds the configured provider of a module
// from its provider settings through the framework's ProvidersHelper.
namespace Telerik.Utilities
{
    using System;
    using System.Configuration;
    using System.Configuration.Provider;
    using System.Web.Configuration;

    public abstract class ManagerBase<TProvider> where TProvider : ProviderBase
    {
        private readonly string providerName;
        private TProvider provider;

        protected ManagerBase()
        {
        }

        protected ManagerBase(string providerName)
        {
            this.providerName = providerName;
        }

        protected abstract ProviderSettingsCollection ProvidersSettings { get; }

        public abstract string ModuleName { get; }

        public abstract string DefaultProvider { get; }

        /// <summary>
        /// The provider named in the constructor, or the default one, built on first use.
        /// </summary>
        public TProvider Provider
        {
            get
            {
                if (this.provider == null)
                {
                    string name = string.IsNullOrEmpty(this.providerName) ? this.DefaultProvider : this.providerName;
                    ProviderSettings settings = this.ProvidersSettings == null ? null : this.ProvidersSettings[name];
                    if (settings == null)
                    {
                        throw new ConfigurationErrorsException(string.Format(
                            "The provider '{0}' of the module '{1}' is not configured.", name, this.ModuleName));
                    }
                    this.provider = (TProvider)ProvidersHelper.InstantiateProvider(settings, typeof(TProvider));
                }
                return this.provider;
            }
        }
    }
}
