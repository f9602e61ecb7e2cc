/*
 * Builds ActionProperties the way the host does and runs an action through ActionService. Inputs,
 * questions and stored documents must be added before Run or RenderUI, because both read the same
 * Properties. Results and messages are then read back from the action and the wizard. Manage
 * changes shared provider settings, which is one reason parallel test runs are switched off for
 * the assembly.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using Cybevex.Controller;
using Cybevex.Model;
using Cybevex.QAWizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cybevex.Action.Tests
{
    /// <summary>
    /// A job as the host builds it: a wizard with answers, stored documents and one action.
    /// </summary>
    internal class Job
    {
        public readonly ActionProperties Properties;

        public Job(string actionTypeId)
        {
            // Each job gets new job and user GUIDs; Document stores content under this JobGuid.
            Properties = new ActionProperties
            {
                Action = new WizardAction { Name = "Test Action", Type = new RoutingType { RoutingTypeId = new Guid(actionTypeId) } },
                Wizard = new Wizard(),
                Documents = new DocumentCollection(),
                JobGuid = Guid.NewGuid(),
                UserGuid = Guid.NewGuid()
            };
        }

        public WizardAction Action
        {
            get { return Properties.Action; }
        }

        /// <summary>
        /// Inputs are appended rather than replaced, so an element can be given twice, as the two
        /// To inputs in EmailActionTests are.
        /// </summary>
        public Job Input(string elementTypeId, string value)
        {
            Action.ActionInputs.Add(new ActionInput { ElementTypeId = new Guid(elementTypeId), Value = value });
            return this;
        }

        public Question Question(string name, params string[] answers)
        {
            return Add(new Question(), name, answers);
        }

        /// <summary>
        /// The method is generic so a Question subclass comes back typed. Questions are appended in
        /// call order, and tests rely on this when they read Questions[0].
        /// </summary>
        public T Add<T>(T question, string name, params string[] answers) where T : Question
        {
            question.Name = name;
            question.QuestionGuid = Guid.NewGuid();
            question.Answers.AddRange(answers);
            Properties.Wizard.Questions.Add(question);
            return question;
        }

        public Document Document(string displayName, string extension, string content)
        {
            Document document = new Document { DocumentId = Guid.NewGuid(), ProjectDocumentGuid = Guid.NewGuid(), DisplayName = displayName, Extension = extension };
            // The content is stored as UTF-8 bytes under the job's GUID before the document is
            // added to the collection the action reads.
            DocumentController.StoreDocument(Properties.JobGuid, document, Encoding.UTF8.GetBytes(content));
            Properties.Documents.Add(document);
            return document;
        }

        public ActionResult Run()
        {
            ActionService.Run(Action.Type.RoutingTypeId, Properties);
            // Only the last result is returned; null is returned when the action added none.
            return Action.Results.Count > 0 ? Action.Results[Action.Results.Count - 1] : null;
        }

        public string Messages()
        {
            // Each message becomes a "Title: Text" line, joined with \n; an empty title gives a
            // line that starts with ": ".
            return string.Join("\n", Properties.Wizard.Messages.ConvertAll(m => m.Title + ": " + m.Text));
        }

        /// <summary>
        /// Renders CustomUI as the page does: each control's children are made by reading its
        /// Controls, then the control is rendered.
        /// </summary>
        public string RenderUI()
        {
            Control control = ActionService.CustomUI(Action.Type.RoutingTypeId, Properties);
            StringWriter writer = new StringWriter();
            MakeChildren(control);
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        private static void MakeChildren(Control control)
        {
            // Reading Controls on each control builds its children before rendering, as the page
            // does.
            foreach (Control child in control.Controls)
            {
                MakeChildren(child);
            }
        }

        /// <summary>
        /// Sets a provider setting as Manage would; null puts it back to unset.
        /// </summary>
        public static void Manage(string settingsTypeId, string elementId, string value)
        {
            // Providers is read and discarded first; the settings element is then found by
            // settings type GUID and element GUID, and its value is set.
            _ = ActionService.Providers;
            ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(new Guid(settingsTypeId))[new Guid(elementId)].ElementValue = value;
        }

        public static string TempFolder()
        {
            // A new GUID gives a fresh path; the folder itself is not created.
            return Path.Combine(Path.GetTempPath(), "cybevex-tests", Guid.NewGuid().ToString("N"));
        }
    }
}
