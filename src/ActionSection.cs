/*
 * Reads a web configuration section whose "providers" child lists provider settings, and turns
 * each entry into a provider of the requested type through the standard ProvidersHelper.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Configuration;

namespace Cybevex.Action
{
    internal class ActionSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)base["providers"];
            }
        }

        /// <summary>
        /// Builds the providers that the named section lists; a missing section gives none.
        /// </summary>
        internal static ProviderCollection LoadProviders(string sectionName, Type providerType)
        {
            ProviderCollection providers = new ProviderCollection();
            // The cast expects the named section to be declared with this section type; an absent
            // section yields null and so an empty collection.
            ActionSection section = (ActionSection)WebConfigurationManager.GetSection(sectionName);
            if (section != null)
            {
                ProvidersHelper.InstantiateProviders(section.Providers, providers, providerType);
            }
            return providers;
        }
    }
}
