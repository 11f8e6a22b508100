using System.Runtime.InteropServices;

namespace USB
{
    /// <summary>
    /// HID设备能力（Win32 HIDP_CAPS），由HidP_GetCaps填写
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HidCaps
    {
        /// <summary>
        /// Fields must keep this order and these types, since the struct is filled by position from
        /// native memory.
        /// </summary>
        public ushort Usage;
        public ushort UsagePage;
        public ushort InputReportByteLength;
        public ushort OutputReportByteLength;
        public ushort FeatureReportByteLength;
        /// <summary>
        /// Exactly 17 values keep the reserved block at native size, so the counts after it land at
        /// the right offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public ushort[] Reserved;
        public ushort NumberLinkCollectionNodes;
        public ushort NumberInputButtonCaps;
        public ushort NumberInputValueCaps;
        public ushort NumberInputDataIndices;
        public ushort NumberOutputButtonCaps;
        public ushort NumberOutputValueCaps;
        public ushort NumberOutputDataIndices;
        public ushort NumberFeatureButtonCaps;
        public ushort NumberFeatureValueCaps;
        public ushort NumberFeatureDataIndices;
    }
}
