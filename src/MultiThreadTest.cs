/*
 * Runs one all-thread benchmark worker per logical core, and each worker repeatedly sums a million
 * terms of the series 4·Σ(-1)^n/(2n+1), which approaches pi. The static arrays are shared by every
 * instance and indexed by worker ID. After a 1.5 s warm-up, each worker counts passes until the
 * run time ends or multiStop is set. Worker 0 alone publishes progress, and it writes the final
 * total once all workers meet.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CPU_Benchmark
{
    public class MultiThreadTest
    {
        /// <summary>
        /// Passes completed by each worker, summed for both the live score and the final score.
        /// </summary>
        private static int[] live = new int[App.appstats.LogicCore];
        /// <summary>
        /// Each worker sets its slot to 1 when done, and the sum reaching LogicCore releases all
        /// workers.
        /// </summary>
        private static int[] finished = new int[App.appstats.LogicCore];
        private int ThreadID;
        private static TimeSpan time;

        public MultiThreadTest(int ID)
        {
            ThreadID = ID;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void calculMulti()
        {
            double sum = 0;
            double pi = 0;
            int n = 0;
            int timerun = App.appstats.stressMultiRemote;
            bool benchCheck = App.appstats.benchCheck;
            var sw = new Stopwatch();
            finished[ThreadID] = 0;
            live[ThreadID] = 0;

            sw.Start();

            while (sw.ElapsedMilliseconds < 1500)
            {
                sum = 0;
                for (; n < 1000000; n++)
                {
                    sum += Math.Pow(-1, n) / (2 * n + 1);
                }
                pi = sum * 4;
                n = 0;

                if (App.appstats.multiStop) break;
            }

            sw.Restart();
            for (; sw.ElapsedMilliseconds < timerun; live[ThreadID]++)
            {
                if (ThreadID == 0)
                {
                    // Projects the pass total to the full run: 400 passes after 10000 ms of a
                    // 20000 ms run shows 800.
                    if (benchCheck && live[0] > 0) App.appstats.multiResult = ((int)(live.Sum() * ((double)timerun / (double)sw.ElapsedMilliseconds))).ToString();

                    App.appstats.barMultiValue = (int)sw.ElapsedMilliseconds;
                    if (!benchCheck)
                    {
                        // For example, 90000 ms left formats as 00d:00h:01m:30s.
                        time = TimeSpan.FromMilliseconds(timerun - (int)sw.ElapsedMilliseconds);
                        App.appstats.time = string.Format("{0:D2}d:{1:D2}h:{2:D2}m:{3:D2}s", time.Days, time.Hours, time.Minutes, time.Seconds);
                    }
                }

                sum = 0;
                for (; n < 1000000; n++)
                {
                    sum += Math.Pow(-1, n) / (2 * n + 1);
                }
                pi = sum * 4;
                n = 0;
                if (App.appstats.multiStop) break;
            }
            while (finished.Sum() != App.appstats.LogicCore) finished[ThreadID] = 1;
            sw.Reset();
            if (ThreadID == 0 && !App.appstats.multiStop)
            {
                App.appstats.barMultiValue = timerun;
                App.appstats.tempMulti = live.Sum();
            }
        }
    }
}
