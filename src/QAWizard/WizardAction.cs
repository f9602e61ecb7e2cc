using System;
using System.Collections.Generic;
using Cybevex.Model;

namespace Cybevex.QAWizard
{
    public enum ActionState
    {
        Pending,
        Finished
    }

    /// <summary>
    /// An action of the project, as designed, while the interview runs it.
    /// </summary>
    public class WizardAction
    {
        public WizardAction()
        {
            Conditions = new ConditionCollection();
            ActionInputs = new List<ActionInput>();
            CustomDocuments = new List<ActionDocument>();
            Results = new List<ActionResult>();
        }

        public string Name { get; set; }

        /// <summary>
        /// The action type, which names the provider that runs it.
        /// </summary>
        public RoutingType Type { get; set; }

        /// <summary>
        /// If the action runs once per row of its repeater.
        /// </summary>
        public bool IsRepeated { get; set; }

        public Question Repeater { get; set; }

        public Guid RepeaterGuid
        {
            get
            {
                return Repeater == null ? Guid.Empty : Repeater.QuestionGuid;
            }
        }

        /// <summary>
        /// The conditions that must all hold for the action to run.
        /// </summary>
        public ConditionCollection Conditions { get; private set; }

        public List<ActionInput> ActionInputs { get; private set; }

        public bool HasCustomDocuments
        {
            get
            {
                return CustomDocuments.Count > 0;
            }
        }

        /// <summary>
        /// The project documents that the action is limited to; none means all of them.
        /// </summary>
        public List<ActionDocument> CustomDocuments { get; private set; }

        /// <summary>
        /// The result of the current run.
        /// </summary>
        public ActionResult Result { get; set; }

        /// <summary>
        /// The result of each finished run, one per repeated row.
        /// </summary>
        public List<ActionResult> Results { get; private set; }

        public ActionState State { get; private set; }

        /// <summary>
        /// Keeps the result of the run and marks the action finished.
        /// </summary>
        public void FinishProcessing()
        {
            Results.Add(Result);
            Result = null;
            State = ActionState.Finished;
        }

        /// <summary>
        /// True when a datasource question of the wizard takes its rows from this action.
        /// </summary>
        public bool IsMergeSourceAction(Wizard wizard)
        {
            return wizard.Questions.Exists(q => q is DatasourceQuestion && ((DatasourceQuestion)q).SourceAction == this);
        }
    }

    /// <summary>
    /// A project document that an action is limited to.
    /// </summary>
    public class ActionDocument
    {
        public Guid DocumentGuid { get; set; }
    }

    /// <summary>
    /// A condition on a question's current answer.
    /// </summary>
    public class Condition
    {
        public Question Question { get; set; }

        public string Value { get; set; }
    }

    public class ConditionCollection : List<Condition>
    {
        /// <summary>
        /// True when every condition holds; true when there are none.
        /// </summary>
        public bool CheckCondition()
        {
            return TrueForAll(c => c.Question.Answer == c.Value);
        }
    }
}
