/*
 * Declarations of the exports of the native library PtPrintDll.dll. Each one takes a byte buffer,
 * its length and a device path, and returns a success flag. The read variants also fill a
 * caller-supplied output array, and the write variants only send. PtPrintUsbDevice builds its
 * whole I/O on Send_Print_write_Cmd and Send_Print_read_Cmd1.
 */
using System;
using System.Runtime.InteropServices;
namespace USB
{
    public class PrintInterface
    {
        /// <summary>
        /// Strings are marshalled as ANSI and the calls use stdcall. Passing ref output[0] hands
        /// the native side a pointer into the caller's array, so the caller decides its size;
        /// PtPrintUsbDevice allocates 100 bytes.
        /// </summary>
        [DllImport("PtPrintDll.dll", CharSet = CharSet.Ansi, SetLastError = true,
                    CallingConvention = CallingConvention.StdCall)]
        public static extern bool Send_Print_read_Cmd([
                            MarshalAs(UnmanagedType.LPArray)]
                                    byte[] printDoc,
                            [MarshalAs(UnmanagedType.LPStr)]
                             string vpath, uint len, ref byte output);

        /// <summary>
        /// Like Send_Print_read_Cmd with one extra overtime argument. PtPrintUsbDevice passes its
        /// read timeout in milliseconds there.
        /// </summary>
        [DllImport("PtPrintDll.dll", CharSet = CharSet.Ansi, SetLastError = true,
                   CallingConvention = CallingConvention.StdCall)]
        public static extern bool Send_Print_read_Cmd1([
                            MarshalAs(UnmanagedType.LPArray)]
                                    byte[] printDoc,
                            [MarshalAs(UnmanagedType.LPStr)]
                            string vpath, uint len, ref byte output,
                             uint overtime);

        /// <summary>
        /// Sends len bytes of printDoc to vpath and reads no reply. The result is only the call's
        /// success flag.
        /// </summary>
        [DllImport("PtPrintDll.dll", CharSet = CharSet.Ansi, SetLastError = true,
                    CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean
            Send_Print_write_Cmd([
                            MarshalAs(UnmanagedType.LPArray)]
                                    byte[] printDoc,
                            [MarshalAs(UnmanagedType.LPStr)]
                             string vpath, uint len);


        /// <summary>
        /// Same arguments as Send_Print_write_Cmd plus splitLen, passed after the total len.
        /// </summary>
        [DllImport("PtPrintDll.dll", CharSet = CharSet.Ansi, SetLastError = true,
                    CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean
            Send_Print_write_Cmd_SPLIT([
                            MarshalAs(UnmanagedType.LPArray)]
                                    byte[] printDoc,
                            [MarshalAs(UnmanagedType.LPStr)]
                             string vpath, uint len, uint splitLen);

        /// <summary>
        /// Adds theRestLen after splitLen. Otherwise it takes the same arguments as
        /// Send_Print_write_Cmd_SPLIT.
        /// </summary>
        [DllImport("PtPrintDll.dll", CharSet = CharSet.Ansi, SetLastError = true, 
                    CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean
            Send_Print_write_Cmd_SPLIT_1([
                            MarshalAs(UnmanagedType.LPArray)]
                                    byte[] printDoc,
                            [MarshalAs(UnmanagedType.LPStr)]
                             string vpath, uint len, 
                             uint splitLen, uint theRestLen);
    }
}//end namespace
