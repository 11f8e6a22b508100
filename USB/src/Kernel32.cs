/*
 * P/Invoke declarations for kernel32 file and handle calls and for the hid.dll preparsed-data
 * calls, plus two helpers that turn the calling thread's last Win32 error code into text. The
 * device classes use CreateFile to get their handles, and SimpleUsbDevice also uses WriteFile and
 * CloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Threading;
namespace USB
{
    public static class Kernel32
    {
        /// <summary>
        /// Callers pass 0 for security attributes and template, so both are declared as plain
        /// integers. A failed open shows up as a SafeFileHandle whose IsInvalid is true.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, ThrowOnUnmappableChar = true)]
        internal static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            uint lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            int hTemplateFile);


        [DllImport("Kernel32.dll", SetLastError = true)]
        internal unsafe static extern bool ReadFile(
            IntPtr hFile,
            void* pBuffer,
            int nNumberOfBytesToRead,
            int* lpNumberOfBytesRead,
            int lpOverlapped);


        /// <summary>
        /// The overlapped structure goes by reference. SimpleUsbDevice passes a zeroed one together
        /// with a handle opened without the overlapped flag.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(
            IntPtr hFile,
            byte[] lpBuffer,
            uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten,
            [In] ref NativeOverlapped lpOverlapped);


        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetOverlappedResult(IntPtr hHandle, ref NativeOverlapped lpOverlapped, ref uint lpNumberOfBytesTransferred, bool bWait);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(IntPtr hFile, out IntPtr lpData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_GetCaps(IntPtr lpData, out HidCaps oCaps);

        /// <summary>
        /// HidD_GetPreparsedData hands out a buffer that has to be given back through
        /// HidD_FreePreparsedData.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(IntPtr pData);

        internal static string GetSysErrMsg(int errCode)
        {
            // Only the number is reported, so code 5 gives "errorCode:5".
            return "errorCode:" + errCode.ToString();
        }//end 

        internal static string GetLastError()
        {
            // Only meaningful straight after the failing call that was declared with SetLastError
            // = true, with no other such call on this thread in between.
            var errCode = Marshal.GetLastWin32Error();
            return GetSysErrMsg(errCode);
        }//end
    }//end kernel32
}//end namespace
