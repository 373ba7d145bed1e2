/*
 * Keeps a whole number only XOR-masked with a mask given at construction, so the plain value never
 * sits in memory; Value unmasks it on read and masks it on write. A value never set reads 0.
 * Crypto supplies the masks from the system's cryptographic random generator.
 */
using System.Numerics;
using System.Security.Cryptography;

namespace CPU_Benchmark.Models
{
    public class Obfuscated<T> where T : IBinaryInteger<T>
    {
        private readonly long _mask;
        private long _masked;
        public Obfuscated(long mask)
        {
            _mask = mask;
            _masked = mask;
        }
        public T Value
        {
            get => T.CreateTruncating(_masked ^ _mask);
            set => _masked = long.CreateTruncating(value) ^ _mask;
        }
    }

    public static class Crypto
    {
        public static long GenerateRandomLong()
        {
            return BitConverter.ToInt64(RandomNumberGenerator.GetBytes(sizeof(long)));
        }
    }
}
