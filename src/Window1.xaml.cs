using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace DownloadsCrawler
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Win32 call that reports whether any connection is configured; a true result does not
        /// prove the trackers can be reached.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        Crawler crawler;
        BackgroundWorker worker;
        private System.Windows.Threading.Dispatcher dispatcher;
        private delegate void DisplayResultsDelegate();
        private delegate void HideLabelDelegate();
        private delegate void ShowLabelDelegate();

        /// <summary>
        /// Regular initialization
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            TextBoxSearch.Focus();

            crawler = new Crawler();

            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // The connectivity check runs on Loaded rather than in the constructor so that the
            // overlay and disabled grid apply to a window that has been built.
            Loaded += new RoutedEventHandler(Window1_Loaded);
        }

        /// <summary>
        /// Check for internet connection on each load of the main window. If there is no 
        /// internet connection, the program cannot run.
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsConnectedToInternet())
            {
                // Disabling the whole grid blocks searching until the program is restarted; the
                // check never runs again.
                GridMain.IsEnabled = false;
                ControlNoInternet.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks whether there is internet connection
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

        /// <summary>
        /// This method executes when the worker changes its state(that is used for the 
        /// progress bar indicator)
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Animates toward each reported value over 0.3 seconds instead of jumping.
            Duration duration = new Duration(TimeSpan.FromSeconds(0.3));
            DoubleAnimation doubleanimation = new DoubleAnimation(e.ProgressPercentage, duration);
            ProgressBarStatus.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
        }

        /// <summary>
        /// Worker that doing all the job - the time-consuming loading from
        /// all the trackers.
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, so every control change must go through the UI
            // dispatcher; Invoke blocks until the change is done.
            dispatcher = LabelInfoProgress.Dispatcher;
            ShowLabelDelegate showLabel = new ShowLabelDelegate(ShowLabel);
            dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, showLabel);

            // The trackers are queried one after another, and progress rises by a quarter after
            // each; sorting happens before reaching 100.
            worker.ReportProgress(2);
            // Load the data from some of the websites, that are supported right away.
            // Each method populates the Results list with new object from type Torrent.
            crawler.SearchBtjunkie();
            worker.ReportProgress(25);
            crawler.SearchMininova();
            worker.ReportProgress(50);
            crawler.SearchFenopy();
            worker.ReportProgress(75);
            crawler.SearchPiratebay();
            crawler.SortResults();
            worker.ReportProgress(100);

            HideLabelDelegate hideLabel = new HideLabelDelegate(HideLabel);
            dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, hideLabel);

            // Results are added only after sorting, on the UI thread, because the list box cannot
            // be touched from the worker thread.
            dispatcher = ListBoxResults.Dispatcher;
            DisplayResultsDelegate displayResults = new DisplayResultsDelegate(DisplayResults);
            dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, displayResults);
        }

        /// <summary>
        /// Runs on the UI thread when the worker ends; a search that threw is reported to the
        /// user instead of leaving the label on "Please wait..."
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LabelInfoProgress.Content = "Failed!";
                ProgressBarStatus.BeginAnimation(ProgressBar.ValueProperty, null);
                MessageBox.Show(e.Error.Message,
                                "Search failed",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Event is fired when text is going to be cleared in the downloads ListBox
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void ItemClear_Click(object sender, RoutedEventArgs e)
        {
            TextBoxSearch.Text = "";
            ListBoxResults.Visibility = Visibility.Hidden;
            LabelInfoProgress.Visibility = Visibility.Hidden;
            // The animation that worker_ProgressChanged left on Value holds its end value over a
            // local one, so it is removed before the value is set.
            ProgressBarStatus.BeginAnimation(ProgressBar.ValueProperty, null);
            ProgressBarStatus.Value = 1;
        }

        /// <summary>
        /// Event in the main menu file is fired
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void ItemExit_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Show the information window
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void ItemInfo_Click(object sender, RoutedEventArgs e)
        {
            WindowInfo window = new WindowInfo();
            window.ShowDialog();
        }

        /// <summary>
        /// Show the about window
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void ItemAbout_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout window = new WindowAbout();
            window.ShowDialog();
        }

        /// <summary>
        /// Opens the webpage that corresponds to the hyperlink which was clicked
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Open webpage using the default browser
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }

        /// <summary>
        /// Occurs when the search button is pressed - when the query is simple to be processed
        /// directly by the downloads trackers - since they have standardized url patterns.
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchTorrents();
        }

        /// <summary>
        /// Event occurs when a key is down when the textbox has focus
        /// </summary>
        /// <param name="sender">Default argument</param>
        /// <param name="e">Default argument</param>
        private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                SearchTorrents();
        }

        /// <summary>
        /// This is the torrents search head, the entry point for all desired queries for
        /// downloads
        /// </summary>
        private void SearchTorrents()
        {
            // Ignores new searches while one runs, because the crawler list is shared with the
            // worker thread.
            if (worker.IsBusy)
                return;
            // Both lists are cleared even when the query is empty, so an empty search also wipes
            // the earlier results.
            crawler.Results.Clear(); // empty the result list
            ListBoxResults.Items.Clear(); // empty the view list
            // Only an exactly empty string is rejected; whitespace is sent to the trackers as
            // typed.
            if (TextBoxSearch.Text.Equals(""))
            {
                MessageBox.Show("Please type your search criteria in the search bar", 
                                "No text typed",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
            else
            {
                LabelSeed.Visibility = Visibility.Visible;
                LabelLeech.Visibility = Visibility.Visible;
                LabelTrackers.Visibility = Visibility.Visible;
                LabelTorrentName.Visibility = Visibility.Visible;
                crawler.Query = TextBoxSearch.Text;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Shows the results to the user, if there are any. It lets know the user that 
        /// there are no torrents found, if this is the case.
        /// </summary>
        private void DisplayResults()
        {
            ListBoxResults.Visibility = Visibility.Visible;
            // Items are added one by one instead of bound, so later changes to Results do not
            // reach the view.
            for (int i = 0; i < crawler.Results.Count; i++)
            {
                ListBoxResults.Items.Add(crawler.Results[i]);
            }
            if (ListBoxResults.Items.Count == 0)
            {
                MessageBox.Show("No torrents meet your search criteria. Please, make sure tha you type the query correctly.",
                                "No torrents found",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Shows the information label on the progress bar
        /// </summary>
        private void ShowLabel()
        {
            LabelInfoProgress.Content = "Please wait...";
            LabelInfoProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the information label on the progress bar
        /// </summary>
        private void HideLabel()
        {
            // The label stays visible and only its text changes; Clear hides it.
            LabelInfoProgress.Content = "Completed!";
        }

        /// <summary>
        /// Closes all forms and exits the application
        /// </summary>
        private void Exit()
        {
            Close();
        }
    }
}
