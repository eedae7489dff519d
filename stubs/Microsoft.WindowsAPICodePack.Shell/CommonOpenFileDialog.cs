// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack): CommonFileDialog,
// CommonOpenFileDialog and CommonFileDialogResult. Instead of the shell's COM dialog it shows the
// Windows Forms folder dialog (IsFolderPicker) or open-file dialog, owned by the given WPF window.
using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>
        /// The common dialogs came with Windows Vista (NT 6.0).
        /// </summary>
        public static bool IsPlatformSupported =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;

        public string Title { get; set; }

        public bool AddToMostRecentlyUsedList { get; set; } = true;

        public string FileName { get; protected set; }

        public abstract CommonFileDialogResult ShowDialog(Window window);

        public CommonFileDialogResult ShowDialog() => ShowDialog(null);

        public void Dispose()
        {
        }

        protected sealed class OwnerWindow : Forms.IWin32Window
        {
            public OwnerWindow(Window window)
            {
                Handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            }

            public IntPtr Handle { get; }
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        /// <summary>
        /// This and AddToMostRecentlyUsedList are ignored here, and a multiple selection fills only
        /// FileName, with no FileNames.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        public bool Multiselect { get; set; }

        public bool IsFolderPicker { get; set; }

        public override CommonFileDialogResult ShowDialog(Window window)
        {
            var owner = new OwnerWindow(window);
            if (IsFolderPicker)
            {
                using (var dialog = new Forms.FolderBrowserDialog { Description = Title, ShowNewFolderButton = true })
                {
                    if (dialog.ShowDialog(owner) != Forms.DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            using (var dialog = new Forms.OpenFileDialog { Title = Title, Multiselect = Multiselect })
            {
                if (dialog.ShowDialog(owner) != Forms.DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
