/*
 * Code-behind for a user control; its constructor only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistConfigUtilityUpdate_UserControl.xaml
    /// </summary>
    public partial class NistConfigUtilityUpdate_UserControl : UserControl
    {
        public NistConfigUtilityUpdate_UserControl()
        {
            this.InitializeComponent();
        }
    }
}
