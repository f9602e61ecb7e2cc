using System;
using System.Collections.Generic;
using Cybevex.Model;

namespace Cybevex.Controller
{
    /// <summary>
    /// Keeps the provider settings that Manage sets, in memory.
    /// </summary>
    public static class ConnectorSettingsElementTypeController
    {
        private static Dictionary<Guid, ConnectorSettingsElementTypeCollection> m_Types = new Dictionary<Guid, ConnectorSettingsElementTypeCollection>();

        /// <summary>
        /// Registers a setting of a settings type with its default value; a second registration of
        /// the same id keeps the first.
        /// </summary>
        public static void RegisterElementType(Guid id, Guid settingsTypeId, string defaultValue)
        {
            ConnectorSettingsElementTypeCollection elements = GetConnectorSettingsElementTypes(settingsTypeId);
            lock (elements)
            {
                if (!elements.ContainsKey(id))
                {
                    elements.Add(id, new ConnectorSettingsElementType { ElementValue = defaultValue });
                }
            }
        }

        /// <summary>
        /// Returns the settings registered for a settings type, the same objects each time, so a
        /// value set on one stays.
        /// </summary>
        public static ConnectorSettingsElementTypeCollection GetConnectorSettingsElementTypes(Guid settingsTypeId)
        {
            lock (m_Types)
            {
                ConnectorSettingsElementTypeCollection elements;
                if (!m_Types.TryGetValue(settingsTypeId, out elements))
                {
                    elements = new ConnectorSettingsElementTypeCollection();
                    m_Types.Add(settingsTypeId, elements);
                }
                return elements;
            }
        }
    }
}
