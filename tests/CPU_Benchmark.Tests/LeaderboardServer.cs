using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace CPU_Benchmark.Tests;

/// <summary>
/// Starts the leaderboard stand-in of stubs/ in this process on a free loopback port, and points
/// the setting CPU_BENCHMARK_SERVER at it before OnlineCheck is first used.
/// </summary>
public sealed class LeaderboardServer
{
    public string Address { get; } = $"http://127.0.0.1:{FreePort()}";

    public LeaderboardServer()
    {
        Environment.SetEnvironmentVariable("CPU_BENCHMARK_SERVER", Address);
        var entryPoint = Assembly.Load("LeaderboardServer").EntryPoint!;
        new Thread(() => entryPoint.Invoke(null, [new[] { "--urls", Address, "--Logging:LogLevel:Default=Warning" }])) { IsBackground = true }.Start();
        using var client = new HttpClient();
        for (int attempt = 0; attempt < 100; attempt++)
        {
            try
            {
                client.GetStringAsync(Address + "/WCB/download/currentversion.txt").Wait();
                return;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("The leaderboard stand-in did not start.");
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
