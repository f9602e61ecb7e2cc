/*
 * Saves each generated document as a file in a folder taken from the action's inputs. The
 * constructor registers the action type, a required folder attribute, an optional create-folder
 * flag and an output that echoes the folder back. Run gathers the inputs, publishes the folder as
 * an output and checks the folder, optionally creating it. It then writes the documents under
 * cleaned display names. Failures are reported as a message and an ERROR result rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Cybevex.QAWizard;
using Cybevex.Model;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Cybevex.Action
{
    /// <summary>
    /// File Location Output Action
    /// Writes the generated document(s) to a given path
    /// </summary>
    public class FileAction : ActionProvider
    {
        private Guid m_PathInput = new Guid("0425FDB3-25DF-4D6C-A97D-6A8F0885BF68");
        private Guid m_CreatePathInput = new Guid("2910C9D8-97F6-4D3A-886F-3CCC0F5F243A");
        private Guid m_PathOutput = new Guid("7A7D89D2-CB97-4FDF-94D4-EE994EDD19AF");
        private const string FILE_PATH = "Output Folder";

        public FileAction()
        {
            RegisterActionType(ActionTypeID(), "Save to Disk", false);
            RegisterActionAttribute(ActionTypeID(), m_PathInput, FILE_PATH, 1, true);
            RegisterActionAttribute(ActionTypeID(), m_CreatePathInput, "Create Folder", 1, false);
            RegisterActionOutput(ActionTypeID(), m_PathOutput, FILE_PATH);
        }

        public override bool SupportsUI()
        {
            return false;
        }

        public override bool SupportsRun()
        {
            return true;
        }

        public override ActionResult Run(ActionProperties properties)
        {
            ActionResult output = new ActionResult();
            List<ActionOutput> outputs = new List<ActionOutput>();
            Boolean createPath = false;
            string savePath = null;
            String saveFile = null;

            try
            {
                output.Result = ActionResultType.SUCCESS;

                // A repeated element id overwrites the earlier value. A Create Folder value must
                // parse as a Boolean, so "True" or "false" pass while "yes" stops the run.
                foreach (RoutingOption ro in properties.ActionInputs)
                {
                    if (ro.ElementTypeId == m_PathInput)
                    {
                        savePath = ro.OutputValue;
                    }
                    else if ((ro.ElementTypeId == m_CreatePathInput) && !Boolean.TryParse(ro.OutputValue, out createPath))
                    {
                        throw new ApplicationException("Invalid Create Folder value. Check action properties in Design.");
                    }
                }

                // The folder output is attached before the folder is checked, so even a failed run
                // returns it, possibly with a null value.
                ActionOutput pathOutput = new ActionOutput();
                pathOutput.ID = m_PathOutput;
                pathOutput.Name = FILE_PATH;
                pathOutput.Value = savePath;
                outputs.Add(pathOutput);
                output.Outputs = outputs;

                if (string.IsNullOrEmpty(savePath))
                {
                    throw new ApplicationException("No output folder. Check action properties in Design.");
                }

                // With no documents the run only adds a message and keeps its SUCCESS result.
                if (properties.Documents.Count > 0)
                {
                    // Without the create flag the folder must already exist; otherwise the else
                    // branch below raises an error that names it.
                    if (createPath && !Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    if (Directory.Exists(savePath))
                    {
                        foreach (Document doc in properties.Documents)
                        {
                            // For example, a display name "Q1: Report?" with extension ".docx"
                            // becomes "Q1 Report.docx". WriteAllBytes replaces any existing file,
                            // so two documents whose cleaned names match leave only the later one.
                            saveFile = Path.Combine(savePath, GetCleanFilename(doc.DisplayName) + doc.Extension);
                            File.WriteAllBytes(saveFile, properties.GetDocumentBinary(doc));
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Folder '" + savePath + "' does not exist");
                    }
                }
                else
                {
                    properties.AddMessage("No documents generated to save to folder.", "Save to Disk Action Error");
                }
            }
            catch (NotSupportedException nse)
            {
                // Directory and file methods raise NotSupportedException for some malformed paths,
                // such as a colon that is not part of a drive name, so this case gets a hint about
                // illegal characters.
                properties.AddMessage(nse.Message + " Check output folder '" + savePath + "' property for illegal characters in Design.", "Save to Disk Action Error");
                output.Result = ActionResultType.ERROR;
            }
            catch (Exception e)
            {
                properties.AddMessage(e.Message, "Save to Disk Action Error");
                output.Result = ActionResultType.ERROR;
            }

            return output;
        }

        public override System.Web.UI.WebControls.WebControl CustomUI(ActionProperties properties)
        {
            // Returns an empty span because this action shows no UI.
            return new WebControl(System.Web.UI.HtmlTextWriterTag.Span);
        }

        public override Guid ActionTypeID()
        {
            return new Guid("83025E4C-6A8D-448E-8267-75B7DE91510A");
        }

        /// <summary>
        /// Clean a filename by removing invalid characters.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetCleanFilename(string name)
        {
            // Every character the platform forbids in file names is escaped and placed in one
            // character class, and each match is deleted rather than replaced.
            string pattern = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string regex = string.Format("[{0}]", pattern);
            name = Regex.Replace(name, regex, "");
            return name;
        }
    }
}
