/*
 * IUsbDevice that keeps no handle of its own. Every write and read is a single PtPrintDll.dll call
 * carrying the device path, so Open, Close and ClearReadChannel do nothing.
 */
using System;
namespace USB
{
    public class PtPrintUsbDevice : IUsbDevice
    {
        public PtPrintUsbDevice(string path)
        {
            this.Path = path;
        }

        public string Path
        {
            get;
            private set;
        }

        /// <summary>
        /// No handle is kept, so Open always succeeds and failures only show up in Write or Read.
        /// </summary>
        public bool Open()
        {
            return true;
        }//open


        public void Close()
        {

        }

        public string GetLastError()
        {
            return string.Empty;
        }

        public bool Write(byte[] data, int writeTimeOut = 10 * 1000)
        {
            bool rs = false;
            try
            {
                // data.Length is read inside the try. A null data array therefore throws, is
                // logged and returns false.
                rs=PrintInterface.Send_Print_write_Cmd(data, Path, (uint)data.Length);
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
                rs = false;
            }
            return rs;
        }//write

        public byte[] Read(int readTimeOut = 2 * 1000)
        {
            byte[] output = new byte[100];
            byte[] printDoc = new byte[1] { 0 };
            // A one-byte zero buffer is sent with length 0, so nothing is written. The reply is
            // always the full 100-byte array whatever the device returned, or null when the call
            // fails.
            if (PrintInterface.Send_Print_read_Cmd1(printDoc, Path, 0,
                                            ref output[0], (uint)readTimeOut))
            {
                return output;
            }
            else
            {
                return null;
            }
        }//read

        /// <summary>
        /// The library waits up to readTimeOut ms for the reply. The reply is a fixed 100 bytes, as
        /// in Read.
        /// </summary>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2 * 1000)
        {
            byte[] output = new byte[100];
            // This call is not wrapped in try, so an exception from a null command or from the
            // library reaches the caller.
            if (PrintInterface.Send_Print_read_Cmd1(command, Path, (uint)command.Length,
                                            ref output[0], (uint)readTimeOut))
            {
                return output;
            }
            else
            {
                return null;
            }
        }//write and read

        public void ClearReadChannel()
        {
        }
    }//end ptprint usb device
}
