/*
 * The winmm.dll timer calls App uses to read the supported timer period range and to request and
 * release 1 ms resolution.
 */
using System.Runtime.InteropServices;

namespace CPU_Benchmark.Win32Native
{
    internal static class TimerNativeMethods
    {
        [DllImport("winmm.dll")]
        internal static extern uint timeGetDevCaps(ref App.TimeCaps ptc, uint cbtc);

        [DllImport("winmm.dll")]
        internal static extern uint timeBeginPeriod(uint uPeriod);

        [DllImport("winmm.dll")]
        internal static extern uint timeEndPeriod(uint uPeriod);
    }
}
