/*
 * Wraps the native calls that walk the pending audit log. OpenConnection counts rows, loads the
 * first row and fetches the contract codes; ReadRow returns the following rows one at a time; and
 * exactly one of DeleteSendedDataAndCloseConnection or CloseConnection ends the session. Every
 * call passes the same hWnd and an integer mode, so the calls must come in that order on one
 * reader.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace LOGGDPR
{
    public class GalroraLogReader
    {
        #region Import GetLogRow from LBUTER32

        [DllImport("LBUTER32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetLogRow(System.IntPtr hWnd, int bCallVBInit, int iMode, System.IntPtr rec);

        [DllImport("LBUTER32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int WriteRec_GDPRStl(System.IntPtr hWnd, Int32 bSuccess, string sDateSuccesfully, int lCounterSent, string sUUID); 

        [DllImport("LBUTER32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetContractInfo(System.IntPtr hWnd, StringBuilder Company, Int32 iLenCompany, StringBuilder Installation, Int32 iLenInstallation, StringBuilder Environment, Int32 iLenEnvironment); 


        [DllImport("SPWDBM32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ushort SpGetLenRec(ushort file);


        #endregion 

        /// <summary>
        /// Static, so every reader shares it and each new reader replaces it with a fresh random
        /// value; all native calls of a session must see the same one.
        /// </summary>
        private static IntPtr hWnd = IntPtr.Zero;
        private StringBuilder _company;
        private StringBuilder _installation;
        private StringBuilder _environment;
        
        public GalroraLogReader()
        {
            Random r = new Random();
            hWnd = new IntPtr(r.Next());
            
        }
        /// <summary>
        ///     Open a connetion whith databse log gdpr and set the firts 'new' row into buffer
        /// </summary>
        /// <returns> rows number</returns>
        public int OpenConnection()
        {
            // Ritorna il numero delle righe disponibili
            int rowNumber = GetLogRow(hWnd, 1, 1, IntPtr.Zero);

            // The count from the first call is overwritten below, so the method returns the result
            // of the mode-3 read instead.
            GalroraLog InitialLog = new GalroraLog();
            IntPtr p = InitialLog.ToPtr();

            rowNumber = GetLogRow(hWnd, 1, 3, p); //Legge Log Appoggio (riga 1)
            Marshal.FreeHGlobal(p);

            // Contract codes are fetched only when a row exists; otherwise Company, Environment
            // and Installation stay empty strings.
            if (rowNumber > 0)
            {
                _company = new StringBuilder(60);
                _installation = new StringBuilder(60);
                _environment = new StringBuilder(60);
                // Each buffer holds 60 characters and its capacity is passed as the length, so the
                // native side must write at most that many.
                GetContractInfo(hWnd, _company, 60, _installation, 60, _environment, 60);
            }
            return rowNumber;
        }

        public String Company
        {
            get
            {
                if (_company!=null)
                {
                    return _company.ToString();
                }
                return String.Empty;
            }
        }
        public String Environment
        {
            get 
            {
                if (_environment!=null)
                {
                    return _environment.ToString();
                }
                return String.Empty;
            }
        }
        public String Installation
        {
            get
            {
                if (_installation!=null)
                {
                    return _installation.ToString();
                }
                return String.Empty;
            }
        }

        /// <summary>
        ///     Close connection and update the Log table log data information
        /// </summary>
        public int CloseConnection()
        {
            // Failure close: flag 0 and no date, count or UUID.
            return DeleteSendedDataAndCloseConnection(false, null, 0, null);           
        }

        /// <summary>
        ///     Close connection and update the Log table log data information
        /// </summary>
        public int DeleteSendedDataAndCloseConnection(bool bSuccess, string sDateSuccesfully, Int32 lCounterSent, string sUUID)
        {
            int rowNumber;

            GalroraLog InitialLog = new GalroraLog();
            IntPtr p = InitialLog.ToPtr();

            // On success the support row is read again into the buffer before the success flag,
            // date, count and UUID are written; mode 4 then closes the file in both cases, and its
            // result is returned.
            if (bSuccess == true)
            {
                rowNumber = GetLogRow(hWnd, 1, 3, p); //Legge Log Appoggio (riga 1)

                WriteRec_GDPRStl(hWnd, 1, sDateSuccesfully, lCounterSent, sUUID);
            }
            else
            {
                WriteRec_GDPRStl(hWnd, 0, null, 0, null);
            }
            
            rowNumber = GetLogRow(hWnd, 1, 4, p); //Chiude il file
            Marshal.FreeHGlobal(p);

            return rowNumber;
        }

        

        /// <summary>
        ///     Return the current row from the buffer
        /// </summary>
        /// <returns> GalroraLog object</returns>
        public GalroraLog ReadRow()
        {
            int rowNumber;            

            // A fresh record and block for each row; FromPtr copies the filled block back and
            // frees it.
            GalroraLog esLog = new GalroraLog();

            IntPtr p = esLog.ToPtr();

            // legge la prima riga successiva
             rowNumber = GetLogRow(hWnd, 1, 2, p);

            // Zero or less means there are no further rows, which ends the loop in
            // LogSender.GetLogSummary.
            if (rowNumber <= 0 )
            {
                Marshal.FreeHGlobal(p);
                return null;
            }

            esLog.FromPtr(p);

            return esLog;
        }
    }
}
