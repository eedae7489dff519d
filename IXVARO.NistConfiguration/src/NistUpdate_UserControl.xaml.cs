using System.Windows.Controls;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistUpdate_UserControl.xaml
    /// </summary>
    public partial class NistUpdate_UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the control has no logic of its own.
        /// </summary>
        public NistUpdate_UserControl()
        {
            InitializeComponent();
        }
    }
}
