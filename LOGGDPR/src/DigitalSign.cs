/*
 * Checks that a file carries a valid Authenticode signature and records who issued the signing
 * certificate. Check first extracts the signer certificate, which throws for an unsigned file. It
 * then has WinVerifyTrust validate the signature and chain without UI. Issuer is set from the
 * certificate only when both steps succeed. Any failure returns false with a message in msgErr,
 * except a missing file, which returns false with msgErr left empty.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace LOGGDPR
{
    public class DigitalSign
    {
        public string Issuer { get; private set; }

        // WinVerifyTrust with WINTRUST_ACTION_GENERIC_VERIFY_V2 checks the file's Authenticode
        // signature against its content and the signer's chain against the trusted roots.
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        const int WTD_UI_NONE = 2;
        const int WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile, pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData, pSIPClientData;
            public int dwUIChoice, fdwRevocationChecks, dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData, pwszURLReference;
            public int dwProvFlags, dwUIContext;
            public IntPtr pSignatureSettings;
        }

		public bool Check(string filePath,out string msgErr)
		{
            // Reset on every call, so a failed check leaves Issuer empty rather than holding the
            // issuer of a previously checked file.
            Issuer = string.Empty;
            msgErr = string.Empty;
            X509Certificate2 signCertificate;

			try
			{
				if (!File.Exists(filePath))
				{
					return false;
				}

                signCertificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));

                var fileInfo = new WINTRUST_FILE_INFO { cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = filePath };
                // The file info must be copied into unmanaged memory because WINTRUST_DATA holds
                // only a pointer to it. The block is sized from cbStruct.
                var trustData = new WINTRUST_DATA { cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA)), dwUIChoice = WTD_UI_NONE, dwUnionChoice = WTD_CHOICE_FILE, pFile = Marshal.AllocHGlobal(fileInfo.cbStruct) };
                Marshal.StructureToPtr(fileInfo, trustData.pFile, false);
                // A handle of -1 (INVALID_HANDLE_VALUE) tells WinVerifyTrust there is no
                // interactive user. A result of 0 means trusted, and any other value is an error
                // code.
                int trust = WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, ref trustData);
                // Frees the unmanaged copy of the path string made by StructureToPtr, before the
                // block that holds it is freed.
                Marshal.DestroyStructure(trustData.pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(trustData.pFile);
                if (trust != 0)
                {
                    msgErr = "Firma digitale non valida.";
                    return false;
                }
			}
			catch(Exception e)
			{
                msgErr = "Nessuna firma digitale rilevata.";
                Singleton<LogWriter>.Instance.Write("Eccezione rilevata nella verifica della firma della libreria :");
		        Singleton<LogWriter>.Instance.Write(e.Message);
                return false;
			}


            Issuer = signCertificate.Issuer;
            // Example: "CN=Some CA, O=Org" becomes "Some CA, O=Org". Only the leading CN= is
            // removed, and any further attributes stay.
            if (Issuer.StartsWith("CN="))
            {
                Issuer = Issuer.Substring(3);
            }

			return true;
		}
    }
}
