using System;
using System.Text.RegularExpressions;

namespace Cybevex.QAWizard
{
    public static class AnswerExpressionBuilder
    {
        /// <summary>
        /// Returns the designed value of the option with each [Question Name] replaced by that
        /// question's answer in the current row. A datasource question gives its current row only
        /// while it is the document repeat source, otherwise all its rows joined with ", ". A
        /// bracketed name that is no question stays as written.
        /// </summary>
        public static string RoutingOptionValue(RoutingOption option, Wizard wizard, ActionState state, Guid transition)
        {
            if (option.Value == null)
            {
                return null;
            }

            return Regex.Replace(option.Value, @"\[([^\[\]]+)\]", match =>
            {
                Question question = wizard.Questions.Find(q => q.Name == match.Groups[1].Value);
                DatasourceQuestion datasource = question as DatasourceQuestion;
                if (question == null)
                {
                    return match.Value;
                }
                if (datasource != null && !datasource.IsDocumentRepeatSource)
                {
                    return string.Join(", ", datasource.Answers);
                }
                return question.Answer ?? string.Empty;
            });
        }
    }
}
