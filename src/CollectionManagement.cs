/*
 * Keeps the program's files as JSON in the folder "CPU Benchmark" under the user's application data
 * folder: the score list and the settings, each read back at the next start (empty or default when
 * there is no file yet). It also fills the shared online score collection from the leaderboard's
 * JSON list, whose names are camelCase.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using CPU_Benchmark.Models;
using CPU_Benchmark.ViewModels;

namespace CPU_Benchmark
{
    public static class CollectionManagement
    {
        internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CPU Benchmark");
        private static readonly string ScoresFile = Path.Combine(Folder, "scores.json");
        private static readonly string SettingsFile = Path.Combine(Folder, "settings.json");

        public static void SaveScore(ObservableCollection<Score> scores)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(ScoresFile, JsonSerializer.Serialize(scores));
        }
        public static ObservableCollection<Score> LoadScores()
        {
            if (!File.Exists(ScoresFile))
            {
                return new ObservableCollection<Score>();
            }
            return JsonSerializer.Deserialize<ObservableCollection<Score>>(File.ReadAllText(ScoresFile)) ?? new ObservableCollection<Score>();
        }
        public static void SaveSettings(Settings settings)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings));
        }
        public static Settings LoadSettings()
        {
            if (!File.Exists(SettingsFile))
            {
                return new Settings();
            }
            return JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsFile)) ?? new Settings();
        }
        /// <summary>
        /// Replaces the content of viewModel.OnlineScores, the collection OnlineScoreViewModel
        /// shows, with the scores of the leaderboard's list.
        /// </summary>
        public static void LoadOnlineCollection(string contents, MainWindowViewModel viewModel)
        {
            viewModel.OnlineScores.Clear();
            foreach (var score in JsonSerializer.Deserialize<List<Score>>(contents, JsonSerializerOptions.Web) ?? new List<Score>())
            {
                viewModel.OnlineScores.Add(score);
            }
        }
    }
}
