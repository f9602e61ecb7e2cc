using System;

namespace Cybevex.QAWizard
{
    /// <summary>
    /// A designed value of an action, for one of its registered attributes.
    /// </summary>
    public class RoutingOption
    {
        /// <summary>
        /// The attribute that the value is for.
        /// </summary>
        public Guid ElementTypeId { get; set; }

        /// <summary>
        /// The value as designed, which may hold [Question Name] references.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The value with its references replaced by answers.
        /// </summary>
        public string OutputValue { get; set; }
    }

    public class ActionInput : RoutingOption
    {
    }
}
