/*
 * Allows one instance through a named mutex, then reads the timer's supported period range and
 * requests 1 ms resolution when it fits. Exit ends that request and disposes the mutex.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using CPU_Benchmark.Win32Native;

// ReSharper disable InconsistentNaming

namespace CPU_Benchmark;

public partial class App : Application
{
    private static Mutex _mutex;
    private static bool _timerPeriodSet;

#pragma warning disable CA1823, CS0169, CS0649
    /// <summary>
    /// Field order and types must match the native TIMECAPS layout, because its marshalled size is
    /// passed to timeGetDevCaps.
    /// </summary>
    public readonly struct TimeCaps
    {
        public readonly uint wPeriodMin;
        public readonly uint wPeriodMax;
    }
#pragma warning restore CA1823, CS0169, CS0649

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Held in a static field for the app's lifetime. createdNew is false when the mutex
        // already existed.
        _mutex = new Mutex(true, "CPU Benchmark", out var createdNew);

        if (!createdNew)
        {
            MessageBox.Show("CPU Benchmark is already running!");
            Shutdown();
            return;
        }

        var tc = new TimeCaps();

        var size = (uint)Marshal.SizeOf<TimeCaps>();

        TimerNativeMethods.timeGetDevCaps(ref tc, size);

        // Example: min 1, max 1000000 passes, but min 2 skips the request.
        if (1u >= tc.wPeriodMin && 1u <= tc.wPeriodMax)
        {
            TimerNativeMethods.timeBeginPeriod(1u);
            _timerPeriodSet = true;
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Ends only a request that OnStartup made.
        if (_timerPeriodSet)
        {
            TimerNativeMethods.timeEndPeriod(1u);
        }
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
