/*
 * Runs the 30-second single-thread benchmark on the calling thread. After a 1.5 s warm-up it
 * repeats a million-term sum of the series for pi and counts passes until time runs out or
 * SingleStop is set. Progress and a live score go to shared app state during the run.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CPU_Benchmark
{
    internal class SingleCoreTest
    {
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void SingleTest()
        {
            var stopw = new Stopwatch();
            int loopNum = 0;
            int timerun = 30000;
            double sum = 0;
            double pi = 0;
            int n = 0;
            App.appstats.Threadfinished = false;

            stopw.Start();

            while (stopw.ElapsedMilliseconds < 1500)
            {
                sum = 0;
                for (; n < 1000000; n++)
                {
                    sum += Math.Pow(-1, n) / (2 * n + 1);
                }
                pi = sum * 4;
                n = 0;

                if (App.appstats.SingleStop) break;
            }

            stopw.Restart();
            for (; stopw.ElapsedMilliseconds < timerun; loopNum++)
            {
                // Scales passes to the full 30000 ms: 50 passes at 15000 ms gives 100.
                if (loopNum > 0) App.appstats.singleResult = ((loopNum * timerun) / stopw.ElapsedMilliseconds).ToString();

                App.appstats.barSingleValue = (int)stopw.ElapsedMilliseconds;
                sum = 0;
                for (; n < 1000000; n++)
                {
                    sum += Math.Pow(-1, n) / (2 * n + 1);
                }
                pi = sum * 4;
                n = 0;

                if (App.appstats.SingleStop) break;
            }

            stopw.Reset();
            App.appstats.Threadfinished = true;
            // A stopped run reports "Stopped" instead of a partial count, while a full run reports
            // the raw pass count and fills the bar.
            if (App.appstats.SingleStop)
            {
                App.appstats.singleResult = "Stopped";
            }
            else
            {
                App.appstats.barSingleValue = timerun;
                App.appstats.singleResult = loopNum.ToString();
            }
            App.appstats.btnSingleContent = "Run Single Core Test";
        }
    }
}
