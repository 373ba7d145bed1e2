/*
 * Runs the multi-core benchmark or stress test with one task per logical core; the mode is fixed
 * in the constructor from BenchSelected. In benchmark mode each task warms up for 5 seconds, meets
 * the others at a barrier, and then counts StressTestMixL1 calls for the configured duration. In
 * stress mode each task runs the selected kernel at once, and the memory test gets its own native
 * buffer per core. Each task updates only its own _live slot, and thread 0 starts a frame-driven
 * UI timer that shows their sum. StartMultiThread awaits all tasks, stops the timer, and writes
 * either the final result or a stopped state.
 */
using CPU_Benchmark.ViewModels;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace CPU_Benchmark.CpuBenchmark
{
    public class MultiThread
    {
        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Per-thread call counters indexed by thread id. Each worker writes only its own slot, and
        /// the UI reads their sum.
        /// </summary>
        private readonly int[] _live;
        /// <summary>
        /// Bytes swept by each thread in the memory test; OnRendering sums them to get the
        /// bandwidth figure.
        /// </summary>
        private readonly long[] _memoryBytesPerThread;
        /// <summary>
        /// Length of the timed phase in milliseconds. It also scales the projected score and drives
        /// the stress countdown.
        /// </summary>
        private readonly int _testTime;
        private const int UiUpdateInterval = 100;
        /// <summary>
        /// Has one participant per logical core, so SignalAndWait releases only after every
        /// benchmark task has finished its warm-up.
        /// </summary>
        private readonly Barrier _barrier;
        private long _startTimestamp;
        private TimeSpan _lastUiUpdateTime;
        public MultiThread(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            _live = new int[_viewModel.LogicCore];
            _barrier = new Barrier(_viewModel.LogicCore);
            _memoryBytesPerThread = new long[_viewModel.LogicCore];
            if (_viewModel.BenchSelected)
            {
                _testTime = _viewModel.MultiMax;
            }
            else
            {
                _testTime = _viewModel.StressMultiMax;
            }
        }
        /// <summary>
        /// Used only by the memory test (SelectedTestIndex 3). It splits a quarter, half, three
        /// quarters or nine tenths of free physical memory, or the manual RamAmount, evenly across
        /// logical cores. For example, 16 GiB free with RAM index 1 and 8 cores gives 16/2/8 = 1
        /// GiB per core. Any other test or RAM index returns 0, which CalculMultiStress treats as
        /// no buffer.
        /// </summary>
        private ulong SetRamPerCore()
        {
            if (_viewModel.SelectedTestIndex == 3)
            {
                if (!_viewModel.ManualRam)
                {
                    if (_viewModel.SelectedRamIndex == 0)
                    {
                        return SystemInfo.GetFreePhysicalMemoryInBytes() / 4 / (ulong)_live.Length;
                    }
                    else if (_viewModel.SelectedRamIndex == 1)
                    {
                        return SystemInfo.GetFreePhysicalMemoryInBytes() / 2 / (ulong)_live.Length;
                    }
                    else if (_viewModel.SelectedRamIndex == 2)
                    {
                        // Multiplying before dividing keeps integer truncation to the last step.
                        return (SystemInfo.GetFreePhysicalMemoryInBytes() * 3) / 4 / (ulong)_live.Length;
                    }
                    else if (_viewModel.SelectedRamIndex == 3)
                    {
                        return (SystemInfo.GetFreePhysicalMemoryInBytes() * 9) / 10 / (ulong)_live.Length;
                    }
                }
                else
                {
                    return _viewModel.RamAmount / (ulong)_live.Length;
                }
            }
            return 0;

        }
        public async Task StartMultiThread(CancellationToken token)
        {
            long memPerCoreRamTest = (long)SetRamPerCore();
            for (int i = 0; i < _live.Length; i++)
            {
                // Copies the loop counter so each lambda captures its own id; capturing i directly
                // could give tasks a later value.
                int id = i;
                if (_viewModel.BenchSelected)
                {
                    // MultiTasks needs at least LogicCore slots. Benchmark tasks run on pool
                    // threads, while stress tasks use LongRunning, which hints the scheduler to
                    // give each one its own thread.
                    _viewModel.MultiTasks[id] = Task.Run(() =>
                    {
                        CalculMultiBench(id, token);
                    });
                }
                else
                {
                    _viewModel.MultiTasks[id] = Task.Factory.StartNew(() =>
                    {
                        CalculMultiStress(id, token, memPerCoreRamTest);
                    }, TaskCreationOptions.LongRunning);
                }
            }
            await Task.WhenAll(_viewModel.MultiTasks);
            // Disposed once every task has left the barrier, never under a thread still in it.
            _barrier.Dispose();
            // Unsubscribing stops frame updates so they cannot overwrite the final values written
            // below.
            StopUiTimer();
            if (token.IsCancellationRequested)
            {
                if (_viewModel.BenchSelected)
                {
                    _viewModel.MultiResult = "Stopped";
                    _viewModel.MultiBarColor = Brushes.Red;
                }
                else
                {
                    _viewModel.StressMultiResult = "Stopped";
                    _viewModel.StressMultiBarColor = Brushes.Red;
                    _viewModel.TimeColor = Brushes.Red;
                }
            }
            else
            {
                if (_viewModel.BenchSelected)
                {
                    _viewModel.BarMultiValue = _viewModel.MultiMax;
                    // The final benchmark score is the total number of timed-phase kernel calls
                    // across all threads.
                    _viewModel.MultiResult = _live.Sum().ToString();
                }
                else
                {
                    _viewModel.StressBarMultiValue = _viewModel.StressMultiMax;
                    _viewModel.StressMultiResult = "Finished";
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalculMultiBench(int threadID, CancellationToken token)
        {
            // The 5-second warm-up is not counted, and the barrier that follows makes all threads
            // start timing together.
            int[] cacheArray = new int[1024];
            long start = Stopwatch.GetTimestamp();
            while (!token.IsCancellationRequested && Stopwatch.GetElapsedTime(start).TotalMilliseconds < 5000)
            {
                CpuStressTest.StressTestMixL1(cacheArray);
            }
            try
            {
                // A cancel during the wait throws OperationCanceledException. Only thread 0 logs
                // it, so the stop is logged once.
                _barrier.SignalAndWait(token);
            }
            catch (OperationCanceledException)
            {
                if (threadID == 0)
                {
                    Logs.AddStopMultiLogs();
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            if (!token.IsCancellationRequested && threadID == 0)
            {
                // Only thread 0 starts the UI timer. It is posted to the dispatcher so the
                // subscription and its frame handler run on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(StartUiTimer);
            }
            long timer = Stopwatch.GetTimestamp();

            while (!token.IsCancellationRequested && Stopwatch.GetElapsedTime(timer).TotalMilliseconds < _testTime)
            {
                CpuStressTest.StressTestMixL1(cacheArray);
                _live[threadID]++;
            }
            if (token.IsCancellationRequested && threadID == 0)
            {
                Logs.AddStopMultiLogs();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private unsafe void CalculMultiStress(int threadID, CancellationToken token, long memPerCoreRamTest)
        {
            int index = _viewModel.SelectedTestIndex;
            // Tests 0 and 1 get a 1024-int or 2,097,152-int array; tests 2 and 3 use no array.
            int[] cacheArray = index == 0 || index == 1 ? SetIntArray(index)! : null!;
            IntPtr memoryPointer = IntPtr.Zero;
            long bufferSize = 0;
            long start = Stopwatch.GetTimestamp();
            // A failed allocation is caught below like a failing kernel, so the task still ends.
            try
            {
                if (memPerCoreRamTest != 0)
                {
                    (memoryPointer, bufferSize) = SetUnmanagedBuffer(memPerCoreRamTest);
                    // Rounds the swept length down to a multiple of 64 bytes, so 1000 becomes 960.
                    // The full requested size is still allocated, so the sweep stays inside the
                    // buffer.
                    bufferSize = bufferSize / 64 * 64;
                }

                // There is no barrier in stress mode. Each task starts its own clock, and thread 0
                // starts the UI timer without waiting for the others.
                if (!token.IsCancellationRequested && threadID == 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(StartUiTimer);
                }

                while (!token.IsCancellationRequested && Stopwatch.GetElapsedTime(start).TotalMilliseconds < _testTime)
                {
                    switch (index)
                    {
                        case 0:
                            CpuStressTest.StressTestMixL1(cacheArray);
                            break;
                        case 1:
                            CpuStressTest.StressTestMixL2L3(cacheArray);
                            break;
                        case 2:
                            CpuStressTest.StressTestAVX2();
                            break;
                        case 3:
                            CpuStressTest.MemoryBandwidthStressUnsafeUnmanaged(memoryPointer, bufferSize, token);
                            // Each full sweep adds the swept length. The continue skips the _live
                            // count because this test is measured in bytes.
                            _memoryBytesPerThread[threadID] += bufferSize;
                            continue;
                    }
                    _live[threadID]++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The finally block frees the native buffer even when a kernel throws.
                if (memoryPointer != IntPtr.Zero)
                {
                    NativeMemory.Free((void*)memoryPointer);
                }
            }
            if (token.IsCancellationRequested && threadID == 0)
            {
                Logs.AddStopLogs((int)Stopwatch.GetElapsedTime(start).TotalMilliseconds);
            }
        }
        private void StartUiTimer()
        {
            _startTimestamp = Stopwatch.GetTimestamp();
            _lastUiUpdateTime = TimeSpan.Zero;
            CompositionTarget.Rendering += OnRendering;
        }
        /// <summary>
        /// Runs on every rendered frame; the 100 ms check limits updates to about ten per second.
        /// </summary>
        private void OnRendering(object? sender, EventArgs e)
        {
            var elapsed = Stopwatch.GetElapsedTime(_startTimestamp);
            if ((elapsed - _lastUiUpdateTime).TotalMilliseconds < UiUpdateInterval)
            {
                return;
            }
            if (_viewModel.BenchSelected)
            {
                // Projects the final score from the rate so far. For example, a sum of 1,200 after
                // 10 s of a 60,000 ms run shows 1200 * 6 = 7200.
                _viewModel.MultiResult = (_live.Sum() * (_testTime / elapsed.TotalMilliseconds)).ToString("F0");
                _viewModel.BarMultiValue = (int)elapsed.TotalMilliseconds;
            }
            else
            {
                // Shows the remaining time as days, hours, minutes and seconds, so 90 s left shows
                // 00d:00h:01m:30s. Once the time runs out the text stops changing.
                var timeToShow = TimeSpan.FromMilliseconds(_testTime) - elapsed;
                if (timeToShow.TotalSeconds >= 0)
                {
                    _viewModel.TimeDisplay = string.Format(MainWindowViewModel.TimeDisplayFormat, timeToShow.Days, timeToShow.Hours, timeToShow.Minutes, timeToShow.Seconds);
                }
                if (_viewModel.SelectedTestIndex == 3)
                {
                    long totalBytes = _memoryBytesPerThread.Sum();
                    double seconds = elapsed.TotalSeconds;
                    // Bytes per second divided by 1,048,576 gives MB/s. For example, 20 GiB swept
                    // in 2 s is 10,240 MB/s, which is 1024 or more and so shows as 10.00 GB/s.
                    double mbPerSecondTotal = seconds > 0 ? totalBytes / seconds / 1048576 : 0;
                    if (mbPerSecondTotal >= 1024)
                    {
                        double gbps = mbPerSecondTotal / 1024.0;
                        _viewModel.StressMultiResult = $"{gbps:F2} GB/s";
                    }
                    else
                    {
                        _viewModel.StressMultiResult = $"{mbPerSecondTotal:F0} MB/s";
                    }
                }
                else
                {
                    // Other stress tests scale the count to a fixed 30-second equivalent, so 500
                    // calls in 10 s shows 1500.
                    _viewModel.StressMultiResult = (_live.Sum() * (30000 / elapsed.TotalMilliseconds)).ToString("F0");
                }
                _viewModel.StressBarMultiValue = (int)elapsed.TotalMilliseconds;
            }
            _lastUiUpdateTime = elapsed;
        }
        private void StopUiTimer()
        {
            CompositionTarget.Rendering -= OnRendering;
        }
        /// <summary>
        /// Returns 1024 ints (4 KiB) for index 0 and 2,097,152 ints (8 MiB) for index 1; any other
        /// index returns null.
        /// </summary>
        public static int[]? SetIntArray(int index)
        {
            switch (index)
            {
                case 0:
                    return new int[1024];
                case 1:
                    return new int[2097152];
                default:
                    return null;
            }
        }
        /// <summary>
        /// Allocates the whole requested size as uninitialized unmanaged memory and returns it with
        /// its size; the caller must release it with NativeMemory.Free. NativeMemory.Alloc throws
        /// OutOfMemoryException when the allocation fails.
        /// </summary>
        public static unsafe (IntPtr, long) SetUnmanagedBuffer(long freeMemPerCore)
        {
            return ((IntPtr)NativeMemory.Alloc((nuint)freeMemPerCore), freeMemPerCore);
        }
    }
}
