/*
 * Runs the single-core benchmark on the calling thread. It does 5 seconds of uncounted
 * StressTestMixL1 warm-up, forces a garbage collection, and then counts kernel calls for 30
 * seconds. While the loop runs, a frame-driven UI timer started and stopped through the dispatcher
 * shows a projected score and progress. The exact count is written at the end unless the run was
 * cancelled.
 */
using CPU_Benchmark.ViewModels;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace CPU_Benchmark.CpuBenchmark
{
    internal class SingleCore
    {
        private readonly MainWindowViewModel _viewModel;
        private readonly int _testTime;
        private const int UiUpdateInterval = 100;
        private int _singleTestScore;
        private long _startTimestamp;
        private TimeSpan _lastUiUpdateTime;
        public SingleCore(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            _testTime = 30000;
            // Sets the progress bar maximum to the same 30,000 ms that the timed loop runs for.
            _viewModel.SingleMax = _testTime;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartSingleTest(CancellationToken token)
        {
            _singleTestScore = 0;
            int[] cacheArray = new int[1024];
            long start = Stopwatch.GetTimestamp();
            while (!token.IsCancellationRequested &&
                Stopwatch.GetElapsedTime(start).TotalMilliseconds < 5000)
            {
                CpuStressTest.StressTestMixL1(cacheArray);
            }
            // Collecting twice around WaitForPendingFinalizers also reclaims objects released by
            // finalizers, making a collection less likely during the timed loop.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            if (!token.IsCancellationRequested)
            {
                Application.Current.Dispatcher.BeginInvoke(StartUiTimer);
            }
            long timer = Stopwatch.GetTimestamp();
            while (!token.IsCancellationRequested && Stopwatch.GetElapsedTime(timer).TotalMilliseconds < _testTime)
            {
                CpuStressTest.StressTestMixL1(cacheArray);
                _singleTestScore++;
            }
            // Invoke blocks until the handler is removed, so no later frame can overwrite the
            // final score written next. At the Normal priority of the BeginInvoke above it runs
            // after a start still queued. On cancel, the last projected value stays on screen.
            Application.Current.Dispatcher.Invoke(StopUiTimer, DispatcherPriority.Normal);
            if (!token.IsCancellationRequested)
            {
                _viewModel.BarSingleValue = _testTime;
                _viewModel.SingleResult = _singleTestScore.ToString();
            }
            cacheArray = null!;
        }
        private void StartUiTimer()
        {
            _startTimestamp = Stopwatch.GetTimestamp();
            _lastUiUpdateTime = TimeSpan.Zero;
            CompositionTarget.Rendering += OnRendering;
        }
        private void OnRendering(object? sender, EventArgs e)
        {
            var elapsed = Stopwatch.GetElapsedTime(_startTimestamp);
            if ((elapsed - _lastUiUpdateTime).TotalMilliseconds < UiUpdateInterval)
            {
                return;
            }
            // For example, 400 calls after 10,000 ms of a 30,000 ms run shows 400 * 3 = 1200.
            _viewModel.SingleResult = (_singleTestScore * (_testTime / elapsed.TotalMilliseconds)).ToString("F0");
            _viewModel.BarSingleValue = (int)elapsed.TotalMilliseconds;
            _lastUiUpdateTime = elapsed;
        }
        private void StopUiTimer()
        {
            CompositionTarget.Rendering -= OnRendering;
        }
    }
}
