/*
 * Prints generated Word and PowerPoint documents through Aspose on a printer chosen from three
 * layers of settings. Initialize stores configured defaults for printer, copies, tray and duplex.
 * Run starts from those defaults, lets the connector settings override them, and then lets the
 * action's own inputs override again. The resolved values fill one PrinterSettings object. Each
 * supported document is loaded from its bytes and printed once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing.Printing;

using Cybevex.QAWizard;
using Cybevex.Model;
using Cybevex.Controller;
using System.Configuration.Provider;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

using Aspose.Words;
using Aspose.Slides.Pptx;
using Aspose.Slides;

namespace Cybevex.Action
{
    /// <summary>
    /// Print Action
    /// Prints the generated documents to the server default printer.
    /// </summary>
    public class PrintAction : ActionProvider
    {
        private Guid m_ActionType = new Guid("D3F8B0A0-754A-4CAF-B840-B75377577890");
        private Guid m_ActionOptionName = new Guid("2AB63291-6CBB-4EB6-A3A1-D5B9061EA791");
        private Guid m_ActionOptionCopies = new Guid("ABD51937-86C8-4576-8B37-75C15F5C92E3");
        private Guid m_ActionOptionTray = new Guid("F1BBC234-17DF-4B39-83FA-B220A04F7183");
        private Guid m_ActionDuplex = new Guid("AB252F08-3FE7-4D3A-A447-0B4134A5622A"); 
        
        /// <summary>
        /// Duplex is held as an integer code: 1 is simplex, 2 vertical, 3 horizontal, and anything
        /// else is the printer default, as mapped by the switch in Run.
        /// </summary>
        private int m_Duplex = 0;
        
        //Connector Settings
        private Guid m_SettingsType = new Guid("c8f07d32-53ad-400c-86a2-65e2544496ad");
        private Guid m_SettingsElementPrinter = new Guid("1754f02e-0ce8-47ec-97b8-c1eeaee674c9");
        private Guid m_SettingsElementCopies = new Guid("d83781cb-8ae4-495c-8669-4604f0f9ec67");
        private Guid m_SettingsElementTrayName = new Guid("8585d2b7-de77-4448-94f5-85329488c058");
        private Guid m_SettingsElementDuplex = new Guid("cb23b98b-0442-48cc-ace9-f8a8ce704239");

        /// <summary>
        /// These defaults come from the provider configuration. If the printer name stays empty
        /// here, a later layer must fill it or Run fails.
        /// </summary>
        private string m_PrinterName = "";
        private int m_Copies = 1;
        private string m_TrayName = "";

        public PrintAction()
        {
            RegisterConnectorSettingsType(m_SettingsType, "Printer");
            RegisterConnectorSettingsElementType(m_SettingsElementPrinter, m_SettingsType, "Default Printer Name", false, 1, null);
            RegisterConnectorSettingsElementType(m_SettingsElementCopies, m_SettingsType, "Default Copies", false, 2, null);
            RegisterConnectorSettingsElementType(m_SettingsElementTrayName, m_SettingsType, "Default Tray Name", false, 3, null);
            RegisterConnectorSettingsElementType(m_SettingsElementDuplex, m_SettingsType, "Default Duplex", false, 4, null);

            RegisterActionType(m_ActionType, "Print", false);
            RegisterActionAttribute(m_ActionType, m_ActionOptionName, "Printer Name", 1, false);
            RegisterActionAttribute(m_ActionType, m_ActionOptionCopies, "Copies", 1, false);
            RegisterActionAttribute(m_ActionType, m_ActionOptionTray, "Tray Name", 1, false);
            RegisterActionAttribute(m_ActionType, m_ActionDuplex, "Duplex", 1, false);           
        }

        #region Implemented Methods
        public override Guid ActionTypeID()
        {
            return m_ActionType;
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
            // This one PrinterSettings object is configured once and shared by every document
            // printed in the run.
            PrinterSettings ps = new PrinterSettings();

            List<Guid> printedDocs = new List<Guid>();

            string printerName = m_PrinterName;
            int copies = m_Copies;
            string trayName = m_TrayName;
            int duplex = m_Duplex;

            ActionResult output = new ActionResult();
            output.Result = ActionResultType.SUCCESS;
            bool foundTray = false;

            try
            {
                // Connector settings override the configured defaults only where they hold a
                // usable value.
                ConnectorSettingsElementTypeCollection connectorSettingsElementTypes = ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(m_SettingsType);
                if (!string.IsNullOrEmpty(connectorSettingsElementTypes[m_SettingsElementPrinter].ElementValue))
                {
                    printerName = connectorSettingsElementTypes[m_SettingsElementPrinter].ElementValue;
                }
                // TryParse writes 0 into copies when it fails, so the configured default is
                // restored here. An empty or missing connector value therefore keeps m_Copies
                // rather than giving zero copies.
                bool connectorCopiesParsed = int.TryParse(connectorSettingsElementTypes[m_SettingsElementCopies].ElementValue, out copies);
                if (!connectorCopiesParsed)
                {
                   copies = m_Copies;
                }
                if (!string.IsNullOrEmpty(connectorSettingsElementTypes[m_SettingsElementTrayName].ElementValue))
                {
                   trayName = connectorSettingsElementTypes[m_SettingsElementTrayName].ElementValue;
                }
                // The same pattern applies to duplex: a setting that is not a whole number leaves
                // the configured default in place.
                bool connectorDuplexParsed = int.TryParse(connectorSettingsElementTypes[m_SettingsElementDuplex].ElementValue, out duplex);
                if (!connectorDuplexParsed)
                {
                    duplex = m_Duplex;
                }

                // Action inputs override everything above. Convert.ToInt32 turns a null value into
                // 0 but throws on text such as "two", which ends the run with ERROR before
                // anything prints.
                foreach (RoutingOption ro in properties.ActionInputs)
                {
                    if (ro.ElementTypeId == m_ActionOptionName)
                    {
                        printerName = ro.OutputValue;
                    }
                    else if (ro.ElementTypeId == m_ActionOptionCopies)
                    {
                        copies = Convert.ToInt32(ro.OutputValue);
                    }
                    else if (ro.ElementTypeId == m_ActionOptionTray)
                    {
                        trayName = ro.OutputValue;
                    }
                    else if (ro.ElementTypeId == m_ActionDuplex)
                    {
                        duplex = Convert.ToInt32(ro.OutputValue);
                    }
                }
                if (string.IsNullOrEmpty(printerName))
                {
                    throw new ApplicationException("No Printer name provided, check Provider Settings in Manage or Action Settings in Design.");
                }
                // The printer name is set before the tray search, because PaperSources lists the
                // sources of the printer currently named in these settings.
                ps.PrinterName = printerName;
                ps.Copies = (short)copies;
                // For example, a duplex value of 2 selects Duplex.Vertical, while 0 or 7 both fall
                // to Duplex.Default.
                switch (duplex)
                {
                    case 1:
                        ps.Duplex = Duplex.Simplex;
                        break;
                    case 2:
                        ps.Duplex = Duplex.Vertical;
                        break;
                    case 3:
                        ps.Duplex = Duplex.Horizontal;
                        break;
                    default:
                        ps.Duplex = Duplex.Default;
                        break;
                }

                // With no tray name, the printer's default tray is used and no warning is added.
                if (string.IsNullOrEmpty(trayName))
                {
                    foundTray = true;
                }
                else
                {
                    foreach (PaperSource paperSource in ps.PaperSources)
                    {
                        // Tray names match without regard to case, so "tray 2" selects a source
                        // named "Tray 2"; the first match wins.
                        if (paperSource.SourceName.ToLower() == trayName.ToLower())
                        {
                            ps.DefaultPageSettings.PaperSource = paperSource;
                            foundTray = true;
                            break;
                        }
                    }
                }
                if (!foundTray)
                {
                    // A missing tray only adds a warning. The result stays SUCCESS, and printing
                    // goes on with the default source.
                    properties.AddMessage(string.Format("Printer Delivery: Tray ({0}) could not be found. Using default tray.", trayName), 
                        "Print Action Error");
                }

                // This licence call comes before any Aspose document is created below.
                Cybevex.License.LicenseOptions.SetLicense();

                foreach (Cybevex.Model.Document doc in properties.Documents)
                {
                    // printedDocs skips a document id that has already been printed, so a document
                    // listed twice prints once.
                    if (!printedDocs.Contains(doc.DocumentId))
                    {
                        // Extensions are compared exactly, so only lower-case ".doc", ".docx",
                        // ".pptx" and ".ppt" are printed. Any other document is passed over
                        // without a message.
                        if ((doc.Extension == ".doc") || (doc.Extension == ".docx"))
                        {
                            Aspose.Words.Document aspDoc = new Aspose.Words.Document(new MemoryStream(properties.GetDocumentBinary(doc)));

                            aspDoc.Print(ps);

                            printedDocs.Add(doc.DocumentId);
                        }
                        else if (doc.Extension == ".pptx")
                        {
                            // The two PowerPoint formats need different Aspose.Slides classes:
                            // PresentationEx for .pptx and Presentation for .ppt.
                            PresentationEx aspDoc = new PresentationEx(new MemoryStream(properties.GetDocumentBinary(doc)));

                            aspDoc.Print(ps);

                            printedDocs.Add(doc.DocumentId);
                        }
                        else if (doc.Extension == ".ppt")
                        {
                            Presentation aspDoc = new Presentation(new MemoryStream(properties.GetDocumentBinary(doc)));

                            aspDoc.Print(ps);

                            printedDocs.Add(doc.DocumentId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message joins the error text, its inner exception and that exception's own
                // inner exception. A null inner exception is concatenated as an empty string.
                properties.AddMessage(e.Message + " - " + e.InnerException + (e.InnerException != null ? " - " + e.InnerException.InnerException : ""), 
                    "Print Action Error");
                // An error can arrive after some documents have already printed; those prints are
                // not undone.
                output.Result = ActionResultType.ERROR;
            }

            return output;

        }
        #endregion

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            base.Initialize(name, config);

            // Each key is optional, and an empty value keeps the field's initial default. A
            // non-numeric copies or duplex value makes Convert.ToInt32 throw during
            // initialization.
            if (!string.IsNullOrEmpty(config["printerName"]))
            {
                m_PrinterName = config["printerName"];
            }

            if (!string.IsNullOrEmpty(config["copies"]))
            {
                m_Copies = Convert.ToInt32(config["copies"]);
            }

            if (!string.IsNullOrEmpty(config["trayName"]))
            {
                m_TrayName = config["trayName"];
            }

            if (!string.IsNullOrEmpty(config["duplex"]))
            {
                m_Duplex = Convert.ToInt32(config["duplex"]);
            }
        }

        public override System.Web.UI.WebControls.WebControl CustomUI(ActionProperties properties)
        {
            // Returns an empty span because SupportsUI is false.
            return new System.Web.UI.WebControls.WebControl(System.Web.UI.HtmlTextWriterTag.Span);
        }
    }
}
