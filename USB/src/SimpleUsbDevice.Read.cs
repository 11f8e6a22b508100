namespace USB
{
    public partial class SimpleUsbDevice
    {
        /// <summary>
        /// 一次ReadFile，读入buffer的offset处
        /// 返回读到的字节数，没有数据或调用失败时为0或更小
        /// </summary>
        private unsafe int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;
            // Pins buffer for the blocking call. offset plus count must not run past the end of
            // buffer, and nothing checks this.
            fixed (byte* pBuffer = buffer)
            {
                if (!Kernel32.ReadFile(this.fileHandle, pBuffer + offset, count, &bytesRead, 0))
                {
                    return -1;
                }
            }
            return bytesRead;
        }
    }
}
