/*
 * Gathers hardware and Windows details through WMI queries and registry reads and writes them
 * straight into the view model it was constructed with. GetAllInfo runs every collector in turn,
 * filling display strings (CPU, RAM, GPU, board, OS) and the identifier set in UserIds. Where WMI
 * returns several rows, most collectors keep the last row's values, while the CPU collector sums
 * core and thread counts across all rows. The free-memory helper is static and works without a
 * view model.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography;
using CPU_Benchmark.ViewModels;
using CPU_Benchmark.Models;


namespace CPU_Benchmark
{
    class SystemInfo
    {
        private MainWindowViewModel viewModel;
        public SystemInfo(MainWindowViewModel viewModel) 
        {
            this.viewModel = viewModel;
        }

        public void GetAllInfo()
        {
            GetCpuInfo();
            GetRamInfo();
            GetGpuInfo();
            GetMoboInfo();
            GetOsInfo();
            GetMachineID();
            GetUUID();
        }
        private void GetMachineID()
        {
            var result = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null);
            // A missing registry value makes GetValue return null here, so MachineId ends up null
            // rather than throwing.
            viewModel.UserIds.MachineId = result?.ToString();
        }
        private void GetUUID()
        {
            using var uuidSearcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
            foreach (ManagementObject obj in uuidSearcher.Get())
            {
                var uuid = obj["UUID"]?.ToString()?.Trim();
                // All-F and all-zero UUIDs are skipped as placeholders; if no row passes,
                // SystemUUID keeps its previous value, and among valid rows the last one wins.
                if (string.IsNullOrEmpty(uuid) || uuid == "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF" || uuid == "00000000-0000-0000-0000-000000000000")
                    continue;
                viewModel.UserIds.SystemUUID = uuid;
            }
        }
        private void GetCpuInfo()
        {
            uint corecount = 0;
            // Reset before summing so a repeated call does not add to the earlier thread count.
            viewModel.LogicCore = 0;
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT ProcessorId, Name, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
            foreach (ManagementObject obj in searcher.Get())
            {
                viewModel.CPUname = ((string)obj["Name"]).Trim();
                viewModel.UserIds.CpuId = ((string)obj["ProcessorId"])?.Trim();
                // WMI reports these counts as uint32, so the boxed value is unboxed as uint before
                // the int conversion; two sockets of 8 cores and 16 threads give "16 Cores, 32
                // Threads".
                corecount += (uint)obj["NumberOfCores"];
                viewModel.LogicCore += (int)(uint)obj["NumberOfLogicalProcessors"];
            }
            viewModel.CoreCount = corecount.ToString() + " Cores, " + viewModel.LogicCore.ToString() + " Threads";
        }
        private void GetRamInfo()
        {
            // The total is divided by 1024 three times and rounded to the nearest integer, e.g.
            // 17,079,869,440 gives 15.9, shown as 16.
            int totalRam = (int)Math.Round(Win32Native.MemoryNativeMethod.GetTotalMemory() / 1024.0 / 1024 / 1024);
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Speed FROM Win32_PhysicalMemory");
            foreach (ManagementObject obj in searcher.Get())
            {
                // Rows without a speed are skipped; the last module reporting one sets the speed,
                // and with none RamSpeed keeps its old value.
                if (obj["Speed"] != null)
            {
                    viewModel.RamSpeed = obj["Speed"].ToString() + " MHz";
                }
            }
            viewModel.Ram = totalRam.ToString() + " GB, " + viewModel.RamSpeed;
        }
        private void GetOsInfo()
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Caption FROM Win32_OperatingSystem");
            foreach (ManagementObject obj in searcher.Get())
            {
                viewModel.WinName = (string)obj["Caption"];
            }
            string displayVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", "").ToString();
            string releaseId = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
            // DisplayVersion is preferred and ReleaseId is the fallback; when both are empty
            // WinVersion stays unchanged and the "N/A" text below applies if it is empty.
            if (displayVersion != "")
            {
                viewModel.WinVersion = displayVersion;
            }
            else if (releaseId != "")
            {
                viewModel.WinVersion = releaseId;
            }
            bool arch = Environment.Is64BitOperatingSystem;
            if (string.IsNullOrEmpty(viewModel.WinVersion))
            {
                viewModel.WinVersion = "N/A (Windows 10 Only)";
            }
            if (arch)
            {
                viewModel.WinName += " x64";
            }
            else
            {
                viewModel.WinName += " x86";
            }            
        }
        private void GetMoboInfo()
        {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Manufacturer, Product, SerialNumber FROM Win32_BaseBoard");
            foreach (ManagementObject obj in searcher.Get())
            {
                viewModel.MoboBrand = (string)obj["Manufacturer"];
                viewModel.Mobo = (string)obj["Product"];
                viewModel.UserIds.MoboSerial = (string)obj["SerialNumber"];
            }
        }
        private void GetGpuInfo()
        {
            using var searcher = new ManagementObjectSearcher("select * from Win32_VideoController");
            foreach (ManagementObject obj in searcher.Get())
            {
                // With several adapters, such as integrated plus discrete graphics, only the name
                // of the last one listed is kept.
                viewModel.GPUname = obj["Name"].ToString();
            }
        }
        public static UInt64 GetFreePhysicalMemoryInBytes()
        {
            UInt64 freePhysicalMemory = 0;
            using var searcher = new ManagementObjectSearcher("SELECT FreePhysicalMemory FROM Win32_OperatingSystem");
            foreach (ManagementObject obj in searcher.Get())
            {
                freePhysicalMemory = Convert.ToUInt64(obj["FreePhysicalMemory"]);              
            }
            // WMI reports FreePhysicalMemory in kilobytes, so 4,194,304 KB becomes 4,294,967,296
            // bytes; with no rows the result is 0.
            return freePhysicalMemory * 1024;
        }
    }
}
