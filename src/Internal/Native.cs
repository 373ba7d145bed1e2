/*
 * Tells whether the processor can run CpuStressTest.StressTestAVX2, which needs both AVX2 and FMA.
 */
using System.Runtime.Intrinsics.X86;

namespace CPU_Benchmark.Internal
{
    internal static class Native
    {
        public static bool IsAvx2Runnable()
        {
            return Avx2.IsSupported && Fma.IsSupported;
        }
    }
}
