/*
 * Drives the example download page over HTTP. It fetches the page, posts its form back with an
 * email address and then reads the resulting mail through EmailActionTests.Received. Each posted
 * form copies the fetched page's inputs, and only the field whose name ends in $txtSend is
 * replaced.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Cybevex.Action.Tests
{
    /// <summary>
    /// The example download page (example/job.xml), served on 127.0.0.1:8080 by scripts/start.sh.
    /// </summary>
    public class DownloadPageTests
    {
        const string Page = "http://127.0.0.1:8080/Default.aspx";

        private static string PostBack(string page, string address)
        {
            NameValueCollection form = new NameValueCollection();
            // Only inputs written in the order type, name, optional id, value are captured; other
            // attribute orders are not posted.
            foreach (Match field in Regex.Matches(page, "<input type=\"(?:hidden|text|submit)\" name=\"([^\"]+)\"(?: id=\"[^\"]*\")? value=\"([^\"]*)\""))
            {
                // The markup holds the values HTML-encoded, so they are decoded to post the raw
                // values back.
                form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
            }
            // The field is found by its $txtSend suffix because its name carries a prefix; this
            // overrides the value the loop copied.
            form[Regex.Match(page, "name=\"([^\"]+\\$txtSend)\"").Groups[1].Value] = address;
            return Encoding.UTF8.GetString(new WebClient().UploadValues(Page, form));
        }

        [Fact]
        public void DownloadPageEmailMailsEveryDocumentOfTheJobAsDocumentsZip()
        {
            // A random address makes the recipient header unique, so Received matches one message.
            string address = Guid.NewGuid().ToString("N") + "@example.com";
            string page = new WebClient().DownloadString(Page);

            Assert.Contains("Email Documents", page);
            Assert.Contains("Email has been sent with documents attached", PostBack(page, address));
            Assert.Contains("Invalid email address", PostBack(page, "not an address"));

            string mail = EmailActionTests.Received("X-RcptTo: " + address);
            // The base64 block after the Documents.zip header and a blank line may contain
            // newlines; FromBase64String ignores them.
            string zip = Regex.Match(mail, "filename=Documents.zip\n\n([A-Za-z0-9+/=\n]+)").Groups[1].Value;
            ZipFile documents = new ZipFile(new MemoryStream(Convert.FromBase64String(zip)));
            // Order is compared too, so Document1.html must come before Document2.txt.
            Assert.Equal(new[] { "Document1.html", "Document2.txt" }, documents.Cast<ZipEntry>().Select(e => e.Name));
        }
    }
}
