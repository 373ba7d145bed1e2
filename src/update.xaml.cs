/*
 * Handles the three buttons of the centered new-version prompt.
 */
using System.Diagnostics;
using System.Windows;


namespace CPU_Benchmark
{
    public partial class update : Window
    {

        public update()
        {
            InitializeComponent();
            updateForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            // Sets the shared quit flag before closing, unlike No, which only closes.
            App.appstats.quit = true;
            updateForm.Close();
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
