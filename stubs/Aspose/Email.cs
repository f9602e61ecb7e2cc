// Stand-in for Aspose.Email (and Aspose.Email.Mail), a paid library that is not served here.
// It has only the members that EmailAction calls. Its licence always refuses, so the MHT-body
// email ends there; the message members only hold what is set on them.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Email
{
    /// <summary>
    /// Refuses every licence: no key is made for it and none is let through.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The licence '" + licenseName + "' was refused: this is a stand-in for Aspose.Email, which is not installed.");
        }
    }
}

namespace Aspose.Email.Mail
{
    public enum MessageFormat
    {
        Mht
    }

    public class MailAddress
    {
        public MailAddress(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }

    /// <summary>
    /// Addresses given as one comma-separated list.
    /// </summary>
    public class MailAddressCollection : List<MailAddress>
    {
        public void Add(string addresses)
        {
            foreach (string address in addresses.Split(','))
            {
                Add(new MailAddress(address.Trim()));
            }
        }
    }

    public class Attachment
    {
        public Attachment(Stream stream, string mediaType)
        {
        }

        public string Name { get; set; }
    }

    public class MailMessage : IDisposable
    {
        public MailMessage()
        {
            To = new MailAddressCollection();
            Bcc = new MailAddressCollection();
            ReplyToList = new MailAddressCollection();
            Attachments = new List<Attachment>();
        }

        public static MailMessage Load(Stream stream, MessageFormat format)
        {
            throw new NotSupportedException("Aspose.Email is not installed: MHT documents cannot be read.");
        }

        public string Subject { get; set; }
        public MailAddress From { get; set; }
        public MailAddressCollection To { get; private set; }
        public MailAddressCollection Bcc { get; private set; }
        public MailAddressCollection ReplyToList { get; private set; }
        public string TextBody { get; set; }
        public List<Attachment> Attachments { get; private set; }

        public void Dispose()
        {
        }
    }

    public class SmtpClient : IDisposable
    {
        public SmtpClient(System.Configuration.Configuration configuration)
        {
        }

        public void Send(MailMessage message)
        {
            throw new NotSupportedException("Aspose.Email is not installed: messages cannot be sent.");
        }

        public void Dispose()
        {
        }
    }
}
