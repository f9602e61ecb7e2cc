using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cybevex.Model;

namespace Cybevex.QAWizard
{
    public enum AnswerFileFormat
    {
        XML,
        CybevexAnswerFile
    }

    /// <summary>
    /// An interview: its questions with their answers, and the messages for the user.
    /// </summary>
    public class Wizard
    {
        public Wizard()
        {
            Questions = new List<Question>();
            Messages = new List<Message>();
        }

        public List<Question> Questions { get; private set; }

        public List<Message> Messages { get; private set; }

        public void AddMessage(Message message)
        {
            Messages.Add(message);
        }

        /// <summary>
        /// Returns the answers as an XML answer file: a Question element per question, with an
        /// Answer element per row.
        /// </summary>
        public string WizardToString(AnswerFileFormat format)
        {
            return new XElement("AnswerFile",
                Questions.Select(q => new XElement("Question",
                    new XAttribute("Name", q.Name ?? string.Empty),
                    new XAttribute("QuestionGuid", q.QuestionGuid),
                    q.Answers.Select(a => new XElement("Answer", a))))).ToString();
        }
    }
}
