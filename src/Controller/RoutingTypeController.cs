using System;
using System.Collections.Generic;
using Cybevex.Model;

namespace Cybevex.Controller
{
    /// <summary>
    /// Keeps the action types that the providers register, in memory.
    /// </summary>
    public static class RoutingTypeController
    {
        private static Dictionary<Guid, RoutingType> m_Types = new Dictionary<Guid, RoutingType>();

        /// <summary>
        /// Registers an action type; a second registration of the same id keeps the first.
        /// </summary>
        public static void RegisterType(Guid id, string description, ProviderType providerType, bool runForAllProjects, bool supportsRun, bool supportsUI, bool hidden, string moduleId)
        {
            lock (m_Types)
            {
                if (!m_Types.ContainsKey(id))
                {
                    m_Types.Add(id, new RoutingType { RoutingTypeId = id, Description = description, ProviderType = providerType, RunForAllProjects = runForAllProjects, SupportsRun = supportsRun, SupportsUI = supportsUI, ModuleId = moduleId });
                }
            }
        }

        /// <summary>
        /// Returns the registered action type, or null when no provider registered it.
        /// </summary>
        public static RoutingType GetRoutingType(Guid id)
        {
            lock (m_Types)
            {
                RoutingType type;
                m_Types.TryGetValue(id, out type);
                return type;
            }
        }
    }

    /// <summary>
    /// Keeps the attributes (inputs) that the action types register, in memory.
    /// </summary>
    public static class RoutingElementTypeController
    {
        private static Dictionary<Guid, string> m_Attributes = new Dictionary<Guid, string>();

        /// <summary>
        /// Registers an attribute of an action type; a second registration of the same id keeps the first.
        /// </summary>
        public static void RegisterTypeAttribute(Guid routingId, Guid id, string description, int elementLimit, bool required, bool allowTranslation)
        {
            lock (m_Attributes)
            {
                if (!m_Attributes.ContainsKey(id))
                {
                    m_Attributes.Add(id, description);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the outputs that the action types register, in memory.
    /// </summary>
    public static class ActionOutputController
    {
        private static Dictionary<Guid, string> m_Outputs = new Dictionary<Guid, string>();

        /// <summary>
        /// Registers an output of an action type; a second registration of the same id keeps the first.
        /// </summary>
        public static void RegisterActionOutput(Guid routingId, Guid id, string description)
        {
            lock (m_Outputs)
            {
                if (!m_Outputs.ContainsKey(id))
                {
                    m_Outputs.Add(id, description);
                }
            }
        }
    }
}
