/*
 * Hardware, OS and user details attached to a score. SystemId starts as an empty string rather
 * than null. IsCurrentSystem is left out of JSON, so it is never read from or written to it.
 */
using System.Text.Json.Serialization;

namespace CPU_Benchmark.Models
{
    public class UserInfo
    {
        public string? CpuModel { get; set; }
        public string? CpuCoreCount { get; set; }
        public string? RamSpeed { get; set; }
        public string? Gpu { get; set; }
        public string? Mobo { get; set; }
        public string? Ram { get; set; }
        public string? OsInfo { get; set; }
        public string? Username { get; set; }
        public string SystemId { get; set; } = string.Empty;
        [JsonIgnore]
        public bool IsCurrentSystem { get; set; }
    }
}
