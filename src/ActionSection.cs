using System;
using System.Configuration;

namespace Cybevex.Action
{
    /// <summary>
    /// Config section whose providers element lists the action providers to load.
    /// </summary>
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
    }
}
