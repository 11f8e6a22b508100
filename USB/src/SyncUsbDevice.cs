/*
 * IUsbDevice over a handle opened with FILE_FLAG_OVERLAPPED and wrapped in an asynchronous
 * FileStream. Open builds the stream on a helper thread and waits up to two seconds for it. Write
 * uses BeginWrite and polls IsCompleted. Reads run FileStream.Read on a background thread that
 * stores the bytes in _buffer while the caller polls that field every 10 ms. Every I/O method
 * calls Open first, so a closed handle is reopened on the next call.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using Utils;

namespace USB
{
    public class SyncUsbDevice : IUsbDevice, IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Created in Open. If _isOpened is still set but this handle reports IsClosed, Open
        /// disposes everything and opens again.
        /// </summary>
        private SafeFileHandle _safeFileHandle;
        private FileStream _fileStream;
        /// <summary>
        /// Hands the reply from RunBeginRead to the polling methods; null means nothing has arrived
        /// yet. Each read method sets it to null before it starts and again after copying the reply
        /// out.
        /// </summary>
        public byte[] _buffer;
        /// <summary>
        /// True from a successful Open until Dispose. Open checks it together with the handle's
        /// IsClosed.
        /// </summary>
        private bool _isOpened = false;
        private Thread _beginReadThread;

        /// <summary>
        /// Starts a read thread unless the previous one is still blocked in its read, which then
        /// serves this call. As a background thread it does not keep the process alive.
        /// </summary>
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

        private void RunBeginRead()
        {
            try
            {
                // Reads at most 1024 bytes. A read of 0 bytes leaves _buffer null, so the waiting
                // caller times out.
                byte[] data = new byte[1024];
                int bytesRead = _fileStream.Read(data, 0, data.Length);
                if (bytesRead > 0)
                {
                    byte[] outData = new byte[bytesRead];
                    System.Array.Copy(data, outData, bytesRead);
                    // The reply is published in one reference assignment, so the polling thread
                    // sees either null or the whole array.
                    _buffer = outData;
                }
                //只决定 没读到，或者读到值，不处理业务逻辑
            }
            catch (Exception ex)
            {
                // The exception is only logged and _buffer stays null, so the caller's wait simply
                // times out.
                LogUtil.Log(ex, "");
            }
        }


        /// <summary>
        /// Callback for BeginWrite. EndWrite finishes the operation and raises any write error,
        /// which is logged here. The call is skipped once Dispose has set _fileStream to null.
        /// </summary>
        protected void WriteCompleted(IAsyncResult iResult)
        {
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.EndWrite(iResult);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }//end  write

        public SyncUsbDevice(string path)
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
            if (_isOpened)
            {
                // A handle that is already closed makes Close dispose the old stream before a new
                // handle is created.
                if (!_safeFileHandle.IsClosed)
                {
                    return true;
                }
                else
                {
                    this.Close();
                }//open closed
            }//if
            _isOpened = true;
            try
            {
                // Share mode 0 opens the device exclusively. The overlapped flag matches the
                // FileStream below, which is created with isAsync true.
                _safeFileHandle = Kernel32.CreateFile(Path, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, FILE_FLAG_OVERLAPPED, 0);
                if (!_safeFileHandle.IsInvalid)
                {
                    //FileStream 会卡死，导致点击界面卡死。
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // Buffer size 1024 and async mode. The stream is assigned on this
                            // helper thread, and the loop below watches the field for it.
                            _fileStream = new FileStream(_safeFileHandle, FileAccess.ReadWrite, 1024, true);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }).Start();
                    // Waits in 10 ms steps for at most 2000 ms for the stream. If it has not
                    // appeared by then, the handle is released and Open reports failure.
                    int timeOut = 2000;
                    int totalTime = 0;
                    int time = 10;
                    while (totalTime < timeOut && _fileStream == null)
                    {
                        Thread.Sleep(time);
                        totalTime += time;
                    }
                    // Drops any reply left over from before this open.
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

        /// <summary>
        /// Close and Dispose do the same thing. After either, the next Open creates a new handle
        /// and stream.
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Writes, then polls every 10 ms for up to readTimeOut ms for the background read. Returns
        /// a copy of the reply, or null on timeout, write failure or open failure.
        /// </summary>
        public byte[] WriteAndRead(byte[] command, int readTimeOut = 20 * 1000)
        {
            // Cleared before sending, so a reply left from an earlier timed-out read is not taken
            // as the answer to this command.
            _buffer = null;
            if (!Open())
            {
                return null;
            }

            if (!Write(command))
            {
                return null;
            }
            // If an earlier read thread is still blocked, no new one starts, and its result,
            // whenever it comes, is taken as this reply.
            BeginRead();
            int totalTime = 0;

            int time = 10;
            // With readTimeOut 20000 this is up to 2000 sleeps of 10 ms. The wait ends as soon as
            // _buffer is set.
            while (_buffer == null && totalTime < readTimeOut)
            {
                totalTime += time;
                Thread.Sleep(time);
            }
            if (_buffer != null)
            {
                byte[] outBuffer = new byte[_buffer.Length];
                _buffer.CopyTo(outBuffer, 0);
                // Emptying the slot after copying means the next caller starts with nothing
                // pending.
                _buffer = null;
                return outBuffer;
            }
            else
            {
                return null;
            }
        }//write and read

        /// <summary>
        /// Same wait as WriteAndRead without sending anything. With readTimeOut 100, as
        /// ClearReadChannel uses, it gives up after ten 10 ms sleeps.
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
                return outBuffer;
            }
            else
            {
                return null;
            }
        }//read


        public bool Write(byte[] data, int writeTimeOut = 10 * 1000)
        {
            try
            {
                if (!Open())
                {
                    return false;
                }

                // Null or empty data counts as written, and the stream is not touched.
                if (data == null || data.Length == 0)
                {
                    return true;
                }

                // The problem is only logged. BeginWrite is still tried, and if it throws, the
                // catch returns false.
                if (!_fileStream.CanWrite)
                {
                    LogUtil.Debug("Can not Write !!!!!!!!!!");
                }


                var result = _fileStream.BeginWrite(data, 0, data.Length, new AsyncCallback(WriteCompleted), null);
                int totalTime = 0;
                // With the default 10000 ms this is up to 1000 polls. On timeout the write is left
                // pending and false is returned.
                while (!result.IsCompleted && totalTime < writeTimeOut)
                {
                    totalTime += 10;
                    Thread.Sleep(10);
                }//waiting time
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
        /// 清除读取通道
        /// </summary>
        public void ClearReadChannel()
        {
            byte[] revBuf = null;
            do
            {
                // Each Read waits at most 100 ms. Length is never negative, so the loop ends at
                // the first Read that returns null.
                revBuf = this.Read(100);
            }
            while (revBuf != null && revBuf.Length >= 0);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Cleared first, so a later Open always rebuilds the handle and the stream.
            _isOpened = false;
            try
            {
                if (_fileStream != null)
                {
                    // The FileStream owns the SafeFileHandle it wraps, so disposing it also closes
                    // that handle, and the IsClosed check below then skips it.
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
                Utils.LogUtil.Log(ex, "");
            }
            // After the first Dispose the finalizer does not run Close again.
            GC.SuppressFinalize(this);
        }//dispose

        /// <summary>
        /// Runs only when Dispose was never called.
        /// </summary>
        ~SyncUsbDevice()
        {
            this.Close();
        }

        #endregion
    }//sync usb device
}
