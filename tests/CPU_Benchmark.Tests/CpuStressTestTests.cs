/*
 * Checks three CpuStressTest routines by what they leave in the memory they are given. After the
 * L1 mix, the values sum to 1,000,000, and all of them lie in the first 1024 slots. After the
 * L2/L3 mix, the same sum is spread over the whole array, and the last slot is reached. The memory
 * sweep adds one to each whole 8-byte element and stops early once cancelled.
 */
using System.Runtime.InteropServices;
using CPU_Benchmark.CpuBenchmark;

namespace CPU_Benchmark.Tests;

public class CpuStressTestTests
{
    [Fact]
    public void MixL1StaysInTheFirst1024Slots()
    {
        var cacheArray = new int[4096];

        CpuStressTest.StressTestMixL1(cacheArray);

        Assert.Equal(1_000_000, cacheArray.Take(1024).Sum());
        Assert.All(cacheArray.Skip(1024), slot => Assert.Equal(0, slot));
    }

    [Fact]
    public void MixL2L3SpreadsOverTheWholeArray()
    {
        var cacheArray = new int[100_000];

        CpuStressTest.StressTestMixL2L3(cacheArray);

        Assert.Equal(1_000_000, cacheArray.Sum());
        Assert.True(cacheArray[^1] > 0);
    }

    [Fact]
    public unsafe void MemorySweepAddsOneToEachWholeElementAndStopsWhenCancelled()
    {
        var buffer = new long[3];
        // The fixed block pins the array, so the raw pointer stays valid for both sweeps.
        fixed (long* p = buffer)
        {
            // 20 bytes hold two whole 8-byte elements; the third is not touched.
            CpuStressTest.MemoryBandwidthStressUnsafeUnmanaged((IntPtr)p, 20, CancellationToken.None);
            Assert.Equal(new long[] { 1, 1, 0 }, buffer);

            // Cancelled, the sweep stops at its first check, right after the first element.
            CpuStressTest.MemoryBandwidthStressUnsafeUnmanaged((IntPtr)p, 24, new CancellationToken(true));
            Assert.Equal(new long[] { 2, 1, 0 }, buffer);
        }
    }
}
