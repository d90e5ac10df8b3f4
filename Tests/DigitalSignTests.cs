using System.IO;
using LOGGDPR;
using Xunit;

namespace Tests
{
    public class DigitalSignTests
    {
        [Fact]
        public void SignedFileGivesItsIssuer()
        {
            string dir = Tools.NewCertificate(), error;
            Assert.True(0 == Tools.Run("osslsigncode", "sign -certs " + dir + "/cert.pem -key " + dir + "/key.pem -in " + typeof(DigitalSign).Assembly.Location + " -out " + dir + "/signed.exe", out error), error);

            string msg;
            var sign = new DigitalSign();
            Assert.True(sign.Check(dir + "/signed.exe", out msg));
            Assert.Equal("Test-Signer", sign.Issuer);
            Assert.Equal("", msg);
        }

        [Fact]
        public void UnsignedOrMissingFileIsRefused()
        {
            string msg;
            var sign = new DigitalSign();
            Assert.False(sign.Check(typeof(DigitalSign).Assembly.Location, out msg));
            Assert.Equal("Nessuna firma digitale rilevata.", msg);

            Assert.False(sign.Check("/nonexistent/file.exe", out msg));
            Assert.Equal("", msg);
        }
    }
}
