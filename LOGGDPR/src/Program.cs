/*
 * Entry point of the console job: it hides its own console window, calls CleanAll on the shared
 * LogWriter, writes start and end lines and runs DoJob in between. DoJob opens the native reader,
 * builds the sender identity from ActKeyData and the reader's contract codes, and hands both to
 * LogSender for the upload. The process result is the code passed to Environment.Exit.
 */
using System;
using System.Runtime.InteropServices;

namespace LOGGDPR
{
    public class Program
    {

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        // Import del metodo ShowWindow.
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Win32 ShowWindow commands: 0 hides the window and 5 shows it.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        private static Int32 Main(string[] args)
        {
            Int32 errCode = -1;
            try
            {
                IntPtr myConsoleAppHandle = GetConsoleWindow();

                ShowWindow(myConsoleAppHandle, SW_HIDE);

                Singleton<LogWriter>.Instance.CleanAll();

                Singleton<LogWriter>.Instance.Write("Avvio procedura " + System.AppDomain.CurrentDomain.FriendlyName);

                // Exceptions from reading, converting or uploading land in the catch below, which
                // logs the message and exits with -1.
                errCode = DoJob();

                Singleton<LogWriter>.Instance.Write("Termine procedura " + System.AppDomain.CurrentDomain.FriendlyName);

                System.Environment.Exit(errCode);

                return errCode;
            }
            catch (Exception e)
            {
                Singleton<LogWriter>.Instance.Write("Eccezione " + e.Message + " procedura " + System.AppDomain.CurrentDomain.FriendlyName);

                System.Environment.Exit(errCode);

                return errCode;
            }
        }

        private static int DoJob()
        {
            int result = -1;

            ActKeyData actKeyData = new ActKeyData();

            if (actKeyData == null)
            {
                Singleton<LogWriter>.Instance.Write("Errore in fase di istanziazione della classe ActKeyData.");

                return result;
            }

            GalroraLogReader log = InitializeGalroraLogReader();

            // A null reader means no rows were reported, so no SenderInfo or LogSender is built.
            if (log != null)
            {
                SenderInfo si = new SenderInfo(actKeyData, log.Installation, log.Environment, log.Company);

                LogSender ls = new LogSender(si, log);
                if (ls.Send())
                    result = 0;
            }

            return result;
        }

        private static GalroraLogReader InitializeGalroraLogReader()
        {
            GalroraLogReader galroraLogReader = new GalroraLogReader();

            if (galroraLogReader == null)
            {
                Singleton<LogWriter>.Instance.Write("Errore in fase di istanziazione della classe LogManager.");

                return null;
            }

            // The value OpenConnection returns comes from its reading of the first row, and zero
            // or less is treated as no data.
            int numberRows = galroraLogReader.OpenConnection();

            if (numberRows <= 0)
            {
                Singleton<LogWriter>.Instance.Write("Nessun dato da inviare.");
                return null;
            }

            return galroraLogReader;
        }  

    }
}
