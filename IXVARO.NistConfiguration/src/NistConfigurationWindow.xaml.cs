/*
 * Code-behind for the configuration window: its DataContext is the NistConfiguration_ViewModel,
 * and whether it may close is left to that view model.
 */
using System.Windows;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistConfigurationWindow.xaml
    /// </summary>
    public partial class NistConfigurationWindow
    {
        public NistConfigurationWindow()
        {
            this.InitializeComponent();
        }

        public NistConfiguration_ViewModel NistConfiguration_ViewModel
        {
            get => this.DataContext as NistConfiguration_ViewModel;
            set => this.DataContext = value;
        }

        private void NistConfigurationWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // True only when the view model ran its whole load flow inside its constructor, so
            // this window closes as soon as it has loaded.
            if (this.NistConfiguration_ViewModel.LaunchLoadNistOnStartup)
            {
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the close when the view model refuses, for example during a load that the
            // user chose not to stop.
            e.Cancel = !this.NistConfiguration_ViewModel.CanDialogClose();
        }
    }
}
