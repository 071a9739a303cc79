using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;

namespace DownloadsCrawler
{
    /// <summary>
    /// Interaction logic for WindowInfo.xaml
    /// </summary>
    public partial class WindowInfo : Window
    {
        public WindowInfo()
        {
            InitializeComponent();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Close this window
            this.Close();
        }

        /// <summary>
        /// Every Hyperlink in WindowInfo.xaml has a NavigateUri, so casting the sender and reading
        /// its Uri opens that page in the default browser.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Open webpage using the default browser
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }
    }
}
