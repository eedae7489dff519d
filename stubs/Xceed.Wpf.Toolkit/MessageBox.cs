// Stand-in for Xceed.Wpf.Toolkit.MessageBox (Extended WPF Toolkit): shows WPF's standard message
// box, owned by the given window when there is one.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null
                ? System.Windows.MessageBox.Show(messageText, caption, button, icon)
                : System.Windows.MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }
}
