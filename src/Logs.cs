/*
 * Appends a dated line to the log file, beside the program's other files, for every finished and
 * stopped run, and adds each finished benchmark's score to the list and saves it. The stop lines
 * of the multi-core and stress runs are written from worker threads, so writes are locked.
 */
using System.Diagnostics;
using System.IO;
using CPU_Benchmark.Models;
using CPU_Benchmark.ViewModels;

namespace CPU_Benchmark
{
    public static class Logs
    {
        /// <summary>
        /// The log file shares its folder with scores.json and settings.json, so it moves wherever
        /// that folder does.
        /// </summary>
        private static readonly string LogFile = Path.Combine(CollectionManagement.Folder, "logs.txt");
        /// <summary>
        /// One lock guards both appending and creating the file, so OpenLogs never creates it while
        /// a line is being written.
        /// </summary>
        private static readonly object LogLock = new();
        /// <summary>
        /// The letters d, h, m and s are escaped as literals. For example, 90,500 ms formats as
        /// 00d:00h:01m:30s, and fractions of a second are dropped.
        /// </summary>
        private const string DurationFormat = @"dd\d\:hh\h\:mm\m\:ss\s";

        public static void AddSingleLogs(MainWindowViewModel viewModel)
        {
            WriteLine($"Single core test finished. Score: {viewModel.SingleResult}");
            // The log line is written first, so it stays even if int.Parse throws on a result that
            // is not a plain integer.
            AddScore(viewModel, new Score { Date = DateTime.Now, SingleScore = int.Parse(viewModel.SingleResult), UserInfo = CurrentUserInfo(viewModel) });
        }
        public static void AddMultiLogs(MainWindowViewModel viewModel)
        {
            // Only a benchmark yields a score; a stress test writes just its duration.
            if (viewModel.BenchSelected)
            {
                WriteLine($"Multi core test finished. Score: {viewModel.MultiResult}");
                AddScore(viewModel, new Score { Date = DateTime.Now, MultiScore = int.Parse(viewModel.MultiResult), UserInfo = CurrentUserInfo(viewModel) });
            }
            else
            {
                // StressMultiMax is read as milliseconds, and SelectedTestIndex must lie inside
                // StressTestChoice.
                WriteLine($"Stress test '{viewModel.StressTestChoice[viewModel.SelectedTestIndex]}' finished after {TimeSpan.FromMilliseconds(viewModel.StressMultiMax).ToString(DurationFormat)}.");
            }
        }
        /// <summary>
        /// One score holds both results, unlike the single and multi runs, which each fill only
        /// one.
        /// </summary>
        public static Score AddRunAllLogs(MainWindowViewModel viewModel)
        {
            WriteLine($"All tests finished. Single core score: {viewModel.SingleResult}, multi core score: {viewModel.MultiResult}");
            var score = new Score
            {
                Date = DateTime.Now,
                SingleScore = int.Parse(viewModel.SingleResult),
                MultiScore = int.Parse(viewModel.MultiResult),
                UserInfo = CurrentUserInfo(viewModel)
            };
            AddScore(viewModel, score);
            return score;
        }
        public static void AddStopSingleLogs()
        {
            WriteLine("Single core test stopped.");
        }
        public static void AddStopMultiLogs()
        {
            WriteLine("Multi core test stopped.");
        }
        public static void AddStopBenchLogs()
        {
            WriteLine("All tests stopped.");
        }
        public static void AddStopLogs(int milliseconds)
        {
            WriteLine($"Stress test stopped after {TimeSpan.FromMilliseconds(milliseconds).ToString(DurationFormat)}.");
        }
        public static void OpenLogs()
        {
            lock (LogLock)
            {
                Directory.CreateDirectory(CollectionManagement.Folder);
                if (!File.Exists(LogFile))
                {
                    // The stream from File.Create is disposed at once, so no handle stays open
                    // when the shell opens the file.
                    File.Create(LogFile).Dispose();
                }
            }
            // The file opens outside the lock in the program the shell associates with .txt files.
            Process.Start(new ProcessStartInfo(LogFile) { UseShellExecute = true });
        }
        private static void WriteLine(string text)
        {
            lock (LogLock)
            {
                // The folder is created on every write, so logging works before any score or
                // setting has been saved.
                Directory.CreateDirectory(CollectionManagement.Folder);
                // Each line starts with the local time in 24-hour form.
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
        private static void AddScore(MainWindowViewModel viewModel, Score score)
        {
            viewModel.Scores.Add(score);
            // The whole list is rewritten to scores.json after every added score.
            CollectionManagement.SaveScore(viewModel.Scores);
        }
        /// <summary>
        /// The current system's details; Username stays empty until the score is uploaded.
        /// </summary>
        private static UserInfo CurrentUserInfo(MainWindowViewModel viewModel)
        {
            // Mobo and OsInfo each join two parts with a space, so an empty part leaves a stray
            // space.
            return new UserInfo
            {
                CpuModel = viewModel.CPUname,
                CpuCoreCount = viewModel.CoreCount,
                RamSpeed = viewModel.RamSpeed,
                Ram = viewModel.Ram,
                Gpu = viewModel.GPUname,
                Mobo = $"{viewModel.MoboBrand} {viewModel.Mobo}",
                OsInfo = $"{viewModel.WinName} {viewModel.WinVersion}",
                SystemId = MainWindowViewModel.SystemId
            };
        }
    }
}
