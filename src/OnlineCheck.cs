/*
 * Talks to the online leaderboard service over a caller-supplied HttpClient: it checks for a newer
 * release, downloads the online score list, logs in, registers and uploads scores. Every request
 * is capped by its own five-second cancellation token, and timeouts and other exceptions never
 * escape; they end as a silent return, false, or the status word "connection". Login is the only
 * call that writes session state: it stores the returned token and account details on the view
 * model. ScoreUpload needs that token, so Login must succeed before an upload can be authorised.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CPU_Benchmark.ViewModels;
using CPU_Benchmark.Models;


namespace CPU_Benchmark
{
    public static class OnlineCheck
    {
        /// <summary>
        /// The leaderboard server, from the setting CPU_BENCHMARK_SERVER when it is set.
        /// </summary>
        private static readonly string Server = (Environment.GetEnvironmentVariable("CPU_BENCHMARK_SERVER") ?? "https://www.benchmark-scores.example").TrimEnd('/');
        private static readonly string UpdateCheckUrl = Server + "/WCB/download/currentversion.txt";
        private static readonly string UploadUrl = Server + "/api/wcb/submit";
        private static readonly string RegisterUrl = Server + "/api/users/register";
        private static readonly string LoginUrl = Server + "/api/users/login";
        private static readonly string OnlineScoreUrl = Server + "/api/wcb/scores.json";

        /// <summary>
        /// Compares release numbers part by part, e.g. local "v1.2.10" is older than a remote
        /// "1.3.0", so the update dialog opens; any network failure or timeout returns without
        /// showing anything.
        /// </summary>
        public static async Task VersionUpdateAsync(HttpClient httpClient, string version)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            string latestVersion;
            try
            {
                latestVersion = await httpClient.GetStringAsync(UpdateCheckUrl, cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }

            // Version.TryParse accepts surrounding whitespace such as a trailing newline in the
            // text file, and a reply that is no version quietly skips the check.
            if (!Version.TryParse(latestVersion, out var versionRemote)) return;
            // The pattern is a character class, so it strips every 'v' and '|' from the local
            // version string.
            if (Version.Parse(Regex.Replace(version, @"[v|]", "")) < versionRemote)
            {
                new UpdateWindowView().ShowDialog();
            }
        }
        /// <summary>
        /// Returns false on timeout or any request error, leaving the current collection untouched;
        /// on success the raw response text is handed to CollectionManagement and true is returned.
        /// </summary>
        public static async Task<bool> OnlineScoreRequest(MainWindowViewModel viewModel)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            string contents;
            try
            {
                contents = await viewModel.HttpClient.GetStringAsync(OnlineScoreUrl, cts.Token);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            CollectionManagement.LoadOnlineCollection(contents, viewModel);
            return true;
        }
        /// <summary>
        /// Returns "ok" on success, the status code name (e.g. "Unauthorized") for a non-success
        /// reply, and "connection" for a timeout, an exception or a null token body.
        /// </summary>
        public static async Task<string> Login(AccountInfo info, MainWindowViewModel viewModel)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            try
            {
                var response = await viewModel.HttpClient.PostAsJsonAsync(LoginUrl, info, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    var userToken = await response.Content.ReadFromJsonAsync<UserToken>();
                    if (userToken is not null)
                    {
                        viewModel.UploadToken = userToken;
                        viewModel.LoginInfo = info;
                        viewModel.UserAccount = info.Username;
                        viewModel.ImageVisibility = Visibility.Visible;
                        viewModel.AccountAction = "Log out";
                        // AutoLogin keeps both username and password in settings; otherwise
                        // RememberUser keeps only the username; with neither set, the saved
                        // account is left as it was.
                        if (viewModel.Settings.AutoLogin)
                        {
                            viewModel.Settings.AccountInfo = new AccountInfo()
                            {
                                Username = info.Username,
                                Password = info.Password
                            };
                        }
                        else if (viewModel.Settings.RememberUser)
                        {
                            viewModel.Settings.AccountInfo = new AccountInfo()
                            {
                                Username = info.Username
                            };
                        }
                        return "ok";
                    }
                    return "connection";
                }
                Debug.WriteLine($"login failed: {response.StatusCode}");
                return response.StatusCode.ToString();
            }
            catch (OperationCanceledException)
            {
                return "connection";
            }
            catch (Exception)
            {
                return "connection";
            }
        }
        /// <summary>
        /// Any non-success status is reported as "BadRequest" whatever the actual code, while
        /// timeouts and exceptions give "connection".
        /// </summary>
        public static async Task<string> Register(HttpClient httpClient, AccountInfo info)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            try
            {
                var response = await httpClient.PostAsJsonAsync(RegisterUrl, info, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return "ok";
                }
                return "BadRequest";
            }
            catch (OperationCanceledException)
            {
                return "connection";
            }
            catch (Exception)
            {
                return "connection";
            }
        }
        /// <summary>
        /// Returns "ignored" when the server accepts the request but its body contains "Score
        /// ignored", "ok" for other successes, "expired" for any non-success status, and
        /// "connection" on timeout or exception, including a null uploadToken.
        /// </summary>
        public static async Task<string> ScoreUpload(HttpClient httpClient, Score info, UserToken uploadToken)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            try
            {
                // The bearer header is set on the client's default headers, so it stays on every
                // later request made through the same client.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", uploadToken.Token);
                var response = await httpClient.PostAsJsonAsync(UploadUrl, info, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (content.Contains("Score ignored"))
                    {
                        return "ignored";
                    }
                    return "ok";
                }
                Debug.WriteLine($"Score upload failed: {response.StatusCode}");
                return "expired";
            }
            catch (OperationCanceledException)
            {
                return "connection";
            }
            catch (Exception)
            {
                return "connection";
            }
        }

    }
}
