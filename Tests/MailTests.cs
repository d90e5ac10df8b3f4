/*
 * Drives ObleLor.Mail against a loopback SmtpReceiver and checks the envelope and message text it
 * produced. The cases cover recipients from To, Cc, Bcc and the sender copy, headers, the HTML
 * body and the attachment, errors gathered in ErrorDescription, the Timeout range, and a TLS
 * upgrade when implicit SSL is asked for.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ObleLor;
using Xunit;

namespace Tests
{
    public class MailTests
    {
        static Mail NewMail(SmtpReceiver receiver)
        {
            // Base settings shared by the tests, pointed at the port the OS chose for the receiver
            // on loopback.
            return new Mail { SMTPServer = "127.0.0.1", SmtpServerPort = receiver.Port, UseDefaultCredentials = false, From = "me@example.it", Subject = "Prova", Body = "Ciao" };
        }

        [Fact]
        public void SendReachesEveryRecipientWithItsParts()
        {
            string attachment = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(attachment, "allegato di prova");
            using (var receiver = new SmtpReceiver())
            {
                var mail = NewMail(receiver);
                mail.DisplayName = "Mario Rossi";
                // Several To addresses go in one string, separated by semicolons, with spaces
                // allowed around them.
                mail.To = "a@example.it; b@example.it";
                mail.Cc = "c@example.it";
                mail.Bcc = "d@example.it";
                mail.IsBodyHtml = true;
                mail.Body = "<b>Ciao</b>";
                mail.Attachments = attachment;
                mail.Send();

                Assert.Equal("", mail.ErrorDescription);
                var message = Assert.Single(receiver.Messages);
                Assert.Equal("me@example.it", message.From);
                // The sender's own address is among the envelope recipients when SaveACopy is left
                // alone; the second test sets it to 0 and the copy disappears.
                Assert.Equal(new[] { "a@example.it", "b@example.it", "c@example.it", "d@example.it", "me@example.it" }, message.Recipients.OrderBy(r => r).ToArray());
                Assert.Contains("From: \"Mario Rossi\" <me@example.it>", message.Data);
                Assert.Contains("Subject: Prova", message.Data);
                Assert.Contains("text/html", message.Data);
                Assert.Contains("<b>Ciao</b>", message.Data);
                Assert.Contains("filename=" + Path.GetFileName(attachment), message.Data);
                // Bcc reaches the envelope but never the message text.
                Assert.DoesNotContain("d@example.it", message.Data);
            }
        }

        [Fact]
        public void ErrorsAreGatheredWithoutThrowing()
        {
            var mail = new Mail { From = "not-an-address" };
            mail.Send();
            // Send reports each problem as a semicolon-ended message appended to ErrorDescription
            // instead of throwing; a missing server, a bad sender and a missing recipient appear
            // in that order.
            Assert.StartsWith("Specificare il server SMTP;L'indirizzo e-mail del mittente è errato;Indicare l'indirizzo e-mail del destinatario;", mail.ErrorDescription);

            using (var receiver = new SmtpReceiver())
            {
                mail = NewMail(receiver);
                mail.To = "wrong;a@example.it";
                mail.AlternateEMailAddress = "alt@example.it";
                mail.SaveACopy = 0;
                mail.Send();
                Assert.Equal("", mail.ErrorDescription);
                var message = Assert.Single(receiver.Messages);
                // The malformed address is dropped while the rest still goes out, and
                // AlternateEMailAddress is added as the first recipient and as the read-receipt
                // address.
                Assert.Equal(new[] { "alt@example.it", "a@example.it" }, message.Recipients.ToArray());
                Assert.Contains("Disposition-notification-to: alt@example.it", message.Data, System.StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void TimeoutOutsideOneTo999IsIgnored()
        {
            var mail = new Mail { Timeout = 30 };
            mail.Timeout = 0;
            mail.Timeout = 1000;
            // Both 0 and 1000 fall outside 1 to 999, so both sets leave the earlier 30 in place.
            Assert.Equal(30, mail.Timeout);
        }

        [Fact]
        public void ImplicitSslSendsThroughStartTls()
        {
            string dir = Tools.NewCertificate(), error;
            // SslStream needs the private key, so the PEM pair is packed into a password-protected
            // PKCS#12 file that X509Certificate2 can load.
            Assert.True(0 == Tools.Run("openssl", "pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:test -inkey " + dir + "/key.pem -in " + dir + "/cert.pem -out " + dir + "/cert.pfx", out error), error);
#pragma warning disable CS0618 // Mono's System.Web.Mail checks the server's certificate through this policy alone
            var policy = ServicePointManager.CertificatePolicy;
            ServicePointManager.CertificatePolicy = new TrustAll();
            try
            {
                using (var receiver = new SmtpReceiver(new X509Certificate2(dir + "/cert.pfx", "test")))
                {
                    var mail = NewMail(receiver);
                    mail.To = "a@example.it";
                    mail.Bcc = "d@example.it";
                    mail.EnableSSL = true;
                    mail.UseImplicitSSL = true;
                    mail.Send();

                    Assert.Equal("", mail.ErrorDescription);
                    var message = Assert.Single(receiver.Messages);
                    // Implicit SSL still ends in a STARTTLS upgrade on this receiver, and Bcc
                    // stays an envelope recipient over TLS.
                    Assert.True(message.Secured);
                    Assert.Equal(new[] { "a@example.it", "d@example.it", "me@example.it" }, message.Recipients.ToArray());
                }
            }
            finally
            {
                // The policy is process-wide, so the earlier one is put back even when an
                // assertion fails.
                ServicePointManager.CertificatePolicy = policy;
            }
        }

        class TrustAll : ICertificatePolicy
        {
            public bool CheckValidationResult(ServicePoint point, X509Certificate certificate, WebRequest request, int problem)
            {
                // Accepts any certificate, which is needed here because the receiver's certificate
                // is self-signed.
                return true;
            }
        }
#pragma warning restore CS0618
    }
}
