/*
 * Provides an append-only text log that is active only when the DMOn appSetting parses as true.
 * When it doesn't, both writes and the constructor's directory creation are skipped. Each write
 * opens the file, appends one timestamped line and closes it under a per-instance lock, so
 * concurrent callers on the same instance don't interleave lines. Exception writes flatten the
 * inner-exception chain, outermost first. LogWriter fixes the path under the common application
 * data folder, and DigitalSign reaches it through Singleton<LogWriter>.
 */
using System;
using System.IO;
using System.Text;

namespace LOGGDPR
{
    public class BaseLogWriter
    {
        public bool IsDebugModeOn { get; set; }

        private object thisLock = new object();
        string _fileName = string.Empty;

        public BaseLogWriter(string fileName)
        {
            _fileName = fileName;
            // leggo il valore da configurazione
            IsDebugModeOn = ConfigReader.ReadBoolPar("DMOn");
            // controllo la directory
            if (IsDebugModeOn)
            {
                // Path.Combine with a single argument returns it unchanged, so this yields the
                // directory of the log file.
                string dataDir = Path.GetDirectoryName(Path.Combine(fileName));
                if (!Directory.Exists(dataDir))
                {
                    Directory.CreateDirectory(dataDir);
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        // ritorna in kb
        public decimal Lenght()
        {
            FileInfo fi = new FileInfo(FileName);
            if (fi.Exists)
                return ((decimal)fi.Length / 1000);

            return 0;
        }

        private string TimeStamp()
        {
            // Uses local time. In a custom format, "/" and ":" are the current culture's date and
            // time separators, so the output can vary by culture.
            return DateTime.Now.ToString("yyyy/MM/dd/HH:mm:ss");
        }

        public void Write(string context, Exception ex)
        {
            if (!IsDebugModeOn)
                return;

            Write(string.Format("{0} - ERRORE: {1}", context, FormatLifoFullErrMessages(ex)));
        }

        public void Write(string message, params object[] args)
        {
            // Formatting runs before Write(string) checks debug mode, so the format string and
            // args must match even when logging is off.
            Write(String.Format(message, args));
        }


        public void Write(String message)
        {
            if (!IsDebugModeOn)
                return;

            // Mutua esclusione sul file di log
            lock (this.thisLock)
            {
                // open/create/append su file di log 
                using (StreamWriter writer = File.AppendText(this.FileName))
                {
                    writer.WriteLine(TimeStamp() + " " + message);
                }
            }
        }

        public void CleanAll()
        {
            lock (this.thisLock)
            {
                // Deletion ignores debug mode, and it takes the same lock as Write so it can't run
                // in the middle of a write.
                if (File.Exists(this.FileName))
                {
                    File.Delete(this.FileName);
                }
            }
        }

        #region funzioni interne per la formattazione del messaggio contenente gli errori ed eccezioni

        /// <summary>
        /// Recurses through InnerException. For A wrapping B wrapping C, it gives A's block, a
        /// newline, B's block, a newline, then C's block.
        /// </summary>
        private static string FormatLifoFullErrMessages(Exception e)
        {
            if (e == null)
            {
                return String.Empty;
            }

            StringBuilder messageBuilder = new StringBuilder();

            if (e.InnerException != null)
            {
                messageBuilder.Append(FormatFullErrMessage(e));
                messageBuilder.Append(Environment.NewLine);
                messageBuilder.Append(FormatLifoFullErrMessages(e.InnerException));

                return messageBuilder.ToString();
            }

            return FormatFullErrMessage(e);
        }

        private static string FormatFullErrMessage(Exception e)
        {
            if (e == null)
            {
                return String.Empty;
            }

            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.Append(String.Format("Messaggio..: {0}", e.Message));
            messageBuilder.Append(Environment.NewLine);
            // Source may be null, in which case the label is followed by nothing.
            messageBuilder.Append(String.Format("Origine....: {0} ", e.Source));

            return messageBuilder.ToString();
        }
        #endregion

    }

    public class LogWriter : BaseLogWriter
    {
        public LogWriter()
            : base(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelriVel\LogGDPR\LogGDPR.log"))
        {
        }
    }

}
