/*
 * Holds one audit record in managed form. Its reading constructor takes the padded fixed-width
 * fields of an GalroraLog, trims them, turns the action letter into the service's enum, appends the
 * company code to the message and builds the timestamp from the separate date and time fields.
 * Identity is the row id alone.
 */
using System;
using TeamSystem.AgyoPrivacy.Models;

namespace LOGGDPR
{
    /// <summary>
    /// Classe che si fa carico di interpretare il dato sul singolo log.
    /// NB! se avete problemi col mapping da oggetto a stringa potete fare qui la conversione
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Two records are equal when their RowId matches, whatever the other fields hold;
        /// GetHashCode uses the same key so hashed collections agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            Log l = (Log)obj;

            return this.RowId.Equals(l.RowId);
        }

        public override int GetHashCode()
        {
            return this.RowId.GetHashCode();
        }

        public Log()
        {

        }
        public Log(GalroraLog galroraLog)
        {
            // The row id characters must parse as a number, otherwise Convert throws.
            RowId = Convert.ToInt64(galroraLog.rowid);
            Client = galroraLog.client.Trim();
            TeamSystemId = galroraLog.teamsystemid.Trim();
            LocalUser = galroraLog.localuser.Trim();
            Application = galroraLog.applicazion.Trim();
            FunctionProgram = galroraLog.functionProgram.Trim();
            Action = ConvertAction(galroraLog.action);
            Operation = galroraLog.operation;
            // The company code follows the message on a new line, uppercased, inside the fixed
            // Italian label.
            Message = galroraLog.message.Trim() + Environment.NewLine + "(azienda riferimento: " + galroraLog.company.ToUpper() + ")";
            // The date must be yyyyMMdd digits and the time an HHmmss number, read as six digits so
            // that time 93005 yields "09:30:05"; ParseExact throws on anything else.
            string stDateTime = galroraLog.date.Substring(0, 4) + "-" + galroraLog.date.Substring(4, 2) + "-" + galroraLog.date.Substring(6, 2) + " " + galroraLog.time.ToString("D6").Substring(0, 2) + ":" + galroraLog.time.ToString("D6").Substring(2, 2) + ":" + galroraLog.time.ToString("D6").Substring(4, 2);
            TimeStamp = DateTime.ParseExact(stDateTime, "yyyy-MM-dd HH:mm:ss", null);
        }

        /// <summary>
        /// Any letter outside the five mapped ones throws, which stops the reading of the whole
        /// batch in LogSender.
        /// </summary>
        private UserActivityAction ConvertAction(char action)
        {
            switch (action)
            {
                case 'E': return UserActivityAction.Exit;
                case 'I': return UserActivityAction.Enter;
                case 'O': return UserActivityAction.Access;
                case 'M': return UserActivityAction.Mistake; 
                case 'F': return UserActivityAction.Print;
                default: throw new Exception("Operation non prevista!");
            }
        }

        /// <summary>
        /// The setters are private, so only the reading constructor fills these; the parameterless
        /// constructor leaves them at their defaults with a null TimeStamp.
        /// </summary>
        public long RowId { get; private set; }
        public string Client { get; private set; }
        public string TeamSystemId { get; private set; }
        public string LocalUser { get; private set; }
        public string Application { get; private set; }
        public string FunctionProgram { get; private set; }
        public UserActivityAction Action { get; private set; }
        public char Operation { get; private set; }
        public string Message { get; private set; }
        public DateTime? TimeStamp { get; private set; }

    }
}
