/*
 * Code-behind for a borderless about window: it binds the given version through AboutViewModel,
 * opens hyperlinks in the default browser, closes on its X button and can be dragged by pressing
 * the left mouse button anywhere on it.
 */
using CPU_Benchmark.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;


namespace CPU_Benchmark
{
    /// <summary>
    /// Logique d'interaction pour AboutWindowView.xaml
    /// </summary>
    public partial class AboutWindowView : Window
    {
        public AboutWindowView(string version)
        {
            // The data context is set before InitializeComponent so the bindings find the view
            // model when the XAML loads.
            DataContext = new AboutViewModel(version);
            InitializeComponent();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // for .NET Core you need to add UseShellExecute = true
            // see https://learn.microsoft.com/dotnet/api/system.diagnostics.processstartinfo.useshellexecute#property-value
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true});
            // Marking the event handled keeps the window from also trying to navigate to the link
            // itself.
            e.Handled = true;
        }

        private void ButtonX_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
