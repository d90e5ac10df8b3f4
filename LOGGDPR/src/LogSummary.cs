/*
 * Holds the rows read for one upload; HasRowsToSend is true only for a non-null, non-empty list.
 */
using System.Collections.Generic;

namespace LOGGDPR
{
    public class LogSummary
    {
        public bool HasRowsToSend()
        {
            return ToSendRows != null && ToSendRows.Count > 0;
        }

        public List<Log> ToSendRows { get; set; }
    }
}
