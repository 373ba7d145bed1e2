/*
 * Stand-in for the leaderboard server, which can't be had. It serves the five addresses that
 * OnlineCheck calls, and nothing else, keeping users, tokens and scores in memory: the current
 * release (1.0.0, or what --CurrentVersion gives), registration, log-in with a new random token,
 * the upload of a score (one kept a user, replaced unless the kept one is at least as good in both
 * scores) and the list of kept scores, in the camelCase JSON they came in. It listens where --urls
 * says; the program finds it through the setting CPU_BENCHMARK_SERVER.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
string currentVersion = app.Configuration["CurrentVersion"] ?? "1.0.0";
var gate = new object();
var passwords = new Dictionary<string, string>();
var users = new Dictionary<string, string>();
var scores = new Dictionary<string, JsonObject>();

app.MapGet("/WCB/download/currentversion.txt", () => currentVersion);

app.MapPost("/api/users/register", (Account account) =>
{
    if (string.IsNullOrEmpty(account.Username) || string.IsNullOrEmpty(account.Password))
    {
        return Results.BadRequest();
    }
    lock (gate)
    {
        return passwords.TryAdd(account.Username, account.Password) ? Results.Ok() : Results.BadRequest();
    }
});

app.MapPost("/api/users/login", (Account account) =>
{
    lock (gate)
    {
        if (account.Username is null || !passwords.TryGetValue(account.Username, out var password) || password != account.Password)
        {
            return Results.Unauthorized();
        }
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        users[token] = account.Username;
        return Results.Ok(new { token });
    }
});

app.MapPost("/api/wcb/submit", (HttpRequest request, JsonObject score) =>
{
    string authorization = request.Headers.Authorization.ToString();
    lock (gate)
    {
        if (!authorization.StartsWith("Bearer ") || !users.TryGetValue(authorization["Bearer ".Length..], out var user))
        {
            return Results.Unauthorized();
        }
        if (scores.TryGetValue(user, out var kept) && Points(kept, "singleScore") >= Points(score, "singleScore") && Points(kept, "multiScore") >= Points(score, "multiScore"))
        {
            return Results.Text("Score ignored");
        }
        score["userInfo"] ??= new JsonObject();
        score["userInfo"]!["username"] = user;
        scores[user] = score;
        return Results.Ok();
    }
});

app.MapGet("/api/wcb/scores.json", () =>
{
    lock (gate)
    {
        return Results.Json(scores.Values.ToList());
    }
});

app.Run();

static int Points(JsonObject score, string name) => score[name]?.GetValue<int>() ?? 0;

record Account(string? Username, string? Password);
