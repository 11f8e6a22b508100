namespace USB
{
    /// <summary>
    /// USB设备
    /// </summary>
    public interface IUsbDevice
    {
        /// <summary>
        /// 设备路径
        /// </summary>
        string Path { get; }

        bool Open();

        void Close();

        string GetLastError();

        bool Write(byte[] data, int writeTimeOut);

        /// <summary>
        /// 读取设备的回复，没有回复时为null
        /// </summary>
        byte[] Read(int readTimeOut);

        /// <summary>
        /// 发送命令并读取回复，失败时为null
        /// </summary>
        byte[] WriteAndRead(byte[] command, int readTimeOut);

        /// <summary>
        /// 读掉设备中尚未读取的数据
        /// </summary>
        void ClearReadChannel();
    }
}
