// Stand-in for the Xamarin.Essentials package: Email. The mail goes to the device as one request,
// "mail to <to> cc <cc> subject <subject> attach <path> body <body>", leaving out the empty parts.
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<string> Cc { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>
        /// BodyFormat is never read, so an Html body goes into the request as raw markup; on
        /// Android, Essentials hands an Html body to the mail app as formatted text.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            var text = new StringBuilder("mail");
            if (message != null)
            {
                if (message.To?.Count > 0)
                    text.Append(" to ").Append(string.Join(", ", message.To));
                if (message.Cc?.Count > 0)
                    text.Append(" cc ").Append(string.Join(", ", message.Cc));
                if (!string.IsNullOrEmpty(message.Subject))
                    text.Append(" subject ").Append(message.Subject);
                if (message.Attachments != null)
                    foreach (var attachment in message.Attachments)
                        text.Append(" attach ").Append(attachment.FullPath);
                if (!string.IsNullOrEmpty(message.Body))
                    text.Append(" body ").Append(message.Body);
            }
            DeviceRequests.Report(text.ToString());
            return Task.CompletedTask;
        }
    }
}
