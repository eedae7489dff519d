/*
 * Code-behind for a user control; its constructor only loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistDbInfo_UserControl.xaml
    /// </summary>
    public partial class NistDbInfo_UserControl : UserControl
    {
        public NistDbInfo_UserControl()
        {
            this.InitializeComponent();
        }
    }
}
