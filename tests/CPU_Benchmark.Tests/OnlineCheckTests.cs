/*
 * Runs OnlineCheck against the leaderboard server, which the LeaderboardServer fixture starts once
 * for the whole class. Checks the short strings it returns: "ok" or "BadRequest" when registering,
 * and "ok", "ignored", "expired" or "connection" when uploading.
 */
using System.Net;
using System.Net.Http.Json;
using CPU_Benchmark.Models;

namespace CPU_Benchmark.Tests;

public class OnlineCheckTests : IClassFixture<LeaderboardServer>
{
    private readonly LeaderboardServer _server;

    public OnlineCheckTests(LeaderboardServer server)
    {
        _server = server;
    }

    private static Score NewScore(int single, int multi) => new() { Date = DateTime.Now, SingleScore = single, MultiScore = multi, UserInfo = new UserInfo { CpuModel = "Test CPU" } };

    [Fact]
    public async Task RegisterAnswersOkThenBadRequestForTheSameName()
    {
        using var client = new HttpClient();
        // The server keeps its users in memory for the whole class, so each test uses its own user
        // name; a name registered twice is refused.
        var account = new AccountInfo { Username = "carol", Password = "secret" };

        Assert.Equal("ok", await OnlineCheck.Register(client, account));
        Assert.Equal("BadRequest", await OnlineCheck.Register(client, account));
    }

    [Fact]
    public async Task ScoreUploadKeepsTheBetterScoreAndIgnoresALowerOne()
    {
        using var client = new HttpClient();
        var account = new AccountInfo { Username = "dave", Password = "secret" };
        Assert.Equal("ok", await OnlineCheck.Register(client, account));
        // The token is fetched straight from the login address, because OnlineCheck.Login needs a
        // main view model.
        var login = await client.PostAsJsonAsync(_server.Address + "/api/users/login", account);
        var token = await login.Content.ReadFromJsonAsync<UserToken>();

        Assert.Equal("ok", await OnlineCheck.ScoreUpload(client, NewScore(1000, 4000), token!));
        // 900 is lower and 4000 is equal, so the kept score is at least as good in both. The
        // server answers "Score ignored", which ScoreUpload reports as "ignored".
        Assert.Equal("ignored", await OnlineCheck.ScoreUpload(client, NewScore(900, 4000), token!));
    }

    [Fact]
    public async Task ScoreUploadWithATokenTheServerDidNotGiveIsExpired()
    {
        using var client = new HttpClient();

        // The server answers Unauthorized for a token it never issued.
        Assert.Equal("expired", await OnlineCheck.ScoreUpload(client, NewScore(1000, 4000), new UserToken { Token = "unknown" }));
    }

    [Fact]
    public async Task ScoreUploadWithNoServerAnsweringIsConnection()
    {
        // Every request goes through a loopback port where nothing listens.
        using var client = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{LeaderboardServer.FreePort()}") });

        // The request never reaches a server, so the failure is reported as "connection" rather
        // than a status.
        Assert.Equal("connection", await OnlineCheck.ScoreUpload(client, NewScore(1000, 4000), new UserToken { Token = "unknown" }));
    }
}
