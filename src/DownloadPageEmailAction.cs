/*
 * Offers an email option on the download page: the action contributes only a web control, and its
 * Run just reports success. The constructor registers a settings type with two elements, a from
 * address and a run-for-all flag that defaults to "true", plus the action type itself. Initialize
 * requires a non-empty emailFrom in the configuration. CustomUI prefers the from address stored in
 * the settings, falls back to that configured value, and shows the control only while the
 * run-for-all setting reads as true.
 */
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web.UI;
using System.Web.UI.WebControls;

using Cybevex.Model;
using Cybevex.QAWizard;
using Cybevex.Controller;

namespace Cybevex.Action
{
    public class DownloadPageEmailAction : ActionProvider
    {
        private Guid m_SettingsType = new Guid("A58AB8D8-DE6C-40D1-BC0F-930A5E8583F6");
        private Guid m_ConnectorSettingsElementReturnEmail = new Guid("1D3B1395-5531-4A1E-9F33-378CE574FEC3");
        private Guid m_ConnectorSettingsElementRunForAll = new Guid("AD2E30CD-8159-4E7C-8E07-E428719BBFDD");

        private string m_EmailFrom;

        public DownloadPageEmailAction()
        {
            RegisterConnectorSettingsType(m_SettingsType, "Download Page Email");
            RegisterConnectorSettingsElementType(m_ConnectorSettingsElementReturnEmail, m_SettingsType, "From Address", false, 0, null);
            RegisterConnectorSettingsElementType(m_ConnectorSettingsElementRunForAll, m_SettingsType, "Run For All", false, 0, "true");

            RegisterActionType(ActionTypeID(), "Allow Email to be sent from Download Page", true);
        }

        public override Guid ActionTypeID()
        {
            return new Guid("6C7AC48C-3484-4894-B8B2-6A4DDD015979");
        }

        public override bool SupportsUI()
        {
            return true;
        }

        public override bool SupportsRun()
        {
            return false;
        }

        public override WebControl CustomUI(ActionProperties properties)
        {
            ConnectorSettingsElementTypeCollection c;
            WebControl ctrl;
            
            ConnectorSettingsElementTypeCollection eles = ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(m_SettingsType);
            // This lookup sits outside the try below, so a failure while reading the settings
            // leaves this method as an exception. Convert.ToBoolean turns "true" in any case into
            // true, and "false" or a null value into false, which returns the empty span below.
            if (Convert.ToBoolean(eles[m_ConnectorSettingsElementRunForAll].ElementValue))
            {
                DownloadPageEmailUI ctl = new DownloadPageEmailUI();
                string emailFromValue = m_EmailFrom;
                try
                {
                    c = ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(m_SettingsType);
                    if (!string.IsNullOrEmpty(c[m_ConnectorSettingsElementReturnEmail].ElementValue))
                    {
                        emailFromValue = c[m_ConnectorSettingsElementReturnEmail].ElementValue;
                    }

                    // An empty value here means neither the stored setting nor the configured
                    // emailFrom held an address.
                    if (string.IsNullOrEmpty(emailFromValue))
                    {
                        throw new ApplicationException("Download Page Email Router has no from address, Check provider settings in Manage.");
                    }

                    ctl.EmailFrom = emailFromValue;
                    ctl.JobId = properties.JobGuid;
                    ctl.UserGuid = properties.UserGuid;

                    ctrl = ctl;
                }
                catch (Exception e)
                {
                    // The error becomes a wizard error message and an empty span is returned, so
                    // the page still renders without the email control.
                    properties.Wizard.Messages.Add(new Message(e.Message, MessageLevel.Error));
                    ctrl = new WebControl(HtmlTextWriterTag.Span);
                }
            }
            else
            {
                return new WebControl(HtmlTextWriterTag.Span);
            }

            return ctrl;
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            base.Initialize(name, config);

            m_EmailFrom = config["emailFrom"];

            // A missing or empty emailFrom throws ProviderException, so the provider fails to
            // initialize and never runs without a fallback address.
            if (string.IsNullOrEmpty(m_EmailFrom))
            {
                throw new ProviderException("Empty or missing emailFrom");
            }
        }

        public override ActionResult Run(ActionProperties properties)
        {
            ActionResult output = new ActionResult();
            output.Result = ActionResultType.Success;
            return output;
        }
    }
}
