/*
 * Shows the leaderboard's scores through OnlineScoreViewModel, which shares the main view model's
 * online score collection.
 */
using System.Windows;
using CPU_Benchmark.ViewModels;

namespace CPU_Benchmark.Views
{
    public partial class OnlineScoreView : Window
    {
        public OnlineScoreView(MainWindowViewModel viewModel)
        {
            DataContext = new OnlineScoreViewModel(viewModel);
            InitializeComponent();
        }
    }
}
