/*
 * Sends an email built from action inputs and the job's documents. The constructor registers the
 * action type and eight attributes under fixed GUIDs. Run gathers the inputs and requires a
 * subject, a sender and a body, given either as text or as the name of an .mht document. When a
 * body document is named, it builds an Aspose.Email message, loads the matching .mht as the body,
 * and attaches the other non-.mht documents. Otherwise it builds an HTML System.Net.Mail message
 * that attaches every document. Errors are recorded through properties.AddMessage and returned as
 * a Failure result, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Cybevex.QAWizard;
using Cybevex.Delivery;
using System.Configuration.Provider;
using Cybevex.Submission;

namespace Cybevex.Action
{
    /// <summary>
    /// Send Email Action
    /// </summary>
    public class EmailAction : ActionProvider
    {
        /// <summary>
        /// Also returned by ActionTypeID, so registration and lookup use the same id.
        /// </summary>
        Guid m_ActionType = new Guid("230DD56C-0018-4D49-945E-5B6E5B08EAF6");
        Guid m_AttributeAddressTo = new Guid("1CFC7329-3410-4FFF-B979-7E8703403CE3");
        Guid m_AttributeAddressFrom = new Guid("34BA9167-353E-4B91-8796-0167E15252D4");
        Guid m_AttributeEmailBody = new Guid("92380C66-D038-44D7-A6DA-A52A2CD202A0");
        Guid m_AttributeSubjectLine = new Guid("580C5529-5A20-4E2C-B80E-53563E62E1E5");
        Guid m_AttributeAddressBcc = new Guid("345109CB-2216-4FEE-88B3-ABB78BBC3A73");
        Guid m_AttributeMhtBodyDocument = new Guid("6A6B97F6-8EAA-4CEE-AA82-48A9BA6FDFAA");
        Guid m_AttributeReplyTo = new Guid("8F5A151B-44CB-4552-9AC1-A7519EA5ED2E");

        public EmailAction()
        {
            RegisterActionType(m_ActionType, "Send Email", false);
            // To and BCC pass 0 where the rest pass 1; Run collects repeated inputs for these two
            // into lists, and for every other attribute the last value wins.
            RegisterActionAttribute(m_ActionType, m_AttributeAddressTo, "Address To", 0, true);
            RegisterActionAttribute(m_ActionType, m_AttributeAddressFrom, "Address From", 1, true);
            RegisterActionAttribute(m_ActionType, m_AttributeEmailBody, "Email Body", 1, false);
            RegisterActionAttribute(m_ActionType, m_AttributeSubjectLine, "Subject Line", 1, false);
            RegisterActionAttribute(m_ActionType, m_AttributeAddressBcc, "Address BCC", 0, false);
            RegisterActionAttribute(m_ActionType, m_AttributeMhtBodyDocument, "Mht Body Document", 1, false);
            RegisterActionAttribute(m_ActionType, m_AttributeReplyTo, "Reply To", 1, false);
        }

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

        public override System.Web.UI.WebControls.WebControl CustomUI(ActionProperties properties)
        {
            // SupportsUI is false, so this is just an empty placeholder.
            return new WebControl(HtmlTextWriterTag.Span);
        }

        public override ActionResult Run(ActionProperties properties)
        {
            // Starts as Success and each failed check flips it; the checks do not stop early, so
            // one run reports every missing value.
            ActionResult result = new ActionResult();
            result.Result = ActionResultType.Success;
            String addressFrom = "";
            String bodyText = "";
            String subject = "";
            String bodyDocument = "";
            List<String> bccAddresses = new List<string>();
            List<String> addresses = new List<string>();
            String replyTo = "";

            try
            {
                foreach (ActionInput item in properties.ActionInputs)
                {
                    if (item.ElementTypeId == m_AttributeSubjectLine)
                    {
                        subject = item.OutputValue;
                    }

                    else if (item.ElementTypeId == m_AttributeAddressTo)
                    {

                        // To addresses are deduplicated by exact string match; BCC values are not,
                        // so a repeated BCC is added twice.
                        if (!addresses.Contains(item.OutputValue))
                        {
                            addresses.Add(item.OutputValue);
                        }
                    }

                    else if (item.ElementTypeId == m_AttributeAddressFrom)
                    {
                        addressFrom = item.OutputValue;
                    }

                    else if (item.ElementTypeId == m_AttributeEmailBody)
                    {
                        bodyText = item.OutputValue;
                    }

                    else if (item.ElementTypeId == m_AttributeAddressBcc)
                    {
                        bccAddresses.Add(item.OutputValue);
                    }

                    else if (item.ElementTypeId == m_AttributeMhtBodyDocument)
                    {
                        bodyDocument = item.OutputValue;
                    }
                    else if (item.ElementTypeId == m_AttributeReplyTo)
                    {
                        replyTo = item.OutputValue;
                    }
                }

                if (String.IsNullOrEmpty(subject))
                {
                    properties.AddMessage("No Subject supplied. Check action properties in Design.", "Send Email Action Error");
                    result.Result = ActionResultType.Failure;
                }

                if (String.IsNullOrEmpty(addressFrom))
                {
                    properties.AddMessage("No From Address supplied. Check action properties in Design.", "Send Email Action Error");
                    result.Result = ActionResultType.Failure;
                }

                // Either body text or a body document name is enough.
                if (String.IsNullOrEmpty(bodyText) && string.IsNullOrEmpty(bodyDocument))
                {
                    properties.AddMessage("No Email Body supplied. Check action properties in Design.", "Send Email Action Error");
                    result.Result = ActionResultType.Failure;
                }

                // Nothing is built or sent unless every check above passed.
                if (result.Result != ActionResultType.Failure)
                {
                    //See if an mht body document was specified
                    if (!string.IsNullOrEmpty(bodyDocument))
                    {
                        //Load a license for Aspose Email
                        Aspose.Email.License l = new Aspose.Email.License();
                        // The license is set before any Aspose message object is created.
                        l.SetLicense("Aspose.Total.lic");

                        //Create an Aspose mail message
                        Aspose.Email.Mail.MailMessage aMsg = null;

                        //Get the mht document
                        Model.Document mhtDoc = null;
                        // Matches by display name ignoring case and by an exact ".mht" extension;
                        // the first match wins.
                        foreach (Model.Document doc in properties.Documents)
                        {
                            if (String.Compare(doc.DisplayName, bodyDocument, true) == 0 && doc.Extension == ".mht")
                            {
                                mhtDoc = doc;
                                break;
                            }
                        }

                        if (mhtDoc != null)
                        {
                            //Load the mht document into the body of the email
                            System.IO.MemoryStream Ms = new System.IO.MemoryStream(properties.GetDocumentBinary(mhtDoc));
                            aMsg = Aspose.Email.Mail.MailMessage.Load(Ms, Aspose.Email.Mail.MessageFormat.Mht);
                        }

                        // If no document matched, the email goes out as a blank message carrying
                        // only the text body, if one was given.
                        if (aMsg == null)
                        {
                            aMsg = new Aspose.Email.Mail.MailMessage();
                        }

                        aMsg.Subject = subject;
                        aMsg.From = new Aspose.Email.Mail.MailAddress(addressFrom);
                        if(addresses.Count > 0)
                        {
                            aMsg.To.Add(string.Join(",", addresses));
                        }

                        if (bccAddresses.Count > 0)
                        {
                            aMsg.Bcc.Add(string.Join(",", bccAddresses));
                        }

                        // The text body is set only when given, so otherwise the loaded mht
                        // content stays the sole body.
                        if(!string.IsNullOrEmpty(bodyText))
                        {
                            aMsg.TextBody = bodyText;
                        }

                        if (!String.IsNullOrEmpty(replyTo))
                        {
                            aMsg.ReplyToList.Add(new Aspose.Email.Mail.MailAddress(replyTo));
                        }

                        //Deal with any other documents as attachments
                        foreach (Model.Document doc in properties.Documents)
                        {
                            // Skips the body document and every other .mht file; the plain-mail
                            // path below attaches all documents.
                            if ((mhtDoc == null || mhtDoc.DocumentId != doc.DocumentId) && doc.Extension != ".mht")
                            {
                                //Add as an attachment
                                System.IO.MemoryStream Ms = new System.IO.MemoryStream(properties.GetDocumentBinary(doc));
                                Aspose.Email.Mail.Attachment docAttach = new Aspose.Email.Mail.Attachment(Ms, "application/octetstream");
                                // GetCleanFilename strips characters that are invalid in file
                                // names, so a display name "Sales/Q1" with extension ".pdf"
                                // becomes "SalesQ1.pdf".
                                docAttach.Name = GetCleanFilename(doc.DisplayName) + doc.Extension;
                                aMsg.Attachments.Add(docAttach);
                            }
                        }

                        //Send the email
                        Aspose.Email.Mail.SmtpClient sendm = null;
                        // Under ASP.NET the SMTP settings come from the site's root web.config;
                        // otherwise from the running executable's config.
                        if (System.Web.Hosting.HostingEnvironment.IsHosted)
                        {
                            sendm = new Aspose.Email.Mail.SmtpClient(System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~/"));
                        }
                        else
                        {
                            sendm = new Aspose.Email.Mail.SmtpClient(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None));
                        }

                        using (sendm)
                        {
                            // A send error is recorded rather than rethrown, and the message is
                            // disposed whether or not sending succeeded.
                            try
                            {
                                sendm.Send(aMsg);
                            }
                            catch (Exception myEx)
                            {
                                properties.AddMessage(myEx.Message, "Send Email Action Error");
                                result.Result = ActionResultType.Failure;
                            }
                            finally
                            {
                                aMsg.Dispose();
                            }
                        }
                    }
                    else
                    {
                        //Not sending an mht document, so work with the rich text
                        System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
                        message.Subject = subject;
                        message.Body = bodyText;
                        message.From = new System.Net.Mail.MailAddress(addressFrom);
                        message.IsBodyHtml = true;
                        message.BodyEncoding = System.Text.Encoding.UTF8;
                        if(addresses.Count > 0)
                        {
                            message.To.Add(string.Join(",", addresses));
                        }

                        if (bccAddresses.Count > 0)
                        {
                            message.Bcc.Add(string.Join(",", bccAddresses));
                        }

                        if (!String.IsNullOrEmpty(replyTo))
                        {
                            message.ReplyToList.Add(new System.Net.Mail.MailAddress(replyTo));
                        }

                        //Deal with any other documents as attachments
                        foreach (Model.Document doc in properties.Documents)
                        {
                            //Add as an attachment
                            System.IO.MemoryStream Ms = new System.IO.MemoryStream(properties.GetDocumentBinary(doc));
                            System.Net.Mail.Attachment docAttach = new System.Net.Mail.Attachment(Ms, new System.Net.Mime.ContentType("application/octet-stream"));
                            docAttach.Name = GetCleanFilename(doc.DisplayName) + doc.Extension;
                            message.Attachments.Add(docAttach);

                        }

                        // The parameterless client takes its host and credentials from the
                        // application's mail settings.
                        System.Net.Mail.SmtpClient sendm = new System.Net.Mail.SmtpClient();

                        using (sendm)
                        {
                            try
                            {
                                sendm.Send(message);
                            }
                            catch (Exception myEx)
                            {
                                properties.AddMessage(myEx.Message, "Send Email Action Error");
                                result.Result = ActionResultType.Failure;
                            }
                            finally
                            {
                                message.Dispose();
                            }
                        }
                    }
                }


            }
            catch (Exception myEx)
            {
                properties.AddMessage(myEx.Message, "Send Email Action Error");
                result.Result = ActionResultType.Failure;
            }

            return result;  
        }

        /// <summary>
        /// Builds a character class from Path.GetInvalidFileNameChars, escaped for regex, and
        /// removes every match; a null name throws, which Run's outer catch reports.
        /// </summary>
        String GetCleanFilename(String name)
        {
            //	Get a string with all invalid chars
            string strRegex = System.Text.RegularExpressions.Regex.Escape(new String(System.IO.Path.GetInvalidFileNameChars()));

            //	Create regex class with pattern containing invalids
            string strPattern = string.Format("[{0}]", strRegex);

            name = System.Text.RegularExpressions.Regex.Replace(name, strPattern, "");

            return name;
        }

    }
}
