/*
 * Turns the job's own records into the privacy service's models: CreateAgyoHeadLog fills a header
 * from SenderInfo, and CreateLogRows maps each Log to a row. LogSender then appends those rows to
 * that header before the upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeamSystem.AgyoPrivacy;
using TeamSystem.AgyoPrivacy.Models;

namespace LOGGDPR
{
    internal class AgyoActLogConverter
    {
        internal UserActivityLog CreateAgyoHeadLog(SenderInfo si)
        {
            return new UserActivityLog()
            {
               Product = si.ProductName,
               VatCode = si.VatCode,
               TaxId = si.TaxId,
               License = si.Licence,
               Owner = si.Owner,
               Tenant = si.Tenant,
               SystemInstallation = si.SystemInstallation,
               Hostname = si.Hostname,
               CompanyCode = si.TsIdCompanyCode,
               EnvironmentCode = si.TsIdEnvironmentCode,
               InstallationCode = si.TsIdInstallationCode,
            };
        }

        internal List<UserActivityLogRow> CreateLogRows(List<Log> logs)
        {
            // ToList runs every mapping here, so one record with an unexpected operation code
            // throws out of this method and no rows are returned.
            return logs.Select(x => MapLog(x)).ToList();
        }

        private UserActivityLogRow MapLog(Log log)
        {
            // A missing TimeStamp is replaced with the local time of the mapping; the reading
            // constructor of Log always sets one, only the parameterless one leaves it null.
            return new UserActivityLogRow()
            {
                Action = log.Action,
                Application = log.Application,
                Client = log.Client,
                Function = log.FunctionProgram,
                LocalUser = log.LocalUser,
                Message = log.Message,
                Operation = ConvertOperation(log.Operation),
                TeamSystemID = log.TeamSystemId,
                TimeStamp = (log.TimeStamp == null ? DateTime.Now : log.TimeStamp.Value),
            };
        }

        /// <summary>
        /// Maps the single uppercase letters for create, read, update and delete; any other
        /// character, lowercase ones included, throws.
        /// </summary>
        private UserActivityOperation ConvertOperation(char operation)
        {
            switch (operation)
            {
                case 'C': return UserActivityOperation.Create;
                case 'R': return UserActivityOperation.Read;
                case 'U': return UserActivityOperation.Update;
                case 'D': return UserActivityOperation.Delete;
                default: throw new Exception("Operation non prevista!");
            }
        }
    }
}
