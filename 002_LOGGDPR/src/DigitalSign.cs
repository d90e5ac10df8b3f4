using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace LOGGDPR
{
    public class DigitalSign
    {
        public string Issuer { get; private set; }

		public bool Check(string filePath,out string msgErr)
		{
            Issuer = string.Empty;
            msgErr = string.Empty;
            X509Certificate2 signIssuer;

			try
			{
				if (!File.Exists(filePath))
				{
					return false;
				}

                var cert1 = X509Certificate.CreateFromSignedFile(filePath);
                signIssuer = new X509Certificate2(cert1);
			}
			catch(Exception e)
			{
                msgErr = "Nessuna firma digitale rilevata.";
                Singleton<LogWriter>.Instance.Write("Eccezione rilevata nella verifica della firma della libreria :");
		        Singleton<LogWriter>.Instance.Write(e.Message);
                return false;
			}


            Issuer = signIssuer.Issuer;
            if (Issuer.StartsWith("CN="))
            {
                Issuer = Issuer.Substring(3);
            }

			return true;
		}
    }
}
