using System;
using System.Collections.Generic;

namespace Cybevex.QAWizard
{
    public enum ActionResultType
    {
        Success,
        Failure,
        SUCCESS = Success,
        ERROR = Failure
    }

    /// <summary>
    /// The result of one run of an action.
    /// </summary>
    public class ActionResult
    {
        public ActionResultType Result { get; set; }

        /// <summary>
        /// The values that the run produced, for Output Locations.
        /// </summary>
        public List<ActionOutput> Outputs { get; set; }
    }

    public class ActionOutput
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
