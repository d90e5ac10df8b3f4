/*
 * Reads appSettings values by key. ReadBoolPar gives true only when the value parses as a boolean
 * true, so a missing, empty or unparsable value gives false.
 */
using System;
using System.Configuration;

namespace LOGGDPR
{
    public class ConfigReader
    {
        public static string ReadPar(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        public static bool ReadBoolPar(string name)
        {
            var par = ReadPar(name);

            if (string.IsNullOrEmpty(par))
                return false;

            bool value;
            var res = System.Boolean.TryParse(par, out value);
            if (res)
                return value;

            return false;
        }
    }
}
