/*
 * Checks that Common.SendMail and Logger.NotifySystemOps deliver mail to a local netDumbster SMTP
 * server, parsing each captured message with MimeKit to check sender, subject and HTML-encoded
 * body. All tests share one server held in a static field, so each finds its own message by
 * recipient address.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using netDumbster.smtp;
using Xunit;

namespace PRIDETIX.Co.In.Infrastructure.Tests
{
    public class MailTests
    {
        // netDumbster on the port of App.config's mailSettings, for the whole run.
        static readonly SimpleSmtpServer objServer = SimpleSmtpServer.Start(2526);

        static MimeMessage MailTo(string pAddress)
        {
            // Single throws unless exactly one captured message lists the address, so a reused
            // address fails the test.
            SmtpMessage objMail = objServer.ReceivedEmail.Single(m => m.ToAddresses.Any(a => a.Address == pAddress));
            // The raw captured text is turned into UTF-8 bytes so MimeKit can parse the headers
            // and body.
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(objMail.Data)));
        }

        [Fact]
        public void SendMail_Login_SendsEncodedHtml()
        {
            // The "N" format gives 32 hex digits with no hyphens, keeping the address valid and
            // unique on the shared server.
            string strTo = Guid.NewGuid().ToString("N") + "@vendor.example";
            new Common().SendMail(strTo, "Ann & co", "ann<1>@vendor.example", "p\"w<d>");

            MimeMessage objMail = MailTo(strTo);
            Assert.Equal("noreply@mailer.example", ((MailboxAddress)objMail.From.Single()).Address);
            Assert.Equal("YOUR PASSWORD", objMail.Subject);
            // The name is upper-cased before encoding: "Ann & co" becomes "ANN &amp; CO".
            Assert.Contains("Dear ANN &amp; CO,", objMail.HtmlBody);
            Assert.Contains("Your Emailid: ann&lt;1&gt;@vendor.example<br>", objMail.HtmlBody);
            Assert.Contains("Your Password: p&quot;w&lt;d&gt;<br>", objMail.HtmlBody);

            // a refused recipient reaches the caller (netDumbster refuses a quoted local part)
            Assert.Throws<System.Net.Mail.SmtpFailedRecipientsException>(() => new Common().SendMail("\"ann smith\"@vendor.example", "Ann", "ann@vendor.example", "pw"));
        }

        [Fact]
        public void SendMail_ResetLink_SendsEncodedLink()
        {
            string strTo = Guid.NewGuid().ToString("N") + "@vendor.example";
            new Common().SendMail(strTo, "bob", "https://app.example/reset?id=1&key=<x>");

            MimeMessage objMail = MailTo(strTo);
            Assert.Equal("YOUR PASSWORD", objMail.Subject);
            Assert.Contains("Dear BOB,", objMail.HtmlBody);
            // The same encoded link appears as both href and text.
            Assert.Contains("<a href='https://app.example/reset?id=1&amp;key=&lt;x&gt;'>https://app.example/reset?id=1&amp;key=&lt;x&gt;</a>", objMail.HtmlBody);

            // a refused recipient reaches the caller
            Assert.Throws<System.Net.Mail.SmtpFailedRecipientsException>(() => new Common().SendMail("\"bob smith\"@vendor.example", "bob", "https://app.example/reset"));
        }

        [Fact]
        public void NotifySystemOps_MailsTheException()
        {
            string strId = Guid.NewGuid().ToString();
            new Logger().NotifySystemOps(new InvalidOperationException("failed " + strId));

            // A fixed address, so only this test may mail it.
            MimeMessage objMail = MailTo("ops@mailer.example");
            Assert.Contains("System.InvalidOperationException: failed " + strId, objMail.TextBody);
        }
    }
}
