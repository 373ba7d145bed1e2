/*
 * Logs in to or registers an account on the leaderboard server. The check boxes are bound to the
 * main view model's settings, and the remembered user name is filled in. A successful log-in
 * closes the window; every other answer is told in a message box.
 */
using System.Windows;
using CPU_Benchmark.Models;
using CPU_Benchmark.ViewModels;

namespace CPU_Benchmark.Views
{
    public partial class AccountView : Window
    {
        /// <summary>
        /// Kept so Login gets the view model, and Register gets its shared HttpClient.
        /// </summary>
        private readonly MainWindowViewModel _viewModel;
        public AccountView(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            // The DataContext is set before InitializeComponent, so the check boxes bind to the
            // settings as soon as they are created.
            DataContext = viewModel;
            InitializeComponent();
            // userNameBox exists only after InitializeComponent. A missing AccountInfo or user
            // name leaves the box empty.
            userNameBox.Text = viewModel.Settings.AccountInfo?.Username ?? "";
        }
        private AccountInfo EnteredAccount()
        {
            // The account is built fresh from the boxes on each click, so edits made after a
            // failed try are used.
            return new AccountInfo { Username = userNameBox.Text, Password = passwordBox.Password };
        }
        private async void LogIn_Click(object sender, RoutedEventArgs e)
        {
            string result = await OnlineCheck.Login(EnteredAccount(), _viewModel);
            // Login answers "ok", "Unauthorized" or "connection", or any other text, which is
            // shown as it stands.
            if (result == "ok")
            {
                Close();
            }
            else if (result == "Unauthorized")
            {
                MessageBox.Show("Wrong user name or password.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (result == "connection")
            {
                MessageBox.Show($"The login server can't be reached.{Environment.NewLine}Check your internet connection or try again later.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show($"Log in failed: {result}", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private async void Register_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Login, Register receives only the HttpClient and the account, not the view
            // model.
            string result = await OnlineCheck.Register(_viewModel.HttpClient, EnteredAccount());
            if (result == "ok")
            {
                // The window stays open, so the same name and password can be used to log in right
                // away.
                MessageBox.Show("Your account was created. You can log in now.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (result == "BadRequest")
            {
                // The server answers BadRequest for an empty name or password, or for a name
                // already taken.
                MessageBox.Show("This user name can't be registered. Choose another one and enter a password.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Every answer other than "ok" and "BadRequest" is shown as a connection failure.
                MessageBox.Show($"The login server can't be reached.{Environment.NewLine}Check your internet connection or try again later.", "Peldetix CPU Benchmark", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
