/*
 * Forwards window events to the MainViewModel held in DataContext, running an initial load and
 * search when the window opens and keeping the grid read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelbeNo
{
    public partial class MainWindow : Window
    {
        MainViewModel MyViewModel => (MainViewModel)DataContext;
        /// <summary>
        /// Next identify action to send, 1 to start and 0 to stop; it flips only after a call
        /// succeeds, so a failed request is retried with the same action.
        /// </summary>
        int state = 1;
        public MainWindow()
        {
            InitializeComponent();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await MyViewModel.Load();
            await MyViewModel.Search();
        }

        private async void SearchAgainButton_Click(object sender, RoutedEventArgs e)
        {
            await MyViewModel.Search();
        }

        private void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
            MyViewModel.LaunchWebpage();
        }

        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e) => e.Cancel = true;

        private async void IdentifyButton_Click(object sender, RoutedEventArgs e)
        {

            if (await MyViewModel.IdentifyCradle(state, IdentifyButton))
            {
                if (state == 1)
                    state = 0;
                else
                    state = 1;
            }
        }

        private void Launch_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            MyViewModel.LaunchWebpage();
        }
    }
}
