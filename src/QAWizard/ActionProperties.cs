using System;
using System.Collections.Generic;
using Cybevex.Controller;
using Cybevex.Model;

namespace Cybevex.QAWizard
{
    /// <summary>
    /// What an action provider is given when an action runs or shows its UI.
    /// </summary>
    public class ActionProperties
    {
        /// <summary>
        /// The action being run.
        /// </summary>
        public WizardAction Action { get; set; }

        /// <summary>
        /// The interview whose answers the action uses.
        /// </summary>
        public Wizard Wizard { get; set; }

        /// <summary>
        /// The documents generated for the job.
        /// </summary>
        public DocumentCollection Documents { get; set; }

        public Guid JobGuid { get; set; }

        public Guid UserGuid { get; set; }

        public ProjectType ProjectTypeId { get; set; }

        public Guid CurrentTransition { get; set; }

        /// <summary>
        /// The inputs of the action, with the OutputValue that ActionService evaluated.
        /// </summary>
        public List<ActionInput> ActionInputs
        {
            get
            {
                return Action.ActionInputs;
            }
        }

        /// <summary>
        /// Adds an error message to the wizard.
        /// </summary>
        public void AddMessage(string text)
        {
            AddMessage(text, null);
        }

        /// <summary>
        /// Adds an error message with a title to the wizard.
        /// </summary>
        public void AddMessage(string text, string title)
        {
            Wizard.AddMessage(new Message(text, MessageLevel.Error) { Title = title });
        }

        /// <summary>
        /// Returns the file content of one of the job's documents.
        /// </summary>
        public byte[] GetDocumentBinary(Document doc)
        {
            return DocumentController.GetBinary(UserGuid, doc.DocumentId, doc.Extension, JobGuid);
        }
    }
}
