/*
 * Workload kernels that the benchmark and stress threads call in tight loops, where each completed
 * call counts as one unit of score. The two mix kernels run one million iterations of
 * trigonometry, shift and XOR arithmetic, and increments into an int array owned by the caller;
 * they differ only in how much of that array they touch. The vector kernel chains fused
 * multiply-adds on 256-bit float vectors. The memory kernel sweeps a native buffer that the caller
 * allocates.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace CPU_Benchmark.CpuBenchmark
{
    public static class CpuStressTest
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StressTestMixL1(int[] cacheArray)
        {
            double dummy = 0;
            long longDummy = 0;
            int intDummy = 0;
            const int iterations = 1000000;

            for (int i = 1; i <= iterations; i++)
            {
                // Floating point operations
                dummy += Math.Sin(i * 0.0001) * Math.Cos(i * 0.0001);

                // Integer operations
                longDummy ^= (i * 31) ^ (longDummy << 1);
                intDummy += (i & 1) == 0 || i % 7 == 0 ? 1 : -1;

                // Cache operations
                int cacheIndex = (i * 17) & 1023;
                // The mask keeps the index in 0..1023, so the array must hold at least 1024 ints.
                // For example, i = 61 gives 1037 & 1023 = 13. The largest i*17 is 17,000,000, well
                // within int range.
                cacheArray[cacheIndex]++;
                longDummy ^= cacheArray[cacheIndex];
            }

            // Use results to prevent compiler optimization
            if (dummy == Double.MaxValue) { }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StressTestMixL2L3(int[] cacheArray)
        {
            double dummy = 0;
            long longDummy = 0;
            int intDummy = 0;
            const int iterations = 1000000;

            for (int i = 1; i <= iterations; i++)
            {
                // Floating point operations
                dummy += Math.Sin(i * 0.0001) * Math.Cos(i * 0.0001);

                // Integer operations
                longDummy ^= (i * 31) ^ (longDummy << 1);
                intDummy += (i & 1) == 0 || i % 7 == 0 ? 1 : -1;

                // Cache operations
                int cacheIndex = (i * 17) % cacheArray.Length;
                // The modulo walks the whole array in strides of 17 rather than only the first
                // 1024 slots. An empty array would throw DivideByZeroException.
                cacheArray[cacheIndex]++;
                longDummy ^= cacheArray[cacheIndex];
            }

            // Use results to prevent compiler optimization
            if (dummy == Single.MaxValue) { }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StressTestAVX2()
        {
            // Each iteration makes four MultiplyAdd calls, each computing a*b+c on 8 float lanes,
            // so one kernel call performs 100,000,000 of them. Every call uses the result of the
            // one before it.
            const int iterations = 25000000; // Peut être ajusté selon la puissance du CPU

            // Initialisation des vecteurs
            Vector256<float> multiplier1 = Vector256.Create(1.0f);
            Vector256<float> multiplier2 = Vector256.Create(1.0001f);
            Vector256<float> multiplier3 = Vector256.Create(1.0002f);
            Vector256<float> multiplier4 = Vector256.Create(1.0003f);

            for (int i = 0; i < iterations; i++)
            {
                // Effectue des calculs AVX2 lourds pour maximiser l'utilisation du CPU
                multiplier1 = Fma.MultiplyAdd(multiplier1, multiplier2, multiplier3);
                multiplier2 = Fma.MultiplyAdd(multiplier2, multiplier3, multiplier4);
                multiplier3 = Fma.MultiplyAdd(multiplier3, multiplier4, multiplier1);
                multiplier4 = Fma.MultiplyAdd(multiplier4, multiplier1, multiplier2);
            }

            // Compare avec zéro pour empêcher le compilateur d'optimiser
            _ = multiplier1 == Vector256<float>.Zero;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static unsafe void MemoryBandwidthStressUnsafeUnmanaged(IntPtr ptr, long bufferSize, CancellationToken token)
        {
            long dummy = 0;
            // Only whole 8-byte elements are touched, so a bufferSize of 20 sweeps 2 elements and
            // any size under 8 does nothing. ptr must address at least bufferSize bytes.
            long elementsCount = bufferSize / sizeof(long);
            long* p = (long*)ptr;
            for (long i = 0; i < elementsCount; i++)
            {
                p[i] += 1;
                dummy += p[i];
                // Cancellation is checked only when i is a multiple of 4096, which is once every
                // 32 KiB swept.
                if ((i & 4095) == 0 && token.IsCancellationRequested)
                {
                    break;
                }
            }
        }
    }
}
