/*
 * Round-trips scores and settings through CollectionManagement's JSON files, and looks for one
 * stop line in the log file. All of this happens in the temporary folder that TemporaryAppData
 * sets through XDG_CONFIG_HOME.
 */
using System.Collections.ObjectModel;
using CPU_Benchmark.Models;

namespace CPU_Benchmark.Tests;

public class StorageTests
{
    [Fact]
    public void ScoresComeBackWithTheirValues()
    {
        var date = new DateTime(2026, 12, 18, 10, 30, 0);
        var scores = new ObservableCollection<Score>
        {
            new() { Date = date, SingleScore = 1234, MultiScore = 9876, UserInfo = new UserInfo { CpuModel = "Test CPU", SystemId = "A|B|C|D" } },
            new() { Date = date, SingleScore = 555 },
        };

        CollectionManagement.SaveScore(scores);
        var loaded = CollectionManagement.LoadScores();

        Assert.Equal(2, loaded.Count);
        Assert.Equal(date, loaded[0].Date);
        Assert.Equal(1234, loaded[0].SingleScore);
        Assert.Equal(9876, loaded[0].MultiScore);
        Assert.Equal("Test CPU", loaded[0].UserInfo.CpuModel);
        Assert.Equal("A|B|C|D", loaded[0].UserInfo.SystemId);
        Assert.Equal(555, loaded[1].SingleScore);
        Assert.Equal(0, loaded[1].MultiScore);
    }

    [Fact]
    public void SettingsComeBackWithTheSavedAccount()
    {
        var settings = new Settings { AutoLogin = true };
        settings.AccountInfo = new AccountInfo { Username = "alice", Password = "secret" };

        CollectionManagement.SaveSettings(settings);
        var loaded = CollectionManagement.LoadSettings();

        // The test never sets RememberUser, so this checks the value it has after saving and
        // loading.
        Assert.True(loaded.RememberUser);
        Assert.True(loaded.AutoLogin);
        Assert.Equal("alice", loaded.AccountInfo.Username);
        Assert.Equal("secret", loaded.AccountInfo.Password);
    }

    [Fact]
    public void StopLineReachesTheLogFile()
    {
        // 90,500 ms is 1 min 30.5 s; the format shows no fraction, so the half second is dropped.
        Logs.AddStopLogs(90_500);

        // On Linux, .NET resolves the application data folder from XDG_CONFIG_HOME, so this is the
        // path that Logs writes to.
        string log = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, "CPU Benchmark", "logs.txt"));
        Assert.Contains("Stress test stopped after 00d:00h:01m:30s.", log);
    }
}
