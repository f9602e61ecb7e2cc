/*
 * Describes a registered action type, with enums for its provider kind and its project kind.
 */
using System;

namespace Cybevex.Model
{
    public enum ProviderType
    {
        Action
    }

    public enum ProjectType
    {
        Document,
        /// <summary>
        /// JobFile parses the projectType attribute into these names, so the attribute must match
        /// one of them exactly.
        /// </summary>
        Search
    }

    /// <summary>
    /// A registered action type.
    /// </summary>
    public class RoutingType
    {
        public Guid RoutingTypeId { get; set; }
        public string Description { get; set; }
        public ProviderType ProviderType { get; set; }
        public bool RunForAllProjects { get; set; }
        public bool SupportsRun { get; set; }
        public bool SupportsUI { get; set; }
        public string ModuleId { get; set; }
    }
}
