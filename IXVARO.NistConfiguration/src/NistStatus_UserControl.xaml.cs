/*
 * Code-behind for the NIST status control; it only loads its XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Interaction logic for NistStatus_UserControl.xaml
    /// </summary>
    public partial class NistStatus_UserControl : UserControl
    {
        public NistStatus_UserControl()
        {
            InitializeComponent();
        }
    }
}
