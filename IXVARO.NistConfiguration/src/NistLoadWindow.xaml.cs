/*
 * Code-behind for the load window, which treats its DataContext as the
 * NistConfiguration_ViewModel. On load it collapses NistInformationControl unless the view model
 * asks for a load at startup. On closing it cancels the close while CanDialogClose returns false.
 */
using System.Windows;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistLoadWindow.xaml
    /// </summary>
    public partial class NistLoadWindow
    {
        public NistLoadWindow()
        {
            InitializeComponent();
        }

        public NistConfiguration_ViewModel NistConfiguration_ViewModel
        {
            get { return DataContext as NistConfiguration_ViewModel; }
            set { DataContext = value; }
        }

        private void NistLoadWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (NistConfiguration_ViewModel.LaunchLoadNistOnStartup) return;
            NistInformationControl.Visibility = Visibility.Collapsed;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !NistConfiguration_ViewModel.CanDialogClose();
        }

    }
}
