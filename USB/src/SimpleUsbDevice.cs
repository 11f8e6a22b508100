/*
 * IUsbDevice over a raw Win32 handle opened for plain synchronous I/O. Open creates the handle
 * once and keeps it as an IntPtr. Write and Read call Open first, so the first I/O call opens the
 * device, and Close or the finalizer releases the handle. WriteAndRead is a Write followed by a
 * Read, and ClearReadChannel keeps reading until a read returns null.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using Utils;
using System.Threading;

namespace USB
{
    public partial class SimpleUsbDevice : IUsbDevice
    {
        /// <summary>
        /// The raw handle taken out of the SafeFileHandle in Open. From then on only Close, through
        /// CloseHandle, releases it.
        /// </summary>
        private IntPtr fileHandle;

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;


        /// <summary>
        /// Set before CreateFile and cleared again when the handle is invalid. Close checks it, so
        /// the handle is closed at most once per open.
        /// </summary>
        private bool _isOpened = false;
        public SimpleUsbDevice(string path)
        {
            this.Path = path;
        }

        public string Path
        {
            get;
            private set;
        }

        public bool Open()
        {
            try
            {
                if (_isOpened)
                    return true;
                _isOpened = true;
                // Share mode 0 asks for exclusive access, so another open of the same path fails
                // while this one is held. Flags 0 mean synchronous I/O.
                SafeFileHandle safeFileHandle = Kernel32.CreateFile(Path, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);
                if (!safeFileHandle.IsInvalid)
                {
                    this.fileHandle = safeFileHandle.DangerousGetHandle();
                    // Marks the wrapper invalid so that collecting it does not close the handle.
                    // fileHandle stays usable, and this object now owns it.
                    safeFileHandle.SetHandleAsInvalid();
                    _isOpened = true;
                    return true;
                }
                else
                {
                    _isOpened = false;
                    return false;
                }
              
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return false;
            }
        }//end

        /// <summary>
        /// The zero overlapped structure is accepted because the handle is not overlapped, so
        /// WriteFile returns after the write. Returns whether WriteFile succeeded; writeTimeOut is
        /// not used.
        /// </summary>
        public bool Write(byte[] data, int writeTimeOut = 5000)
        {
            try
            {
                if (!Open())
                {
                    return false;
                }
                uint bytesWritten = 0u;
                NativeOverlapped overlapped = default(NativeOverlapped);
                return Kernel32.WriteFile(this.fileHandle, data, (uint)data.Length, out bytesWritten, ref overlapped);
            }//try
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return false;
            }//error
        }//end write

        public string GetLastError()
        {
            return Kernel32.GetLastError();
        }//end

        public byte[] Read(int readTimeOut = 1000)
        {
            try
            {
                if (!Open())
                {
                    return null;
                }
                // At most 1024 bytes come back from one call.
                byte[] readData = new byte[1024];
                int length = this.Read(readData, 0, readData.Length);
                // A zero or negative length gives null, which is also what ends ClearReadChannel.
                if (length <= 0)
                {
                    return null;
                }
                byte[] outData = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    outData[i] = readData[i];
                }
                return outData;

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }//end read

        public byte[] WriteAndRead(byte[] command, int readTimeOut = 1000)
        {
            // Write always gets 5000 and Read gets readTimeOut, but neither value reaches the
            // Win32 calls.
            if (Write(command, 5000))
            {
                return Read(readTimeOut);
            }
            return null;
        }//end

        public void Close()
        {
            try
            {
                if (_isOpened)
                {
                    // Clearing the flag first means the next Open creates a new handle.
                    _isOpened = false;
                    Kernel32.CloseHandle(this.fileHandle);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }//end

        public void ClearReadChannel()
        {
            byte[] revBuf = null;
            do
            {
                // Length is never negative, so the loop stops only when Read returns null, that is
                // on an empty read or an error.
                revBuf = this.Read(100);
            }
            while (revBuf != null && revBuf.Length >= 0);
        }//end

        /// <summary>
        /// Closes the handle if the owner never called Close. Because Open took the handle out of
        /// the SafeFileHandle, this and Close are the only cleanup.
        /// </summary>
        ~SimpleUsbDevice()
        {
            this.Close();
        }
    }//end usb device
}//end
