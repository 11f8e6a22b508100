/*
 * Exposes the Win32 SetThreadExecutionState function to managed code through P/Invoke.
 */
using System.Runtime.InteropServices;

namespace Utils.PInvoke
{
    public class Kernel32
    {

        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(ExecutionState esFlags);
    }
}
