/*
 * Lets a user type an email address and receive every document of a job, zipped into one
 * attachment. CreateChildControls builds a text box, a Send button and a hidden status label, and
 * wires the button's Click to btnSend_Click. The job id, user id and sender address go through the
 * property setters into private fields. OnPreRender copies those fields into ViewState, and OnLoad
 * reads them back on the next request for any field still unset. The property getters read only
 * ViewState, so they return values only once an earlier request has stored them. btnSend_Click
 * writes the zip to a temp file, attaches it, sends it and deletes the file.
 */
using Cybevex.Controller;
using System;
using System.Web.UI.WebControls;
using Cybevex.QAWizard;

namespace Cybevex.Action
{
    public class DownloadPageEmailUI : CompositeControl
    {
        private Button btnSend;
        private TextBox txtSend;
        private Label lblEmailSent;

        /// <summary>
        /// Backing values for the properties, filled by the setters or restored from ViewState in
        /// OnLoad; the click handler reads m_EmailFrom directly but reads the ids through the
        /// getters.
        /// </summary>
        private Guid m_JobId;
        private String m_EmailFrom;
        private Guid m_UserGuid;

        public Guid UserGuid
        {
            get
            {
                // ViewState's indexer yields null for a missing key, so calling this before any
                // OnPreRender has stored "UserGuid" throws on ToString.
                return new System.Guid(this.ViewState["UserGuid"].ToString());
            }
            set
            {
                m_UserGuid = value;
            }
        }

        public Guid JobId
        {
            get
            {
                return new System.Guid(this.ViewState["JobId"].ToString());
            }
            set
            {
                m_JobId = value;
            }
        }

        public String EmailFrom
        {
            get
            {
                return this.ViewState["EmailFrom"].ToString();
            }
            set
            {
                m_EmailFrom = value;
            }
        }

        /// <summary>
        /// Writes bare table rows, so the control must sit inside a table; styling and button text
        /// are applied here, each time it renders.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            this.AddAttributesToRender(writer);

            txtSend.CssClass = "field";
            txtSend.Width = new Unit(300);
            btnSend.CssClass = "button";
            btnSend.Text = "Send";

            writer.Write("<tr><td class=\"cell-heading\">Email Documents</td></tr>");
            writer.Write("<tr><td class=\"cell-normal\">Email Address<br>");

            txtSend.RenderControl(writer);
            btnSend.RenderControl(writer);
            lblEmailSent.RenderControl(writer);

            writer.Write("</td></tr>");
        }

        private void btnSend_Click(Object source, EventArgs e)
        {
            // An empty box sends nothing and leaves the label as it was.
            if(txtSend.Text.Length > 0)
            {
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
                try
                {
                    message.Subject = "Word Attachments";
                    message.To.Add(txtSend.Text.Replace(";", ","));
                    message.From = new System.Net.Mail.MailAddress(m_EmailFrom);
                    message.BodyEncoding = System.Text.Encoding.UTF8;
                    // Mono's SmtpClient cannot send attachments with a null body.
                    message.Body = string.Empty;
                }
                catch
                {
                    lblEmailSent.Text = "Invalid email address";
                    lblEmailSent.Visible = true;
                    return;
                }

                String emailFileName;
                // The zip is named after the first document's id, so the job must have at least
                // one document for this user.
                Model.DocumentCollection vDocuments = DocumentController.GetDocumentsByJobId(JobId, UserGuid);
                String zipFileName = GeneralFunctions.GetTempFolder() + vDocuments[0].DocumentId.ToString() + ".zip";
                System.IO.FileStream zipFile = System.IO.File.Create(zipFileName);
                ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutput = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(zipFile);

                // Entries are numbered from 1 in collection order; an .xml document is renamed to
                // .doc, so a second document with extension .xml becomes "Document2.doc".
                int i = 0;
                foreach (Model.Document vDocument in vDocuments)
                {
                    i++;
                    if (vDocument.Extension == ".xml")
                    {
                        emailFileName = "Document" + i + ".doc";
                    }
                    else
                    {
                        emailFileName = "Document" + i + vDocument.Extension;
                    }

                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(emailFileName);
                    byte[] binaryData = DocumentController.GetBinary(UserGuid, vDocument.DocumentId, vDocument.Extension, JobId);

                    zipOutput.PutNextEntry(entry);
                    zipOutput.Write(binaryData, 0, binaryData.Length);
                }

                // Finish writes the zip directory, and both streams must be closed before
                // Attachment reopens the file by path.
                zipOutput.Finish();
                zipOutput.Close();
                zipFile.Close();

                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(zipFileName);

                // The recipient sees "Documents.zip" instead of the temp name built from the
                // document id.
                attachment.ContentDisposition.FileName = "Documents.zip";
                // Mono names the attachment after its Name, over the disposition's file name.
                attachment.Name = "Documents.zip";

                //send mail
                message.Attachments.Add(attachment);


                System.Net.Mail.SmtpClient sendm = new System.Net.Mail.SmtpClient();
                using (sendm)
                {
                    // Any send failure shows one generic message; finally disposes the message and
                    // attachment, releasing the zip file so the Delete below can remove it.
                    try
                    {
                        sendm.Send(message);
                        lblEmailSent.Text = "Email has been sent with documents attached";
                        lblEmailSent.Visible = true;
                    }
                    catch
                    {
                        lblEmailSent.Text = "Error sending email";
                        lblEmailSent.Visible = true;
                    }
                    finally
                    {
                        message.Dispose();
                        attachment.Dispose();
                    }
                    System.IO.File.Delete(zipFileName);
                }
            }
        }

        /// <summary>
        /// Fixed IDs let posted text and the button click map back to these controls on postback.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            btnSend = new System.Web.UI.WebControls.Button();
            btnSend.ID = "btnSend";

            txtSend = new System.Web.UI.WebControls.TextBox();
            txtSend.ID = "txtSend";

            lblEmailSent = new System.Web.UI.WebControls.Label();
            lblEmailSent.ID = "lblEmailSent";
            // Stays hidden until the click handler sets text and shows it.
            lblEmailSent.Visible = false;

            btnSend.Click += new EventHandler(btnSend_Click);

            this.Controls.Add(btnSend);
            this.Controls.Add(txtSend);
            this.Controls.Add(lblEmailSent);
        }

        /// <summary>
        /// Only makes sure the children exist, instead of clearing and rebuilding them.
        /// </summary>
        protected override void RecreateChildControls()
        {
            this.EnsureChildControls();
        }

        /// <summary>
        /// On a first request ViewState has no entries, so every field must be set before Load or
        /// the matching ToString throws; on postback only unset fields are restored.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (m_JobId == Guid.Empty)
            {
                m_JobId = new System.Guid(this.ViewState["JobId"].ToString());
            }

            if (m_UserGuid == Guid.Empty)
            {
                m_UserGuid = new System.Guid(this.ViewState["UserGuid"].ToString());
            }

            if (m_EmailFrom == null)
            {
                m_EmailFrom = this.ViewState["EmailFrom"].ToString();
            }


            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            this.ViewState["JobId"] = m_JobId.ToString();
            this.ViewState["UserGuid"] = m_UserGuid.ToString();
            this.ViewState["EmailFrom"] = m_EmailFrom;

            base.OnPreRender(e);
        }
    }
}
