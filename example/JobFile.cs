/*
 * Builds an in-memory job from an XML file: questions with their answer rows, generated documents
 * whose bytes are stored through DocumentController, Manage setting values, and actions that
 * become ActionProperties. Every action shares one Wizard, one document collection and the job and
 * user Guids, which are newly generated on each load. Providers are loaded before settings and
 * action types are looked up. Questions are read before actions so that repeaters and conditions
 * can find them by name, and datasource sources are linked last, once every action exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cybevex.Action;
using Cybevex.Controller;
using Cybevex.Model;
using Cybevex.QAWizard;

namespace Cybevex.Example
{
    /// <summary>
    /// A finished interview as the server hands it to the download page, read from a job file:
    /// the answers, the documents with their files, the Manage settings, and the project's
    /// actions with their inputs, conditions, repeater and custom documents (example/job.xml).
    /// </summary>
    public class JobFile
    {
        public Wizard Wizard { get; private set; }

        /// <summary>
        /// The properties of each action, in the order of the file.
        /// </summary>
        public List<ActionProperties> Actions { get; private set; }

        /// <summary>
        /// Reads the job and stores its documents through DocumentController.
        /// </summary>
        public static JobFile Load(string path)
        {
            XElement root = XElement.Load(path);
            // Document file attributes are resolved against this folder, so they may be relative
            // to the job file.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            JobFile job = new JobFile { Wizard = new Wizard(), Actions = new List<ActionProperties>() };
            Guid jobGuid = Guid.NewGuid();
            Guid userGuid = Guid.NewGuid();
            // A missing projectType means Document; a name that is no ProjectType member makes
            // Enum.Parse throw.
            ProjectType projectType = (ProjectType)Enum.Parse(typeof(ProjectType), (string)root.Attribute("projectType") ?? "Document");

            // Loading the providers registers their action types and Manage settings.
            _ = ActionService.Providers;

            foreach (XElement element in root.Elements("question"))
            {
                // Each answer element becomes one row, so a question with three answer elements
                // has three rows for ForEach and for repeaters.
                Question question = (bool?)element.Attribute("datasource") == true ? new DatasourceQuestion() : new Question();
                question.Name = (string)element.Attribute("name");
                question.QuestionGuid = Guid.NewGuid();
                question.Answers.AddRange(element.Elements("answer").Select(a => a.Value));
                job.Wizard.Questions.Add(question);
            }

            DocumentCollection documents = new DocumentCollection();
            foreach (XElement element in root.Elements("document"))
            {
                string file = Path.Combine(folder, (string)element.Attribute("file"));
                // Extension keeps its dot, so a file "report.docx" gives ".docx".
                Document document = new Document { DocumentId = Guid.NewGuid(), ProjectDocumentGuid = (Guid)element.Attribute("id"), DisplayName = (string)element.Attribute("name"), Extension = Path.GetExtension(file) };
                DocumentController.StoreDocument(jobGuid, document, File.ReadAllBytes(file));
                documents.Add(document);
            }

            foreach (XElement element in root.Elements("setting"))
            {
                // The indexer throws KeyNotFoundException when no loaded provider registered that
                // element under that type, so a setting can only override a registered default.
                ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes((Guid)element.Attribute("type"))[(Guid)element.Attribute("element")].ElementValue = element.Value;
            }

            foreach (XElement element in root.Elements("action"))
            {
                WizardAction action = new WizardAction
                {
                    Name = (string)element.Attribute("name"),
                    Type = RoutingTypeController.GetRoutingType((Guid)element.Attribute("type")),
                    Repeater = job.Question((string)element.Attribute("repeater"))
                };
                // An action with no repeater attribute, or one naming no question, gets a null
                // repeater and is not repeated.
                action.IsRepeated = action.Repeater != null;
                action.ActionInputs.AddRange(element.Elements("input").Select(i => new ActionInput { ElementTypeId = (Guid)i.Attribute("element"), Value = i.Value }));
                action.Conditions.AddRange(element.Elements("condition").Select(c => new Condition { Question = job.Question((string)c.Attribute("question")), Value = c.Value }));
                action.CustomDocuments.AddRange(element.Elements("document").Select(d => new ActionDocument { DocumentGuid = (Guid)d.Attribute("id") }));
                job.Actions.Add(new ActionProperties
                {
                    Action = action,
                    Wizard = job.Wizard,
                    Documents = documents,
                    JobGuid = jobGuid,
                    UserGuid = userGuid,
                    ProjectTypeId = projectType
                });
            }

            // A datasource question names the action that its rows come from.
            foreach (XElement element in root.Elements("question").Where(q => q.Attribute("source") != null))
            {
                ((DatasourceQuestion)job.Question((string)element.Attribute("name"))).SourceAction = job.Actions.Single(a => a.Action.Name == (string)element.Attribute("source")).Action;
            }
            return job;
        }

        /// <summary>
        /// Returns the first question with exactly that name, or null when none matches.
        /// </summary>
        private Question Question(string name)
        {
            return Wizard.Questions.Find(q => q.Name == name);
        }
    }
}
