/*
 * Stand-in for the privacy service's client library (TeamSystem.AgyoPrivacy) and the service behind
 * it, which can't be had here. It holds only the members that LOGGDPR calls. The "service" is a
 * folder named by the environment variable AGYO_PRIVACY_DIR: each upload, header and rows, is
 * serialized as XML into one file named by a new UUID there. Where the variable is unset or the
 * folder does not exist, nothing is written and the answer is not OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TeamSystem.AgyoPrivacy.Models;

namespace TeamSystem.AgyoPrivacy.Models
{
    public class UserActivityLog
    {
        public string Product { get; set; }
        public string VatCode { get; set; }
        public string TaxId { get; set; }
        public string License { get; set; }
        public string Owner { get; set; }
        public string Tenant { get; set; }
        public string SystemInstallation { get; set; }
        public string Hostname { get; set; }
        public string CompanyCode { get; set; }
        public string EnvironmentCode { get; set; }
        public string InstallationCode { get; set; }
        public List<UserActivityLogRow> UserActivityLogRows { get; set; } = new List<UserActivityLogRow>();
    }

    public class UserActivityLogRow
    {
        public UserActivityAction Action { get; set; }
        public string Application { get; set; }
        public string Client { get; set; }
        public string Function { get; set; }
        public string LocalUser { get; set; }
        public string Message { get; set; }
        public UserActivityOperation Operation { get; set; }
        public string TeamSystemID { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public enum UserActivityOperation { Create, Read, Update, Delete }

    public enum UserActivityAction { Exit, Enter, Access, Mistake, Print }
}

namespace TeamSystem.AgyoPrivacy
{
    public class UserActivityLogResponse
    {
        public string UUID { get; set; }

        public bool IsOk()
        {
            return UUID != null;
        }
    }

    public class UserActivityLogSender : IDisposable
    {
        public UserActivityLogResponse SendUserActivityLog(UserActivityLog log)
        {
            var response = new UserActivityLogResponse();
            string folder = Environment.GetEnvironmentVariable("AGYO_PRIVACY_DIR");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return response;

            string uuid = Guid.NewGuid().ToString();
            using (var stream = File.Create(Path.Combine(folder, uuid + ".xml")))
            {
                new XmlSerializer(typeof(UserActivityLog)).Serialize(stream, log);
            }
            response.UUID = uuid;
            return response;
        }

        public void Dispose()
        {
        }
    }
}

namespace TeamSystem.AgyoPrivacy.DebugLog
{
    public enum DebugLogMode { Debug, Full }

    public class LogWriter
    {
        public void Write(DebugLogMode mode, string format, params object[] args)
        {
            Console.Error.WriteLine(mode + ": " + string.Format(format, args));
        }
    }
}

namespace TeamSystem.AgyoPrivacy.Fwk
{
    public class Singleton<T> where T : class, new()
    {
        private static readonly T instance = new T();

        public static T Instance
        {
            get { return instance; }
        }
    }
}
