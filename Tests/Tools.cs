using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    static class Tools
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Tools).Assembly.Location), "../../../.."));

        /// <summary>Makes a new folder holding a throwaway self-signed certificate, cert.pem and key.pem, for CN=Test-Signer.</summary>
        public static string NewCertificate()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, error;
            if (Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=Test-Signer -keyout " + dir + "/key.pem -out " + dir + "/cert.pem", out error) != 0)
                throw new IOException(error);
            return dir;
        }

        /// <summary>Runs a program to its end and returns its exit code; standard error is collected in error.</summary>
        public static int Run(string file, string arguments, out string error, IDictionary<string, string> environment = null)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true };
            foreach (var pair in environment ?? new Dictionary<string, string>())
                info.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = Process.Start(info))
            {
                error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
