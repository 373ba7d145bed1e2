/*
 * Handles the three buttons of the centered new-version prompt.
 */
using System.Diagnostics;
using System.Windows;


namespace CPU_Benchmark
{
    public partial class UpdateWindowView : Window
    {

        public UpdateWindowView()
        {
            InitializeComponent();
            updateForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            // Quits the program, unlike No, which only closes the prompt.
            Application.Current.Shutdown();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // Shell execute opens the page in the default browser, and the prompt stays open.
            ProcessStartInfo sInfo = new ProcessStartInfo("https://www.vendor.example/") { UseShellExecute = true };
            Process.Start(sInfo);
        }

        private void no_Click(object sender, RoutedEventArgs e)
        {
            updateForm.Close();
        }
    }
}
