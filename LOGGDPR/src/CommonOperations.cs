/*
 * Converts between .NET strings, booleans and dates and the fixed-width forms used by native
 * records. Strings become space-padded or zero-padded char arrays of an exact length, booleans
 * become the ASCII bytes '1' and '0', and dates become yyyyMMdd numbers or ticks. The GenericValue
 * sentinels -1 and -99 are carried through the uint conversions as their unsigned
 * reinterpretations.
 */
using System;
using System.Globalization;

namespace LOGGDPR
{
    public static class CommonOperations
    {
        // Format for conversion
        private const string date_format = "yyyyMMdd";


        /// <summary>
        /// Returns exactly maxlen characters: longer input is cut and shorter input is space-padded
        /// on the right, so "AB" with maxlen 4 gives "AB  "; both branches replace the array
        /// allocated first.
        /// </summary>
        public static char[] StringToCharArray(string value, ushort maxlen)
        {
            char[] res = new char[maxlen];

            if (value.Length > maxlen)
            {
                res = value.ToCharArray(0, maxlen);
            }
            else
            {
                string x = value.PadRight(maxlen + 1);
                res = x.ToCharArray(0, maxlen);
            }
            return res;
        }

        /// <summary>
        /// Trims, then right-aligns in maxlen characters with leading zeros, so " 42 " with maxlen
        /// 6 gives "000042"; because every space is replaced after padding, an inner space also
        /// becomes '0', and trimmed input longer than maxlen keeps only its first maxlen
        /// characters.
        /// </summary>
        public static char[] StringToCodeArray(string value, ushort maxlen)
        {
            char[] res = new char[maxlen];

            string x = value.Trim();
            if (x.Length > maxlen)
            {
                res = x.ToCharArray(0, maxlen);
            }
            else
            {
                x = x.PadLeft(maxlen);
                x = x.Replace(' ', '0');
                x = x.PadRight(maxlen + 1);
                res = x.ToCharArray(0, maxlen);
            }
            return res;
        }

        public static bool ByteToBool(byte value)
        {
            // 49 is ASCII '1'; every other byte, including '0', reads as false.
            if (value == 49)
            {
                return true;
            }
            return false;
        }

        public static byte BoolToByte(bool value)
        {
            if (value == true)
            {
                return 49;
            }
            return 48;
        }

        /// <summary>
        /// Casting to int is how 4294967295 matches -1; zero returns MinValue, as does a number
        /// that is not a valid yyyyMMdd date, since TryParseExact sets its out value to MinValue
        /// when it fails.
        /// </summary>
        public static System.DateTime UInt32ToDateTime(uint value)
        {
            System.DateTime dateToReturn = System.DateTime.MinValue;

            // Unmanaged value (ex. included by PFU architecture definition, to identify a "this/these retain year" vision)
            if ((int)value == GenericValue.ErrorValue || (int)value == GenericValue.UnmanagedValue)
            {
                dateToReturn = dateToReturn.AddDays(-(int)value);
            }
            else if (value > 0)
            {
                System.DateTime.TryParseExact(value.ToString(), date_format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateToReturn);
            }

            return dateToReturn;
        }
        public static uint DateTimeToUInt32(System.DateTime value)
        {
            // MinValue maps to 0, and this check comes first because subtracting a day from
            // MinValue would be out of range.
            if (value != System.DateTime.MinValue)
            {
                // A date one day or ninety-nine days after MinValue encodes a sentinel, returned
                // as 4294967295 for -1 or 4294967197 for -99.
                if (value.AddDays(GenericValue.ErrorValue) == System.DateTime.MinValue)
                {
                    return (uint)GenericValue.ErrorValue;
                }
                else if (value.AddDays(GenericValue.UnmanagedValue) == System.DateTime.MinValue)
                {
                    return (uint)GenericValue.UnmanagedValue;
                }
                else
                {
                    // Any other date becomes its digits read as a number, year*10000 + month*100 +
                    // day.
                    return Convert.ToUInt32(value.ToString(date_format));
                }

            }
            return 0;
        }

        /// <summary>
        /// Sentinels are returned as their uint value widened to long (4294967295 for -1), not as
        /// ticks, so DateTimeTicksToUInt32 can recognise them; zero or an unparseable number gives
        /// the ticks of MinValue, which is 0.
        /// </summary>
        public static Int64 UInt32ToDateTimeTicks(uint value)
        {
            //E'certamente meglio mettere valori speciali qui che possono poi essere recuperati nella conversione Ticks To Uint32
            if ((int)value == GenericValue.ErrorValue || (int)value == GenericValue.UnmanagedValue)
            {
                return value;
            }
            System.DateTime res = System.DateTime.MinValue;
            if (value > 0)
            {
                System.DateTime.TryParseExact(value.ToString(), date_format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res);
            }
            return res.Ticks;
        }

        public static UInt32 DateTimeTicksToUInt32(Int64 value)
        {
            // non si possono fare controlli che valore!=MinValue perchè si avrebbe 
            // inevitabilmete un overflow
            if (value == (uint)GenericValue.ErrorValue || value == (uint)GenericValue.UnmanagedValue)
            {
                // These are the same widened values UInt32ToDateTimeTicks produces, so a sentinel
                // makes the round trip unchanged.
                return Convert.ToUInt32(value);
            }
            System.DateTime res = new DateTime(value);
            // Tick value 0 is MinValue and maps back to 0, matching DateTimeToUInt32.
            if (res != DateTime.MinValue)
            {
                return Convert.ToUInt32(res.ToString(date_format));
            }
            return 0;
        }

    }
}
