/*
 * Checks two model rules. Turning AutoLogin off drops only the password, and turning RememberUser
 * off then drops the name. Joining the system ids keeps an empty slot for the unset part.
 */
using CPU_Benchmark.Models;

namespace CPU_Benchmark.Tests;

public class ModelTests
{
    [Fact]
    public void TurningRememberUserOrAutoLoginOffClearsItsPart()
    {
        var settings = new Settings { AutoLogin = true };
        settings.AccountInfo = new AccountInfo { Username = "alice", Password = "secret" };

        settings.AutoLogin = false;
        Assert.Null(settings.AccountInfo.Password);
        Assert.Equal("alice", settings.AccountInfo.Username);

        settings.RememberUser = false;
        Assert.Null(settings.AccountInfo.Username);
    }

    [Fact]
    public void CombinedSystemIdKeepsEveryPosition()
    {
        var ids = new SystemIds { CpuId = "A", MachineId = "C", SystemUUID = "D" };

        // The unset second id leaves nothing between its two separators.
        Assert.Equal("A||C|D", ids.GetCombinedSystemId());
    }
}
