/*
 * Calls an Oracle stored procedure over OLE DB with parameters taken from the action's settings,
 * and returns the procedure's scalar result as an action output. The constructor registers a
 * settings type that holds a default connection string, plus three optional attributes: a
 * connection string override, the procedure name and its parameter text. Run resolves the
 * connection string and requires all three values. It then turns the parameter text into named
 * values through EvaluateParameters and calls CallStoredProcedure. Any exception along the way
 * becomes a message and an ERROR result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using Cybevex.Model;
using Cybevex.QAWizard;
using Cybevex.Controller;

namespace Cybevex.Action
{
    class OracleAction : ActionProvider
    {
        private Guid m_SettingsType = new Guid("431A79C9-E9D7-4C40-B6A6-04C7AF692ADD");
        private Guid m_SettingsElementDefaultconn = new Guid("854E3346-2B9C-4C23-9C92-BBA089DAF6FA");
        private Guid m_AttributeConnOverride = new Guid("E1BE65D8-A813-449B-B306-407DCE5AF547");
        private Guid m_AttributeStoredProcName = new Guid("BE592C17-35D1-478A-B486-EAE6F7E5E16B");
        private Guid m_AttributeStoredProcParams = new Guid("997D6E8E-AC49-4B8B-8FD1-95552C58997C");

        private Guid m_Action_Output_Proc_Output = new Guid("64305E1A-92B3-4043-8A49-C158A99D0C8F");
        private const string RESPONSE_OUTPUT = "Response";

        public OracleAction()
        {
            RegisterConnectorSettingsType(m_SettingsType, "Oracle");
            RegisterConnectorSettingsElementType(m_SettingsElementDefaultconn, m_SettingsType, "Default Oracle Connection String", true, 0, null);

            RegisterActionType(ActionTypeID(), "Save to Oracle Database", false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeConnOverride, "Oracle Connection String", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeStoredProcName, "Stored Procedure Name", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeStoredProcParams, "Stored Procedure Parameters", 1, false);

            RegisterActionOutput(ActionTypeID(), m_Action_Output_Proc_Output, RESPONSE_OUTPUT);
        }

        public override bool SupportsUI()
        {
            return false;
        }

        public override bool SupportsRun()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty span because SupportsUI is false.
        /// </summary>
        public override System.Web.UI.WebControls.WebControl CustomUI(ActionProperties properties)
        {
            return new System.Web.UI.WebControls.WebControl(System.Web.UI.HtmlTextWriterTag.Span);
        }

        public override ActionResult Run(ActionProperties properties)
        {
            ActionResult output = new ActionResult();
            List<ActionOutput> outputs = new List<ActionOutput>();
            ConnectorSettingsElementTypeCollection connectorSettingsElementTypes;
            String connStr = null;
            String spName = null;
            String spParams = null;

            try
            {
                // Inputs with other element ids are ignored, and a repeated id keeps the last
                // value.
                foreach (RoutingOption ro in properties.ActionInputs)
                {
                    if (ro.ElementTypeId == m_AttributeConnOverride)
                    {
                        connStr = ro.OutputValue;
                    }
                    else if (ro.ElementTypeId == m_AttributeStoredProcName)
                    {
                        spName = ro.OutputValue;
                    }
                    else if (ro.ElementTypeId == m_AttributeStoredProcParams)
                    {
                        spParams = ro.OutputValue;
                    }
                }

                // The action's own connection string wins. The default from the connector settings
                // is fetched only when that override is empty.
                if (string.IsNullOrEmpty(connStr))
                {
                    connectorSettingsElementTypes = ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(m_SettingsType);
                    connStr = connectorSettingsElementTypes[m_SettingsElementDefaultconn].ElementValue;
                }

                // The checks run in this order, so the first missing value is the one reported.
                if (string.IsNullOrEmpty(connStr))
                {
                    throw new ApplicationException("No Oracle connection string. Set a default in Manage or check action properties in Design.");
                }
                if (string.IsNullOrEmpty(spName))
                {
                    throw new ApplicationException("No stored procedure name. Check action properties in Design.");
                }
                if (string.IsNullOrEmpty(spParams))
                {
                    throw new ApplicationException("No stored procedure parameters'. Check action properties in Design.");
                }
                // For example, "p_id=5\r\np_doc=[CybevexAnswerFile]" yields p_id mapped to "5" and
                // p_doc mapped to the answer file text.
                Dictionary<string, string> dSpParams = EvaluateParameters(spParams, properties.Wizard);

                ActionOutput procReturnOutput = new ActionOutput();
                procReturnOutput.ID = m_Action_Output_Proc_Output;
                procReturnOutput.Name = RESPONSE_OUTPUT;
                // The response output and SUCCESS are set only after the procedure returns, so a
                // failed run comes back with ERROR and no outputs.
                procReturnOutput.Value = CallStoredProcedure(dSpParams, connStr, spName, properties);
                outputs.Add(procReturnOutput);
                output.Outputs = outputs;
                output.Result = ActionResultType.SUCCESS;
            }
            catch (Exception e)
            {
                properties.AddMessage(e.Message, "Oracle Action Error");
                output.Result = ActionResultType.ERROR;
            }

            return output;
        }

        /// <summary>
        /// Evaluate the parameter constraints
        /// </summary>
        /// <param name="processedParams"></param>
        /// <param name="wizard"></param>
        /// <returns></returns>
        private Dictionary<string, string> EvaluateParameters(string processedParams, QAWizard.Wizard wizard)
        {
            Dictionary<string, string> evaluatedParams = new Dictionary<string, string>();
            // The opening "p_" is stripped when present. Each "p_" that follows a line break begins
            // a new parameter, and the prefix is put back on the key below.
            if (processedParams.StartsWith("p_"))
            {
                processedParams = processedParams.Substring(2); // Strip off the opening p_
            }

            // Splitting on both "\rp_" and "\np_" covers either line ending. With "\r\n" the split
            // happens at "\np_", and Trim later removes the stray "\r" left on the previous value;
            // for example, "a=1\r\np_b=2" splits into "a=1\r" and "b=2".
            string[] parameterList = processedParams.Split(new string[]{"\rp_", "\np_"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string param in parameterList)
            {
                if (!string.IsNullOrEmpty(param))
                {
                    // Only the first '=' separates key from value, so "x=a=b" gives key "p_x" and
                    // value "a=b". Both the key and the value are trimmed of surrounding
                    // whitespace.
                    string key = "p_" + param.Substring(0, param.IndexOf('=')).Trim();
                    string value = param.Substring(param.IndexOf('=') + 1, param.Length - param.IndexOf('=') - 1).Trim();
                    // The placeholder [CybevexAnswerFile] is matched without regard to case and
                    // is replaced by the whole answer file text.
                    if (value.ToLower() != "[cybevexanswerfile]")
                    {
                        // Dictionary.Add throws on a repeated key, so naming the same parameter
                        // twice fails the run through the catch in Run.
                        evaluatedParams.Add(key, value);
                    }
                    else
                    {
                        evaluatedParams.Add(key, wizard.WizardToString(AnswerFileFormat.CybevexAnswerFile));
                    }
                }
            }

            return evaluatedParams;
        }

        /// <summary>
        /// Run the Oracle Stored Procedure with the allocated parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="connStr"></param>
        /// <param name="spName"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        private string CallStoredProcedure(Dictionary<string, string> parameters, string connStr, string spName, ActionProperties properties)
        {
            OleDbConnection conn = null;
            object procReturn = null;
            try
            {
                // Because this is an OLE DB connection, the connection string has to name an OLE
                // DB provider. The finally block closes the connection whether or not the call
                // succeeds.
                conn = new OleDbConnection(connStr);
                conn.Open();

                OleDbCommand cmd = new OleDbCommand(spName, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 300; // 5 mins
                //
                // Add the input parameters (in declared order)
                //
                foreach (string param in parameters.Keys)
                {
                    // AddWithValue infers the parameter type from the value, and every value here
                    // is a string, so the procedure receives each parameter as text.
                    cmd.Parameters.AddWithValue(param, parameters[param]);
                }

                // ExecuteScalar returns the first column of the first row the procedure yields, or
                // null when there is none; null becomes an empty response below.
                procReturn = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                // The failure is rethrown with a message that names the procedure; only the
                // original error text is carried over, not the exception itself.
                throw new Exception("Execution of stored procedure " + "'" + spName + "' failed with error: " + "'" + ex.Message + "'");
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            if (procReturn != null)
            {
                return procReturn.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public override Guid ActionTypeID()
        {
            return new Guid("6C8F8992-D770-4309-9BDD-1911014565F2");
        }
    }
}
