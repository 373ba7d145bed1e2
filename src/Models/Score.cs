/*
 * Holds one benchmark result: its date, the single-core and multi-core scores, and the submitting
 * system's details. Both scores are held in wrapper fields built from random masks that are
 * generated once per process. They are exposed only through init-only properties, so each is set
 * once, at construction or deserialization.
 */
using CPU_Benchmark.ViewModels;
using System.Text.Json.Serialization;

namespace CPU_Benchmark.Models
{
    public class Score
    {
        public DateTime Date { get; init; }
        public int SingleScore
        {
            get => _singleScore.Value;
            init => _singleScore.Value = value;
        }
        public int MultiScore
        {
            get => _multiScore.Value;
            init => _multiScore.Value = value;
        }
        [JsonIgnore] 
        public bool HasValidScore => UserInfo.SystemId == MainWindowViewModel.SystemId && SingleScore != 0 && MultiScore != 0;
        public UserInfo UserInfo { get; init; } = new UserInfo();
        private static readonly long MaskSingle = Crypto.GenerateRandomLong();
        private static readonly long MaskMulti = Crypto.GenerateRandomLong();
        private readonly Obfuscated<int> _singleScore = new(MaskSingle);
        private readonly Obfuscated<int> _multiScore = new(MaskMulti);
    }
}
