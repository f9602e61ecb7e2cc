/*
 * Registers a "Save to SQL Server Database" action type and runs it by calling a configured stored
 * procedure. Its single Response output holds the procedure's scalar result. At run time the
 * connection string, procedure name and parameter text come from the action's evaluated inputs.
 * The connection string falls back to a connector-wide default setting. The parameter text is
 * parsed into name/value pairs and passed to the procedure as string parameters. Any failure is
 * turned into a message and a Failure result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using Cybevex.Common;
using Cybevex.QAWizard;
using Cybevex.Model;

namespace Cybevex.Action
{
    internal class SQLServerAction : ActionProvider
    {
        /// <summary>
        /// Identifiers for the connector settings type, its default connection element, the three
        /// action attributes and the output; inputs are matched against these by ElementTypeId in
        /// Run.
        /// </summary>
        private Guid m_SettingsType = new Guid("0E792312-BAFE-444A-A789-C7B0B4111938");
        private Guid m_SettingsElementDefaultconn = new Guid("1ADAC843-D5C6-4843-B2FB-AFA7B23ACEDC");

        private Guid m_AttributeConnOverride = new Guid("B9C2C419-2395-4EA2-9511-43E38CC7A46A");
        private Guid m_AttributeStoredProcName = new Guid("CBD95F32-3C0D-4DBB-A9AE-27365CF1484F");
        private Guid m_AttributeStoredProcParams = new Guid("DF33399F-F148-450E-AC23-004634AAF41A");

        private Guid m_Action_Output_Proc_Output = new Guid("F5B0E2D0-0982-4053-809C-7BF029888CD8");
        private const string RESPONSE_OUTPUT = "Response";

        #region "Constructor"

        /// <summary>
        /// Initializes a new instance of the SQLServerAction class.
        /// </summary>
        public SQLServerAction()
            : base()
        {
            // Registers the connector-level default connection string setting that Run falls back
            // to when the action gives no override.
            RegisterConnectorSettingsType(m_SettingsType, "SQL Server");
            RegisterConnectorSettingsElementType(m_SettingsElementDefaultconn, m_SettingsType, "Default SQL Server Connection String", true, 0, null);

            // Every registration uses the ID from ActionTypeID, the same value
            // ActionService.FindProvider compares against.
            RegisterActionType(ActionTypeID(), "Save to SQL Server Database", false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeConnOverride, "SQL Server Connection String", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeStoredProcName, "Stored Procedure Name", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeStoredProcParams, "Stored Procedure Parameters", 1, false);

            RegisterActionOutput(ActionTypeID(), m_Action_Output_Proc_Output, RESPONSE_OUTPUT);
        }

        #endregion

        #region "Methods"

        public override bool SupportsUI()
        {
            // Returning false makes ActionService.CustomUI return an empty span without calling
            // CustomUI here.
            return false;
        }

        public override bool SupportsRun()
        {
            return true;
        }

        public override WebControl CustomUI(ActionProperties properties)
        {
            return new WebControl(HtmlTextWriterTag.Span);
        }

        public override ActionResult Run(ActionProperties properties)
        {
            ActionResult result = new ActionResult();
            List<ActionOutput> outputs = new List<ActionOutput>();
            ConnectorSettingsElementTypeCollection col;

            string connStr = null;
            string spName = null;
            string processedParams = null;

            try
            {
                // If several inputs share an attribute ID, the last one wins.
                foreach (RoutingOption input in properties.ActionInputs)
                {
                    if (input.ElementTypeId == m_AttributeConnOverride)
                        connStr = input.OutputValue;
                    else if (input.ElementTypeId == m_AttributeStoredProcName)
                        spName = input.OutputValue;
                    else if (input.ElementTypeId == m_AttributeStoredProcParams)
                        processedParams = input.OutputValue;
                }

                if (String.IsNullOrEmpty(connStr))
                {
                    // No override value; go to defalt
                    col = Controller.ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(m_SettingsType);
                    // Indexes the settings collection by the default-connection element ID.
                    connStr = col[m_SettingsElementDefaultconn].ElementValue;
                }

                // All three values must be non-empty after the fallback; each check throws into
                // the catch below, so the caller gets a Failure result and a message.
                if (string.IsNullOrEmpty(connStr))
                    throw new ApplicationException("No SQL Server connection string. Set a default in Manage or check action properties in Design.");
                if (string.IsNullOrEmpty(spName))
                    throw new ApplicationException("No stored procedure name. Check action properties in Design.");
                if (string.IsNullOrEmpty(processedParams))
                    throw new ApplicationException("No stored procedure parameters'. Check action properties in Design.");

                // Duplicate parameter names or malformed lines throw here and also end as a
                // Failure result.
                Dictionary<string, string> parameters = EvaluateParameters(processedParams, properties.Wizard);
                ActionOutput output = new ActionOutput();

                output.ID = m_Action_Output_Proc_Output;
                output.Name = RESPONSE_OUTPUT;
                output.Value = CallStoredProcedure(parameters, connStr, spName, properties);

                outputs.Add(output);

                result.Outputs = outputs;
                result.Result = ActionResultType.Success;
            }
            catch (Exception e)
            {
                // The exception message is reported to the user; no outputs are set on failure.
                properties.AddMessage(e.Message, "SQL Server Action Error");
                result.Result = ActionResultType.Failure;
            }
            return result;
        }

        private Dictionary<string, string> EvaluateParameters(string processedParams, QAWizard.Wizard wizard)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string parameterName;
            string parameterValue;


            // Strip leading @ from param string; it will be re-added in foreach loop below
            if (processedParams.StartsWith("@"))
                processedParams = processedParams.Substring(1);

            // Each parameter starts a new line with "@". For example "@Name = Bob\r\n@Id=5"
            // becomes "Name = Bob\r\n@Id=5" after the leading "@" is stripped, then splits into
            // "Name = Bob\r" and "Id=5", and trimming gives {"@Name": "Bob", "@Id": "5"}.
            foreach (string param in processedParams.Split(new string[] { "\r@", "\n@" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!String.IsNullOrEmpty(param))
                {
                    // Process parameter name
                    parameterName = "@" + param.Substring(0, param.IndexOf('=')).Trim();

                    // Process parameter  value
                    parameterValue = param.Substring(param.IndexOf('=') + 1, param.Length - param.IndexOf('=') - 1).Trim();
                    // The placeholder is matched case-insensitively and replaced by the whole
                    // wizard serialized as XML.
                    if (parameterValue.ToLower() != "[cybevexanswerfile]")
                    {
                        // Dictionary.Add throws ArgumentException if the same name appears twice.
                        parameters.Add(parameterName, parameterValue);
                    }
                    else
                    {
                        parameters.Add(parameterName, wizard.WizardToString(AnswerFileFormat.XML));
                    }
                }
            }
            return parameters;
        }

        private string CallStoredProcedure(Dictionary<string, string> parameters, string connStr, string spName, ActionProperties properties)
        {
            SqlCommand cmd;
            SqlConnection conn = null;
            Object returnValue;

            try
            {
                // The OLE DB Provider keyword is removed because SqlConnection rejects a
                // "Provider" key in its connection string.
                conn = new SqlConnection(connStr.Replace("Provider=SQLOLEDB.1", ""));
                conn.Open();
                cmd = new SqlCommand(spName, conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Allows up to 300 seconds for the procedure before the command times out.
                cmd.CommandTimeout = 300;

                foreach (string key in parameters.Keys)
                {
                    // Every value is passed as a string, so the procedure or SQL Server must
                    // convert it to the declared parameter type.
                    cmd.Parameters.AddWithValue(key, parameters[key]);
                }
                // Only the first column of the first row is kept; any other result data is
                // ignored.
                returnValue = cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                // Rewraps the error with the procedure name; the finally block still closes the
                // connection first.
                throw new Exception("Execution of stored procedure '" + spName + "' failed with error: '" + e.Message + "'");
            }
            finally
            {
                if (conn != null) conn.Close();
            }


            if (returnValue != null)
            {
                return returnValue.ToString();
            }
            else
            {
                // No rows gives an empty Response value; a DBNull result also becomes empty
                // through ToString.
                return String.Empty;
            }
        }

        #endregion

        public override Guid ActionTypeID()
        {
            // A fixed ID, so the registrations in the constructor and provider lookup agree across
            // instances.
            return new System.Guid("A2A5A7BF-D138-462A-B3BC-1E1378B5FAD3");
        }
    }
}
