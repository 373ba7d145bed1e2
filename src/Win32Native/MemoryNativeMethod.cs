/*
 * Reads total installed physical memory in bytes through the Windows GlobalMemoryStatusEx call.
 */
using System;
using System.Runtime.InteropServices;

namespace CPU_Benchmark.Win32Native
{
    class MemoryNativeMethod
    {
        [DllImport("kernel32.dll", SetLastError = true)]

        static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        public struct MEMORYSTATUSEX
        {
            public int dwLength;
            public int dwMemoryLoad;
            public UInt64 ullTotalPhys;
            public UInt64 ullAvailPhys;
            public UInt64 ullTotalPageFile;
            public UInt64 ullAvailPageFile;
            public UInt64 ullTotalVirtual;
            public UInt64 ullAvailVirtual;
            public UInt64 ullAvailExtendedVirtual;
        }

        public static ulong GetTotalMemory()
        {
            MEMORYSTATUSEX memStatus = new MEMORYSTATUSEX();
            // The API requires the struct size here: two 4-byte ints plus seven 8-byte fields make
            // 64.
            memStatus.dwLength = 64;
            bool success = GlobalMemoryStatusEx(ref memStatus);

            // If the call fails, the field keeps its initial zero.
            return memStatus.ullTotalPhys;
        }
    }
}
