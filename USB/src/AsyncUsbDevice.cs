using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using Utils;

namespace USB
{
    /// <summary>
    /// Device reached through a Win32 handle opened for overlapped I/O and wrapped in an
    /// asynchronous FileStream. A read runs on a background thread and hands its result back
    /// through _buffer, which the callers poll; while one is still pending, no other is started.
    /// </summary>
    public class AsyncUsbDevice : IUsbDevice, IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;

        private SafeFileHandle _safeFileHandle;
        private FileStream _fileStream;
        public byte[] _buffer;
        private bool _isOpened = false;
        private Thread _beginReadThread;

        public AsyncUsbDevice(string path)
        {
            this.Path = path;
        }

        public string Path
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns true while an earlier handle is still open. A handle found closed is disposed
        /// first and the device is opened again. Share mode 0 asks for exclusive access, so another
        /// open of the same path is refused while this one holds it.
        /// </summary>
        public bool Open()
        {
            if (_isOpened)
            {
                if (_safeFileHandle.IsClosed)
                {
                    this.Close();
                }
                else
                {
                    return true;
                }
            }//if
            // Set before the handle exists; the branches below reset it when the handle or the
            // stream cannot be made.
            _isOpened = true;
            try
            {
                _safeFileHandle = Kernel32.CreateFile(Path, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, 0);
                if (!_safeFileHandle.IsInvalid)
                {
                    //FileStream 会卡死，导致点击界面卡死。
                    new System.Threading.Thread(()=>
                    {
                        try
                        {
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, 1024, true);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }).Start();
                    // Polls every 10 ms for up to 2000 ms, so Open blocks for about two seconds at
                    // most. If the stream is still null by then, the handle is released and Open
                    // returns false.
                    int timeOut = 2000;
                    int totalTime = 0;
                    int time = 10;
                    while (totalTime < timeOut && _fileStream == null)
                    {
                        Thread.Sleep(time);
                        totalTime += time;
                    }
                    // Drops any reply left from earlier reads so pollers only see new data.
                    _buffer = null;
                    if (_fileStream != null)
                    {
                        _isOpened = true;
                    }
                    else
                    {
                        _isOpened = false;
                        _safeFileHandle.Dispose();
                    }
                    return _isOpened;
                }//if
                else
                {
                    _isOpened = false;
                }
            }//try
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return false;
        }//open

        public string GetLastError()
        {
            return "";
        }


        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Sends the command, starts one background read and polls _buffer every 10 ms until data
        /// arrives or readTimeOut ms pass. Returns a copy of the bytes read, or null on timeout, on
        /// a failed write or when the device cannot be opened.
        /// </summary>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 20 * 1000)
        {
            // Cleared before the read starts so a stale reply is not taken as the answer to this
            // command.
            _buffer = null;
            if (!Open())
            {
                return null;
            }

            if (!Write(command))
            {
                return null;
            }
            BeginRead();
            int totalTime = 0;

            int time = 10;
            // With the default 20000 ms this loop sleeps at most 2000 times.
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += time;
                Thread.Sleep(time);
            }
            if (_buffer != null)
            {
                // The shared field is copied and then cleared, so the next call starts from null.
                byte[] outBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(outBuffer, 0);
                _buffer = null;
                return outBuffer;
            }
            else
            {
                return null;
            }
        }//write and read

        /// <summary>
        /// The same timeout bounds the write and the read separately, so the call can take up to
        /// twice readTimeOut.
        /// </summary>
        public byte[] Read(byte[] data, int readTimeOut = 20 * 1000)
        {
            if (!this.Write(data, readTimeOut))
            {
                return null;
            }
            return this.Read(readTimeOut);
        }//read and write


        /// <summary>
        /// Same polling as WriteAndRead, but nothing is sent first. On timeout the background read
        /// started here may still be blocked on the stream, and the next read waits on it.
        /// </summary>
        public byte[] Read(int readTimeOut = 20 * 1000)
        {
            _buffer = null;
            if (!Open())
            {
                return null;
            }

            BeginRead();
            int totalTime = 0;
            int time = 10;
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += time;
                Thread.Sleep(time);
            }
            if (_buffer != null)
            {
                byte[] outBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(outBuffer, 0);
                _buffer = null;
                _fileStream.Flush();
                return outBuffer;
            }
            else
            {
                return null;
            }
        }//read

        private void BeginRead()
        {
            if (_beginReadThread != null && _beginReadThread.IsAlive)
            {
                return;
            }
            _beginReadThread = new Thread(this.RunBeginRead);
            _beginReadThread.IsBackground = true;
            _beginReadThread.Start();
        }//begin read

        /// <summary>
        /// Runs off the caller's thread so a blocking FileStream.Read cannot hold the caller. At
        /// most 1024 bytes are taken per call. A zero-byte read leaves _buffer null, which the
        /// caller treats as no reply.
        /// </summary>
        private void RunBeginRead()
        {
            try
            {
                byte[] data = new byte[1024];
                int bytesRead = _fileStream.Read(data, 0, data.Length);
                if (bytesRead > 0)
                {
                    byte[] outData = new byte[bytesRead];
                    System.Array.Copy(data, outData, bytesRead);
                    _buffer = outData;
                    _fileStream.Flush();
                }
                //只决定 没读到，或者读到值，不处理业务逻辑
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }


        /// <summary>
        /// Completion callback for BeginWrite. EndWrite is where a failed write surfaces, and here
        /// it is only logged. The callback is skipped once the stream has been disposed.
        /// </summary>
        protected void WriteCompleted(IAsyncResult iResult)
        {
            try
            {
                if (_fileStream != null)
                    _fileStream.EndWrite(iResult);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }//end  write

        /// <summary>
        /// Returns true for null or empty data without writing anything. Otherwise it waits in 10
        /// ms steps for up to writeTimeOut ms. False means the write did not finish in time, the
        /// device could not be opened, or an exception was thrown.
        /// </summary>
        public bool Write(byte[] data, int writeTimeOut = 10 * 1000)
        {
            try
            {
                if (!Open())
                {
                    return false;
                }

                if (data == null || data.Length == 0)
                {
                    return true;
                }

                if (!_fileStream.CanWrite)
                {
                    LogUtil.Debug("Can not Write !!!!!!!!!!");
                }
                _fileStream.Flush();
                var result = _fileStream.BeginWrite(data, 0, data.Length, new AsyncCallback(WriteCompleted), null);
                int totalTime = 0;
                while (!result.IsCompleted && totalTime < writeTimeOut)
                {
                    totalTime += 10;
                    Thread.Sleep(10);
                }//waiting time
                _fileStream.Flush();
                return result.IsCompleted;
            }
            catch (Exception ex)
            {
                LogUtil.Debug("write: failed");
                LogUtil.Log(ex, "");
            }
            return false;
        }//write 

        /// <summary>
        /// Reads with 100 ms timeouts until one returns null. An array's Length is never negative,
        /// so any data received keeps the loop going, and each empty wait costs about 100 ms.
        /// </summary>
        public void ClearReadChannel()
        {
            byte[] revBuf = null;
            do
            {
                revBuf = this.Read(100);
            }
            while (revBuf != null && revBuf.Length >= 0);
        }

        #region IDisposable Members

        /// <summary>
        /// Marks the device closed first so a later Open creates a fresh handle. The stream is
        /// disposed before the handle it wraps.
        /// </summary>
        public void Dispose()
        {
            _isOpened = false;
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }
                if (_safeFileHandle != null)
                {
                    if (!_safeFileHandle.IsClosed)
                    {
                        _safeFileHandle.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                _fileStream = null;
                LogUtil.Log(ex, "");
            }
            GC.SuppressFinalize(this);
        }//dispose

        /// <summary>
        /// Closes the stream and handle if the caller never did. Dispose suppresses this.
        /// </summary>
        ~AsyncUsbDevice()
        {
            this.Close();
        }

        #endregion
    }//usb async device
}
