/*
 * Fetches a fixed-layout activation record from a native library once, when the object is
 * constructed, and exposes its fields as strings. The constructor marshals the private struct into
 * a 104-byte unmanaged buffer and lets the native call fill it. It then copies the buffer back
 * into the struct and frees it, so StructToPtr and PtrToStruct must run as a pair around the
 * native call. Each property builds a string from its fixed-size char array.
 */
using System;
using System.Runtime.InteropServices;

namespace LOGGDPR
{
    public class ActKeyData
    {
        [DllImport("SPWTHD32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void GetActkeyData(IntPtr swactkey);

        private _INFOACTKEY activationKey;

        private IntPtr StructToPtr()
        {
            // 104 is the packed size of the struct: 6+2+7+40+11+38 chars, each marshalled as one
            // ANSI byte.
            IntPtr ptr = Marshal.AllocHGlobal(104);
            Marshal.StructureToPtr(this.activationKey, ptr, true);
            return ptr;
        }

        private void PtrToStruct(IntPtr ptr)
        {
            this.activationKey = (_INFOACTKEY)Marshal.PtrToStructure(ptr, typeof(_INFOACTKEY));
            // This frees the buffer allocated in StructToPtr, after the contents are copied back,
            // so the pointer is dead once this returns.
            Marshal.FreeHGlobal(ptr);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _INFOACTKEY
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public char[] prodotto;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public char[] classe;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public char[] rilascio;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public char[] ragsoc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public char[] pariva;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 38)]
            public char[] actkey;
        }

        public ActKeyData()
        {
            IntPtr ptr = this.StructToPtr();
            GetActkeyData(ptr);
            this.PtrToStruct(ptr);
        }

        public string prodotto
        {
            get
            {
                return new string(activationKey.prodotto);
            }
        }
        public string classe
        {
            get
            {
                return new string(activationKey.classe);
            }
        }
        public string rilascio
        {
            get
            {
                return new string(activationKey.rilascio);
            }
        }
        public string ragsoc
        {
            get
            {
                // Only this property turns NUL padding into spaces and trims it. The others return
                // their full fixed length, padding included.
                return new string(activationKey.ragsoc).Replace('\0', ' ').Trim();
            }
        }
        public string pariva
        {
            get
            {
                return new string(activationKey.pariva);
            }
        }
        public string actkey
        {
            get
            {
                return new string(activationKey.actkey);
            }
        }
    }

}
