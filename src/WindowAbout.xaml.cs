using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;

namespace DownloadsCrawler
{
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window
    {
        public WindowAbout()
        {
            InitializeComponent();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Close this window
            this.Close();
        }

        /// <summary>
        /// Each Hyperlink in the XAML sets NavigateUri, so the sender cast and its Uri are always
        /// present; the default browser handles the address.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Open webpage using the default browser
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }

        
    }
}
