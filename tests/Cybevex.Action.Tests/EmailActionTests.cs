/*
 * Runs the send-email action through Job and checks the mail by reading message files from a
 * folder. Each constant is a GUID: the first is the action's routing type and the rest name its
 * inputs, which Job.Input attaches. Received picks the single stored message that contains a
 * marker, and Decoded turns its base64 parts back into text so bodies and attachments can be
 * searched.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cybevex.QAWizard;
using Xunit;

namespace Cybevex.Action.Tests
{
    public class EmailActionTests
    {
        /// <summary>
        /// Passed to new Job as the routing type; the constants below are the input element GUIDs.
        /// </summary>
        const string SendEmail = "230DD56C-0018-4D49-945E-5B6E5B08EAF6";
        const string To = "1CFC7329-3410-4FFF-B979-7E8703403CE3";
        const string From = "34BA9167-353E-4B91-8796-0167E15252D4";
        const string Body = "92380C66-D038-44D7-A6DA-A52A2CD202A0";
        const string Subject = "580C5529-5A20-4E2C-B80E-53563E62E1E5";
        const string Bcc = "345109CB-2216-4FEE-88B3-ABB78BBC3A73";
        const string MhtBody = "6A6B97F6-8EAA-4CEE-AA82-48A9BA6FDFAA";
        const string ReplyTo = "8F5A151B-44CB-4552-9AC1-A7519EA5ED2E";

        /// <summary>
        /// The message that the SMTP server on 127.0.0.1 kept with this subject.
        /// </summary>
        public static string Received(string subject)
        {
            // CYBEVEX_MAILDIR overrides the default root; only its new subfolder is read.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("CYBEVEX_MAILDIR") ?? "/tmp/cybevex/mail", "new");
            // Single throws when no file or several files contain the marker, so each caller puts
            // a GUID into its marker.
            return Directory.GetFiles(folder).Select(File.ReadAllText).Single(m => m.Contains(subject));
        }

        /// <summary>
        /// The base64 parts of a received message, decoded.
        /// </summary>
        public static string Decoded(string mail)
        {
            // For each part whose transfer encoding is base64 (any case), the pattern skips the
            // rest of the headers up to the blank line and captures the base64 lines. The decoded
            // parts are joined in message order.
            return string.Concat(Regex.Matches(mail, @"content-transfer-encoding: base64\r?\n(?:.+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value))));
        }

        [Fact]
        public void SendEmailDeliversTheDocumentsOverSmtp()
        {
            string subject = "Letters " + Guid.NewGuid();
            Job job = new Job(SendEmail)
                .Input(Subject, subject)
                .Input(From, "sender@example.com")
                .Input(Body, "<p>Dear [Name]</p>")
                .Input(To, "[Name]@example.com")
                .Input(To, "ann@example.com")
                .Input(Bcc, "audit@example.com")
                .Input(ReplyTo, "replies@example.com");
            job.Question("Name", "ann");
            // The display name Q1/Report is expected as the filename Q1Report.pdf, without the
            // slash.
            job.Document("Q1/Report", ".pdf", "report");

            ActionResult result = job.Run();
            string mail = Received(subject);

            Assert.Equal(ActionResultType.Success, result.Result);
            Assert.Contains("\nTo: ann@example.com\n", mail);
            Assert.Contains("X-RcptTo: ann@example.com, audit@example.com\n", mail);
            Assert.Contains("Reply-To: replies@example.com", mail);
            Assert.Contains("content-type: text/html", mail);
            Assert.Contains("filename=Q1Report.pdf", mail);
            Assert.Contains("<p>Dear ann</p>", Decoded(mail));
            Assert.Contains("report", Decoded(mail));
        }

        [Fact]
        public void SendEmailReportsEveryMissingValueInOneRun()
        {
            // Subject, From and Body are all missing; each must be reported as its own message, in
            // that order, from one run.
            Job job = new Job(SendEmail).Input(To, "ann@example.com");

            ActionResult result = job.Run();

            Assert.Equal(ActionResultType.Failure, result.Result);
            Assert.Equal("Send Email Action Error: No Subject supplied. Check action properties in Design.\n"
                + "Send Email Action Error: No From Address supplied. Check action properties in Design.\n"
                + "Send Email Action Error: No Email Body supplied. Check action properties in Design.", job.Messages());
        }

        [Fact]
        public void SendEmailReportsASendThatFails()
        {
            // Subject, From and Body are set but no To is given; the run fails and leaves exactly
            // one message.
            Job job = new Job(SendEmail).Input(Subject, "No one").Input(From, "sender@example.com").Input(Body, "Hi");

            ActionResult result = job.Run();

            Assert.Equal(ActionResultType.Failure, result.Result);
            Assert.Single(job.Properties.Wizard.Messages);
            Assert.StartsWith("Send Email Action Error: ", job.Messages());
        }

        [Fact]
        public void MhtBodyDocumentEndsAtTheLicenceRefusal()
        {
            Job job = new Job(SendEmail).Input(Subject, "Mht").Input(From, "sender@example.com").Input(To, "ann@example.com").Input(MhtBody, "Letter");
            // The content is just a MIME header; the run is expected to fail at the licence check.
            job.Document("Letter", ".mht", "MIME-Version: 1.0");

            ActionResult result = job.Run();

            Assert.Equal(ActionResultType.Failure, result.Result);
            Assert.Equal("Send Email Action Error: The licence 'Aspose.Total.lic' was refused: this is a stand-in for Aspose.Email, which is not installed.", job.Messages());
        }
    }
}
