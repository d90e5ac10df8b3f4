/*
 * Signs the LOGGDPR assembly with a throwaway certificate through osslsigncode. It then checks
 * that DigitalSign.Check accepts the file and reports its issuer only when the root is trusted and
 * the bytes are unchanged, and that it refuses unsigned or absent files with their own messages.
 */
using System;
using System.IO;
using LOGGDPR;
using Xunit;

namespace Tests
{
    public class DigitalSignTests
    {
        [Fact]
        public void TrustedUnchangedSignedFileGivesItsIssuer()
        {
            string dir = Tools.NewCertificate(), error;
            Assert.True(0 == Tools.Run("osslsigncode", "sign -certs " + dir + "/cert.pem -key " + dir + "/key.pem -in " + typeof(DigitalSign).Assembly.Location + " -out " + dir + "/signed.exe", out error), error);

            string msg;
            var sign = new DigitalSign();
            // The certificate is self-signed and not yet trusted, so a correct signature still
            // fails.
            Assert.False(sign.Check(dir + "/signed.exe", out msg));
            Assert.Equal("Firma digitale non valida.", msg);

            // The stand-in for WinVerifyTrust trusts the roots in SSL_CERT_FILE.
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", dir + "/cert.pem");
            try
            {
                Assert.True(sign.Check(dir + "/signed.exe", out msg));
                Assert.Equal("Test-Signer", sign.Issuer);
                Assert.Equal("", msg);

                byte[] changed = File.ReadAllBytes(dir + "/signed.exe");
                // Flipping one bit inside the signed image must make the same trusted signature
                // fail.
                changed[1000] ^= 1;
                File.WriteAllBytes(dir + "/changed.exe", changed);
                Assert.False(sign.Check(dir + "/changed.exe", out msg));
                Assert.Equal("Firma digitale non valida.", msg);
            }
            finally
            {
                // The variable is process-wide, so it is cleared even when an assertion fails,
                // keeping it away from other tests.
                Environment.SetEnvironmentVariable("SSL_CERT_FILE", null);
            }
        }

        [Fact]
        public void UnsignedOrMissingFileIsRefused()
        {
            string msg;
            var sign = new DigitalSign();
            Assert.False(sign.Check(typeof(DigitalSign).Assembly.Location, out msg));
            Assert.Equal("Nessuna firma digitale rilevata.", msg);

            // A missing file fails with an empty message rather than the no-signature one.
            Assert.False(sign.Check("/nonexistent/file.exe", out msg));
            Assert.Equal("", msg);
        }
    }
}
