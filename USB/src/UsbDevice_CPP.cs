/*
 * IUsbDevice that opens the device path with CreateFile for overlapped I/O and hands the raw
 * handle, a buffer and a millisecond timeout to the native Write and Read of UsbUtil.dll. Write
 * and Read each call Open first, which reuses the handle until it is closed. WriteAndRead writes
 * and then reads with the same timeout, and ClearReadChannel keeps reading until a read returns
 * nothing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Utils;

namespace USB
{
    public class UsbDevice_CPP : IUsbDevice
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Open uses its IsClosed, together with _isOpened, to decide whether the handle can be
        /// reused.
        /// </summary>
        private SafeFileHandle _safeFileHandle;

        /// <summary>
        /// The managed Write treats the result as the number of bytes written and compares it with
        /// data.Length.
        /// </summary>
        [DllImport("UsbUtil.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Write(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] data, uint len, uint timeOut);

        /// <summary>
        /// The managed Read treats the result as the byte count, where zero or less means nothing
        /// was read.
        /// </summary>
        [DllImport("UsbUtil.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int Read(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] data, uint len, uint timeout);

        private bool _isOpened = false;
        public UsbDevice_CPP(string path)
        {
            this.Path = path;
        }

        public string Path
        {
            get;
            // The setter is public, but a new Path only takes effect after Close and the next
            // Open.
            set;
        }

        public void ClearReadChannel()
        {
            byte[] revBuf = null;
            do
            {
                // Each read waits up to 100 ms, and the loop ends when a read returns null.
                revBuf = this.Read(100);
            }
            while (revBuf != null && revBuf.Length >= 0);
        }//end

        public void Close()
        {
            try
            {
                _isOpened = false;
                // An invalid handle was never opened, so there is nothing to close.
                if (!_safeFileHandle.IsInvalid)
                {
                    if (!_safeFileHandle.IsClosed)
                    {
                        _safeFileHandle.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }//end close

        public string GetLastError()
        {
            return string.Empty;
        }

        public bool Open()
        {
            if (_isOpened)
            {
                if (_safeFileHandle.IsClosed)
                {
                    _isOpened = false;
                    // Here Close only clears the flag, because the handle is already closed.
                    this.Close();
                }
                else
                {
                    return true;
                }
            }
            try
            {
                // Opens with exclusive sharing and in overlapped mode, and this handle is what the
                // native calls receive.
                _safeFileHandle = Kernel32.CreateFile(Path, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, 0);
                // An invalid handle leaves _isOpened false, so the next call tries CreateFile
                // again.
                _isOpened = !_safeFileHandle.IsInvalid;
                return _isOpened;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                _isOpened = false;
            }
            return false;
        }

        public byte[] Read(int readTimeOut = 2 * 1000)
        {
            try
            {
                if (Open())
                {
                    // The reply is trimmed to the byte count, so 12 bytes read give a 12-byte
                    // array.
                    byte[] buffer = new byte[2048];
                    // DangerousGetHandle passes the raw value without taking a reference, so the
                    // handle must stay open for the whole call.
                    int bytesRead = Read(_safeFileHandle.DangerousGetHandle(), buffer, (uint)buffer.Length, (uint)readTimeOut);
                    if (bytesRead > 0)
                    {
                        byte[] outBuffer = new byte[bytesRead];
                        System.Array.Copy(buffer, outBuffer, bytesRead);
                        return outBuffer;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }

        public bool Write(byte[] data, int writeTimeOut = 10 * 1000)
        {
            try
            {
                if (Open())
                {
                    int result = Write(_safeFileHandle.DangerousGetHandle(), data, (uint)data.Length, (uint)writeTimeOut);
                    // A partial write counts as failure: 8 of 10 bytes returns false.
                    if (result != data.Length)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return false;
        }//write

        public byte[] WriteAndRead(byte[] command, int readTimeOut = 2 * 1000)
        {
            // readTimeOut serves as both the write timeout and the read timeout, so the whole
            // exchange can take up to twice that.
            if (this.Write(command, readTimeOut))
            {
                return this.Read(readTimeOut);
            }
            return null;
        }//end write and read
    }//end usb device
}//end namespace
