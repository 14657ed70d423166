/*
 * Builds HTML email bodies and sends them with a default-constructed SmtpClient. Each SendMail
 * overload passes its arguments to a static body builder, marks the message as HTML and sends it,
 * so any send failure reaches the caller. The builders HTML-encode every inserted value and stamp
 * the current local date.
 */
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System;
using System.Net;

namespace PRIDETIX.Co.In.Infrastructure
{
    public class Common
    {
        /// <summary>
        /// Sends the account credentials to ToMail. The body comes from RegistrationMailToVendor,
        /// and exceptions are rethrown unchanged.
        /// </summary>
        public void SendMail(string ToMail, string Name, string Emailid, string Password)
        {

            try
            {
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage("noreply@mailer.example", ToMail, "YOUR PASSWORD", RegistrationMailToVendor(Name, Emailid, Password));

                // The body is HTML markup, so without this flag recipients would see the raw tags
                // instead of formatted text.
                message.IsBodyHtml = true;
                client.Send(message);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static string RegistrationMailToVendor(string Name, string Emailid, string Password)
        {
            StringBuilder strMsg = new StringBuilder();

            strMsg.Append("<div style='font-size:9.0pt;font-family:\"Arial\",\"sans-serif\"'>");
            // Name is upper-cased before encoding, so "a<b" becomes "A&lt;B". A null Name throws
            // here, before any mail is sent.
            strMsg.AppendLine("<br>Dear " + WebUtility.HtmlEncode(Name.ToUpper()) + ",<br><br>");
            strMsg.AppendLine("<br>Your Emailid and Password is here:<br>");
            strMsg.AppendLine("<br>Your Emailid: " + WebUtility.HtmlEncode(Emailid) + "<br>");
            strMsg.AppendLine("<br>Your Password: " + WebUtility.HtmlEncode(Password) + "<br>");
            // Uses the server's local clock, formatted as two-digit day, two-digit month and
            // four-digit year joined by hyphens.
            strMsg.AppendLine("<br>Date: " + DateTime.Now.ToString("dd-MM-yyyy") + "<br><br>");

            strMsg.Append("</div>");

            return strMsg.ToString();
        }
        /// <summary>
        /// Sends a password reset link. It uses the same sender and subject line as the credentials
        /// mail.
        /// </summary>
        public void SendMail(string ToMail, string Name, string link)
        {

            try
            {
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage("noreply@mailer.example", ToMail, "YOUR PASSWORD", GetMailtoVendor(Name, link));

                message.IsBodyHtml = true;
                client.Send(message);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static string GetMailtoVendor(string Name, string link)
        {
            StringBuilder strMsg = new StringBuilder();

            strMsg.Append("<div style='font-size:9.0pt;font-family:\"Arial\",\"sans-serif\"'>");
            strMsg.AppendLine("<br>Dear " + WebUtility.HtmlEncode(Name.ToUpper()) + ",<br><br>");
            strMsg.AppendLine("<br>Your Password Reset link is here:<br>");
            // The link is encoded both in the href and in the visible text. Encoding escapes
            // quotes, so the link cannot end the single-quoted attribute early. An ampersand
            // becomes &amp;, which the mail client turns back into & when reading the attribute.
            strMsg.AppendLine("<br><a href='" + WebUtility.HtmlEncode(link) + "'>" + WebUtility.HtmlEncode(link) + "</a><br>");
            strMsg.AppendLine("<br>Date: " + DateTime.Now.ToString("dd-MM-yyyy") + "<br><br>");

            strMsg.AppendLine();
            strMsg.Append("</div>");

            return strMsg.ToString();
        }



    }
}
