/*
 * Mirrors one native audit record as a packed struct and moves it across the native boundary.
 * ToPtr copies the managed struct into a newly allocated unmanaged block sized by SpGetLenRec, the
 * native call fills that block, and FromPtr copies it back and frees it. The string properties
 * expose the fixed-width char arrays and pad or cut on write to each field's SizeConst, which they
 * read from the MarshalAs attribute by reflection. GalroraLogReader creates one instance per native
 * call, and Log reads the fields afterwards.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace LOGGDPR
{
    public class GalroraLog
    {
        /// <summary>
        /// File number passed to SpGetLenRec to get the native record length for this record type.
        /// </summary>
        const ushort filenumber = 107;

        #region Import GetLogRow from LBUTER32

        [DllImport("LBUTER32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern int GetLogRow(System.IntPtr hWnd, int bCallVBInit, int iMode, System.IntPtr rec);

        [DllImport("SPWDBM32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern ushort SpGetLenRec(ushort file); 
        #endregion

        /// <summary>
        /// Pack = 1 removes padding, and the struct's default ANSI character set marshals each char
        /// as one byte, so the layout totals 4088 bytes; field order and sizes must match the
        /// native record exactly, and ToPtr writes this whole layout into a block of lenRecStruct
        /// bytes.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1)]
        struct _GDPRLOG_GDPRLOG
        {
            public byte statorec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public char[] rowid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public char[] teamsystemid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] localuser;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public char[] client;
            /// <summary>
            /// Time of day as the number HHmmss, which Log splits into hours, minutes and seconds.
            /// </summary>
            public uint time;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public char[] functionProgram;
            public byte action;
            public byte operation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3807)]
            public char[] message;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 46)]
            public char[] applicazion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] company;
            public byte flinvio;

            public ushort netprog;
            public byte c;
        }

        private  _GDPRLOG_GDPRLOG RecGDPRLog;
        /// <summary>
        /// Native record length from SpGetLenRec, read once per instance in the constructor.
        /// </summary>
        private  UInt16 lenRecStruct;

        public GalroraLog()
        {
            lenRecStruct = SpGetLenRec(filenumber);
        }

        /// <summary>
        /// The caller owns the returned block until FromPtr or Marshal.FreeHGlobal frees it, so each
        /// block is freed once and is not used afterwards.
        /// </summary>
        public IntPtr ToPtr()
        {
           // Allocate a native block, having the
           // same size as the structure
           IntPtr buff = Marshal.AllocHGlobal(lenRecStruct);

           // Copy the structure to the native block
           Marshal.StructureToPtr(RecGDPRLog, buff, true);

           return buff;
        }

        /// <summary>
        /// Copies the record out of the block and then frees it, so ptr must come from ToPtr, which
        /// allocates with AllocHGlobal, and is invalid after this call.
        /// </summary>
        public void FromPtr(IntPtr ptr)
        {
            // Convert the native block back to a struct
            RecGDPRLog = (_GDPRLOG_GDPRLOG)Marshal.PtrToStructure(ptr,
                typeof(_GDPRLOG_GDPRLOG));

            // The marshaler doesn’t call the destructor,
            // so it needs to been freed explicitly
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Looks up the field's MarshalAs SizeConst by name, for example 15 for "client", and pads
        /// or cuts the value to that length; a misspelt field name makes GetField return null and
        /// the call throw.
        /// </summary>
        private char[] ConvertStringToCharArray(string value, string fieldName)
        {
            var field = typeof(_GDPRLOG_GDPRLOG).GetField(fieldName);
            Attribute[] attrs = (Attribute[])field.GetCustomAttributes(typeof(MarshalAsAttribute), false);
            MarshalAsAttribute attr = (MarshalAsAttribute)attrs[0];

            return CommonOperations.StringToCharArray(value, (ushort)attr.SizeConst);
        }
        /// <summary>
        /// Same lookup as above, but with the zero-filled, right-aligned code conversion.
        /// </summary>
        private char[] ConvertStringToCodeArray(string value, string fieldName)
        {
            var field = typeof(_GDPRLOG_GDPRLOG).GetField(fieldName);
            Attribute[] attrs = (Attribute[])field.GetCustomAttributes(typeof(MarshalAsAttribute), false);
            MarshalAsAttribute attr = (MarshalAsAttribute)attrs[0];

            return CommonOperations.StringToCodeArray(value, (ushort)attr.SizeConst);
        }
        /// <summary>
        /// The getters return the raw char array as a string, trailing pad spaces included, which
        /// is why Log trims them.
        /// </summary>
        public String date
        {
            get
            {
                return new String(RecGDPRLog.date);
            }
            set
            {
                RecGDPRLog.date = ConvertStringToCharArray(value, "date");
            }
        }
        public String rowid
        {
            get
            {
                return new String(RecGDPRLog.rowid);
            }
            set
            {
                RecGDPRLog.rowid = ConvertStringToCharArray(value, "rowid");
            }
        }
        public String teamsystemid
        {
            get
            {
                return new String(RecGDPRLog.teamsystemid);
            }
            set
            {
                RecGDPRLog.teamsystemid = ConvertStringToCharArray(value, "teamsystemid");
            }
        }
        public String localuser
        {
            get
            {
                return new String(RecGDPRLog.localuser);
            }
            set
            {
                RecGDPRLog.localuser = ConvertStringToCharArray(value, "localuser");
            }
        }
        public String client
        {
            get
            {
                return new String(RecGDPRLog.client);
            }
            set
            {
                RecGDPRLog.client = ConvertStringToCharArray(value, "client");
            }
        }
        public uint time
        {
            get
            {
                return RecGDPRLog.time;
            }
            set
            {
                RecGDPRLog.time = value;
            }
        }
        public String functionProgram
        {
            get
            {
                return new String(RecGDPRLog.functionProgram);
            }
            set
            {
                RecGDPRLog.functionProgram = ConvertStringToCharArray(value, "functionProgram");
            }
        }
        /// <summary>
        /// action and operation are single bytes, and the setter's Convert.ToByte throws for
        /// characters above code 255.
        /// </summary>
        public char action
        {
            get
            {
                return Convert.ToChar(RecGDPRLog.action);
            }
            set
            {
                RecGDPRLog.action = Convert.ToByte(value);
            }
        }
        public char operation
        {
            get
            {
                return Convert.ToChar(RecGDPRLog.operation);
            }
            set
            {
                RecGDPRLog.operation = Convert.ToByte(value);
            }
        }
        public String message
        {
            get
            {
                return new String(RecGDPRLog.message);
            }
            set
            {
                RecGDPRLog.message = ConvertStringToCharArray(value, "message");
            }
        }
        public String applicazion
        {
            get
            {
                return new String(RecGDPRLog.applicazion);
            }
            set
            {
                RecGDPRLog.applicazion = ConvertStringToCharArray(value, "applicazion");
            }
        }
        public String company
        {
            get
            {
                return new String(RecGDPRLog.company);
            }
            set
            {
                RecGDPRLog.company = ConvertStringToCharArray(value, "company");
            }
        }
        /// <summary>
        /// The send flag stores only the characters '0' or '1'; any other value is stored as byte
        /// 48, the character '0'.
        /// </summary>
        public char flinvio
        {
            get
            {
                return Convert.ToChar(RecGDPRLog.flinvio);
            }
            set
            {

                if (value == '0' || value == '1')
                {
                   RecGDPRLog.flinvio = Convert.ToByte(value);

                }
                else

                {
                    RecGDPRLog.flinvio = 48; //dovrebbe essere 0
                }

            }
        }
    }
}
