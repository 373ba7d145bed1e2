/*
 * Plain holders for a saved username and password, and for a token string, with no logic of their
 * own.
 */
namespace CPU_Benchmark.Models
{
    public class AccountInfo
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
    }
}

namespace CPU_Benchmark.Models
{
    public class UserToken
    {
        public string? Token { get; set; }
    }
}
