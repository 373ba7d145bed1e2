/*
 * Backs the window of shared online scores. It wraps the score collection and sort map owned by
 * MainWindowViewModel in a ListCollectionView, filters that view by a CPU search string, and
 * toggles the sort order when a column header is clicked. Setting CpuSearch refreshes the view,
 * which runs the filter again over every item. Closing the window first empties the shared
 * collection.
 */
using CPU_Benchmark.Commands;
using CPU_Benchmark.Models;
using CPU_Benchmark.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

namespace CPU_Benchmark.ViewModels
{
    internal class OnlineScoreViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Maps a header tag to a pair of sort descriptions. It is the same dictionary instance as
        /// MainWindowViewModel.SortMap.
        /// </summary>
        private readonly Dictionary<string, (SortDescription, SortDescription)> SortMap;
        public string CpuSearch
        {
            get => _cpuSearch;
            set
            {
                _cpuSearch = value;
                OnPropertyChanged(nameof(CpuSearch));
                OnlineScoresView.Refresh();
            }
        }
        public ObservableCollection<Score> OnlineScores { get; }
        public ListCollectionView OnlineScoresView { get; }
        private string _cpuSearch = "";
        public OnlineScoreViewModel(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            SortMap = viewModel.SortMap;
            OnlineScores = viewModel.OnlineScores;
            SortScoreHeaderClickCommand = new RelayCommand(OnSortScoreHeaderClickCommand);
            CloseClickCommand = new RelayCommand(OnCloseClickCommand);
            // The view reads the shared OnlineScores directly, so items the main view model adds
            // or removes show up here.
            OnlineScoresView = new ListCollectionView(OnlineScores) { Filter = obj => OnlineScoreFilter(obj as Score) };
        }
        public ICommand SortScoreHeaderClickCommand { get; }
        public ICommand CloseClickCommand { get; }
        private void OnCloseClickCommand(object? param)
        {
            if (param is OnlineScoreView window)
            {
                // This clears the collection the main view model owns, so the scores are gone for
                // it too and not just for this window.
                _viewModel.OnlineScores.Clear();
                window.Close();
            }
        }
        private void OnSortScoreHeaderClickCommand(object? headerTag)
        {
            // An unknown tag leaves the sort unchanged. Each click replaces the single sort
            // description: Item1 if the current first sort is Descending, otherwise Item2. The
            // first click on an unsorted view always applies Item2.
            if (SortMap.TryGetValue((string)headerTag!, out var value))
            {
                var sortDescriptions = OnlineScoresView.SortDescriptions;
                if (sortDescriptions.Count > 0)
                {
                    var direction = sortDescriptions[0].Direction;
                    sortDescriptions.Clear();
                    if (direction == ListSortDirection.Descending)
                    {
                        sortDescriptions.Add(value.Item1);
                    }
                    else
                    {
                        sortDescriptions.Add(value.Item2);
                    }
                }
                else
                {
                    sortDescriptions.Add(value.Item2);
                }
                OnlineScoresView.Refresh();
            }
        }
        private bool OnlineScoreFilter(Score? item)
        {
            // An empty or whitespace search shows every score. Otherwise the match is a
            // case-insensitive substring test on CpuModel, so "abc" matches "XABC-1".
            if (string.IsNullOrWhiteSpace(CpuSearch))
            {
                return true;
            }
            return item!.UserInfo.CpuModel.Contains(CpuSearch, StringComparison.OrdinalIgnoreCase);
        }
    }
}
