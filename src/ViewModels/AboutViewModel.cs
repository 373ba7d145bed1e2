/*
 * Gives the about window the program's version to show.
 */
namespace CPU_Benchmark.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        public string Version { get; }
        public AboutViewModel(string version)
        {
            Version = version;
        }
    }
}
