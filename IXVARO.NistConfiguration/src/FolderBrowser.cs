using System.Linq;
using System.Windows;
using System.Windows.Interop;

using Microsoft.WindowsAPICodePack.Dialogs;

using Forms = System.Windows.Forms;

namespace IXVARO.NistConfiguration
{
    public class FolderBrowser
    {
        /// <summary>
        /// Returns the chosen folder path, or null when the user cancels either dialog.
        /// </summary>
        public static string GetFolder(string description)
        {
            // Use the newer dialog for Vista.
            return CommonFileDialog.IsPlatformSupported ? ShowCommonFileDialog(description) : ShowXPFolderDialog(description);
        }

        /// <summary>
        /// Picks the visible active window, else the visible main window, else null so the dialog
        /// has no owner.
        /// </summary>
        private static Window GetActiveWindow()
        {
            // SingleOrDefault throws if more than one window reports itself active at once.
            var activeWindow = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);

            return activeWindow != null && activeWindow.IsVisible
                ? activeWindow
                : Application.Current.MainWindow?.IsVisible == true
                    ? Application.Current.MainWindow
                    : null;
        }

        /// <summary>
        /// Get the active WPF window object as an IWin32Window representation, so that it
        /// can be used as the owner of a Windows Forms dialog.
        /// </summary>
        private static Forms.IWin32Window GetWin32window()
        {
            var activeWindow = GetActiveWindow();
            // Without a visible window the Forms dialog is shown unparented.
            if (activeWindow == null) return null;

            // Create a Win32 window helper object initialized with the WPF window pointer (HWND).
            var win32Window = new Forms.NativeWindow();
            win32Window.AssignHandle(new WindowInteropHelper(activeWindow).Handle);
            return win32Window;
        }

        private static string ShowCommonFileDialog(string title)
        {
            using (var dialog = new CommonOpenFileDialog
            {
                AllowNonFileSystemItems = false,
                Multiselect = false
                ,
                IsFolderPicker = true
                ,
                Title = title
                ,
                AddToMostRecentlyUsedList = true
            })
            {
                // Passing the owner window keeps the picker modal to it; a null owner leaves the
                // dialog unparented.
                var owner = GetActiveWindow();
                var result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();

                // Any result carrying the Cancel flag maps to null, matching the older dialog's
                // contract.
                return result.HasFlag(CommonFileDialogResult.Cancel) ? null : dialog.FileName;
            }
        }

        private static string ShowXPFolderDialog(string title)
        {
            using (var dialog = new Forms.FolderBrowserDialog
            {
                Description = title,
                ShowNewFolderButton = false
            })
            {
                // The Forms dialog needs an IWin32Window owner, which is why the WPF handle is
                // wrapped first.
                var result = dialog.ShowDialog(GetWin32window());
                return result.HasFlag(Forms.DialogResult.Cancel) ? null : dialog.SelectedPath;
            }
        }
    }
}
