using System;

namespace Utils.PInvoke
{
    /// <summary>
    /// EXECUTION_STATE
    /// </summary>
    [Flags]
    public enum ExecutionState : uint
    {
        SystemRequired = 0x00000001,
        DisplayRequired = 0x00000002,
        AwayModeRequired = 0x00000040,
        /// <summary>
        /// Continuous uses the top bit, which is why the underlying type is uint.
        /// </summary>
        Continuous = 0x80000000
    }
}
