/*
 * Holds four machine identifiers and joins them with '|' into one id. A null part becomes empty so
 * every position stays fixed: with only MoboSerial missing the result is "A||C|D".
 */
namespace CPU_Benchmark.Models
{
    public class SystemIds
    {
        public string? CpuId { get; set; }
        public string? MoboSerial { get; set; }
        public string? MachineId { get; set; }
        public string? SystemUUID { get; set; }
        public string GetCombinedSystemId()
        {
            return $"{CpuId ?? ""}|{MoboSerial ?? ""}|{MachineId ?? ""}|{SystemUUID ?? ""}";
        }
    }
}
