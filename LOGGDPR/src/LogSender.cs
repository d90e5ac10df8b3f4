/*
 * Drives one upload. GetLogSummary reads every pending row from the GalroraLogReader into Log
 * objects, and Send converts them into one header with rows and posts it. The reply decides how
 * the reader's connection is closed: a successful reply marks the rows with the send time, the row
 * count and the returned UUID, while a failed one closes with the failure flag and no marking
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeamSystem.AgyoPrivacy;
using TeamSystem.AgyoPrivacy.Models;
using TeamSystem.AgyoPrivacy.DebugLog;
using AgyoDebugLog = TeamSystem.AgyoPrivacy.Fwk.Singleton<TeamSystem.AgyoPrivacy.DebugLog.LogWriter>;

namespace LOGGDPR
{
    /// <summary>
    /// Classe sender che vi permette di leggere i log. Leggiamo passo per passo i log e li mappiamo verso
    /// la classe Log. Raccolta in gruppo, vengono inviati.
    /// Se l'invio ha funzionato allora viene chiamata la pulizia sul reader che ci permette 
    /// di marcare come erano già stati inviati i log.
    /// </summary>
    public class LogSender
    {
        SenderInfo _senderInfo;
        GalroraLogReader _galroraLogReader;

        public LogSender(SenderInfo senderInfo, GalroraLogReader galroraReader)
        {
            _senderInfo = senderInfo;
            _galroraLogReader = galroraReader;
        }
        private LogSummary GetLogSummary()
        {
            LogSummary ls = new LogSummary();
            ls.ToSendRows = new List<Log>();

            if (_galroraLogReader != null)
            {
                GalroraLog esLog = null;
                // Reads until ReadRow returns null; a row that fails to convert throws here, so
                // nothing is sent in that run.
                do
                {
                    esLog = _galroraLogReader.ReadRow();
                    if (esLog != null)
                    {
                        Log log = new Log(esLog);
                        ls.ToSendRows.Add(log);
                    }
                }
                while (esLog != null);
            }
            return ls;
        }

        public bool Send()
        {
            AgyoDebugLog.Instance.Write(DebugLogMode.Debug, "Reading Log Summary!");
            var logSummary = GetLogSummary();

            AgyoDebugLog.Instance.Write(DebugLogMode.Full, "Read Log Summary!");
            AgyoDebugLog.Instance.Write(DebugLogMode.Debug, "Rows to Send: {0}.", logSummary.ToSendRows.Count);

            return Send(logSummary);
        }

        /// <summary>
        /// The reader must still be open, since both outcomes below close it; this overload can
        /// also take a summary built elsewhere. The result tells whether the service took the upload.
        /// </summary>
        public bool Send(LogSummary logSummary)
        {
            AgyoActLogConverter conv = new AgyoActLogConverter();

            var headLog = conv.CreateAgyoHeadLog(_senderInfo);
            var logRows = conv.CreateLogRows(logSummary.ToSendRows);

            foreach (var logRow in logRows)
            {
                headLog.UserActivityLogRows.Add(logRow);
            }

            // The service sender is disposed when the block ends, after the reader has been
            // closed.
            using (var sender = new UserActivityLogSender())
            {
                AgyoDebugLog.Instance.Write(DebugLogMode.Debug, "Sending Log To Agyo!");
                var response = sender.SendUserActivityLog(headLog);

                if (!response.IsOk())
                {
                    AgyoDebugLog.Instance.Write(DebugLogMode.Full, "Sending failed!");
                    _galroraLogReader.CloseConnection();
                    return false;
                }

                AgyoDebugLog.Instance.Write(DebugLogMode.Debug, "Cleaning Logs!");
                // The date is the current local time in the current culture's default format, and
                // the count is the number of rows in this header.
                _galroraLogReader.DeleteSendedDataAndCloseConnection(true, DateTime.Now.ToString(), headLog.UserActivityLogRows.Count, response.UUID);
            }
            return true;
        }

    }


}
