using System.Windows.Controls;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistLoad_UserControl.xaml
    /// </summary>
    public partial class NistLoad_UserControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the control has no logic of its own.
        /// </summary>
        public NistLoad_UserControl()
        {
            InitializeComponent();
        }

    }
}
