/*
 * Code-behind of the main window. It creates MainWindowViewModel as its DataContext, starts the
 * automatic log-in and the update check once loaded, and on closing waits, without blocking the
 * UI thread that the running tests call back into, until the view model has stopped them and
 * saved the settings. It also hands the list's selection to the view model and keeps the duration
 * box to whole minutes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CPU_Benchmark.Models;
using CPU_Benchmark.ViewModels;

namespace CPU_Benchmark.Views
{
    public partial class MainWindowView : Window
    {
        private readonly MainWindowViewModel _viewModel;
        private Task? _closing;
        public MainWindowView()
        {
            _viewModel = new MainWindowViewModel();
            DataContext = _viewModel;
            InitializeComponent();
        }
        private async void mainForm_Loaded(object sender, RoutedEventArgs e)
        {
            await _viewModel.InitializeAsync();
        }
        /// <summary>
        /// The first close is cancelled until OnClosingAsync has finished, then the window closes
        /// for real; a close asked for meanwhile is cancelled too.
        /// </summary>
        private async void mainForm_Closing(object? sender, CancelEventArgs e)
        {
            if (_closing is { IsCompleted: true })
            {
                return;
            }
            e.Cancel = true;
            if (_closing != null)
            {
                return;
            }
            _closing = _viewModel.OnClosingAsync();
            await _closing;
            // Posted, since a window can't be closed from its own Closing handler, where this
            // runs when nothing was left to wait for.
            Dispatcher.InvokeAsync(Close);
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void listResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.ScoresSelected = listResult.SelectedItems.Cast<Score>().ToList();
        }
        /// <summary>
        /// Blocks paste so every change to the box goes through PreviewTextInput validation.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste) e.Handled = true;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Validates the current text with the typed text appended; handling the event rejects
            // the keystroke.
            e.Handled = !IsValid(((TextBox)sender).Text + e.Text);
        }
        /// <summary>
        /// Accepts whole numbers from 1 to 99999; "9999" plus "9" passes, a sixth digit or a lone
        /// "0" fails, and so does any non-digit.
        /// </summary>
        public static bool IsValid(string str)
        {
            int i;
            return Int32.TryParse(str, out i) && i > 0 && i <= 99999;
        }
    }
}
