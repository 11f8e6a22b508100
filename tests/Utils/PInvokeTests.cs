/*
 * Calls two Windows APIs through the wrappers: SetThreadExecutionState must return the state set
 * before, and StrCmpLogicalW must sort names with digit runs compared by value and letters
 * compared without regard to case.
 */
using System.Collections.Generic;
using Utils.PInvoke;
using Xunit;

namespace Tests.Utils
{
    public class PInvokeTests
    {
        [Fact]
        public void SetThreadExecutionStateKeepsTheStateAndGivesThePreviousOne()
        {
            var awake = ExecutionState.Continuous | ExecutionState.SystemRequired | ExecutionState.DisplayRequired;
            Kernel32.SetThreadExecutionState(awake);

            // The call returns the previous flags as a uint and leaves the thread with Continuous
            // only.
            Assert.Equal((uint)awake, Kernel32.SetThreadExecutionState(ExecutionState.Continuous));
        }

        [Fact]
        public void StrCmpLogicalWComparesDigitRunsAsNumbers()
        {
            var names = new List<string>() { "file10", "File2", "file1", "file02b" };
            names.Sort(Shlwapi.StrCmpLogicalW);

            // "File2" and "file02b" compare equal at 2 and 02, then the shorter name comes first,
            // and 10 sorts after both.
            Assert.Equal(new[] { "file1", "File2", "file02b", "file10" }, names);
        }
    }
}
