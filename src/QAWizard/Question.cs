using System;
using System.Collections.Generic;

namespace Cybevex.QAWizard
{
    /// <summary>
    /// A question of the interview with its answers, one per row; a plain question has one.
    /// </summary>
    public class Question
    {
        private int m_CurrentRow;

        public Question()
        {
            Answers = new List<string>();
        }

        public Guid QuestionGuid { get; set; }

        public string Name { get; set; }

        public List<string> Answers { get; private set; }

        /// <summary>
        /// The answer of the current row; null when there is none.
        /// </summary>
        public string Answer
        {
            get
            {
                return m_CurrentRow < Answers.Count ? Answers[m_CurrentRow] : null;
            }
        }

        /// <summary>
        /// Runs the callback once per row, with that row current.
        /// </summary>
        public void ForEach(System.Action callback)
        {
            try
            {
                for (m_CurrentRow = 0; m_CurrentRow < Answers.Count; m_CurrentRow++)
                {
                    callback();
                }
            }
            finally
            {
                m_CurrentRow = 0;
            }
        }
    }

    /// <summary>
    /// A question whose rows come from the result of an action.
    /// </summary>
    public class DatasourceQuestion : Question
    {
        /// <summary>
        /// While set, the question gives its current row; otherwise all its rows.
        /// </summary>
        public bool IsDocumentRepeatSource { get; set; }

        /// <summary>
        /// The action that the rows come from.
        /// </summary>
        public WizardAction SourceAction { get; set; }
    }
}
