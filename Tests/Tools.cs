using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    static class Tools
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Tools).Assembly.Location), "../../../.."));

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
