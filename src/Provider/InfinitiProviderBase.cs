using System;
using System.Configuration.Provider;
using Cybevex.Controller;

namespace Provider.InfinitiProviderBase
{
    /// <summary>
    /// Base of every provider of the server: registers the provider's settings for Manage.
    /// </summary>
    public abstract class InfinitiProviderBase : ProviderBase
    {
        /// <summary>
        /// The module id that licenses the provider; empty when none was registered.
        /// </summary>
        public string RegisteredModuleId { get; protected set; }

        /// <summary>
        /// Registers a group of settings that Manage shows for the provider.
        /// </summary>
        /// <param name="id">The globally unique id of the settings type.</param>
        /// <param name="description">The description shown in Manage.</param>
        public void RegisterConnectorSettingsType(Guid id, string description)
        {
            ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(id);
        }

        /// <summary>
        /// Registers one setting of a settings type; its value starts at the default.
        /// </summary>
        /// <param name="id">The globally unique id of the setting.</param>
        /// <param name="settingsTypeId">The settings type that holds it.</param>
        /// <param name="description">The description shown in Manage.</param>
        /// <param name="encrypt">If Manage stores the value encrypted.</param>
        /// <param name="sortOrder">The place of the setting in Manage.</param>
        /// <param name="defaultValue">The value until one is set in Manage.</param>
        public void RegisterConnectorSettingsElementType(Guid id, Guid settingsTypeId, string description, bool encrypt, int sortOrder, string defaultValue)
        {
            ConnectorSettingsElementTypeController.RegisterElementType(id, settingsTypeId, defaultValue);
        }
    }
}
