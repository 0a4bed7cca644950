using System.Windows;

namespace WPFControls
{
    // The values are those of WPF's MessageBoxButton, MessageBoxImage and MessageBoxResult.

    public enum CustomMessageBoxButtons
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum CustomMessageBoxImage
    {
        Error = 16,
        Question = 32,
        Warning = 48
    }

    public enum CustomMessageBoxResult
    {
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// The message box of the dialogs. Its signature names no WPF type, so that code without a window
    /// (TasksManager) can call it; the owner is used when it is a WPF Window.
    /// </summary>
    public static class CustomMessageBox
    {
        /// <param name="width">The width asked for; the WPF message box sizes itself to its text.</param>
        /// <param name="height">The height asked for; the WPF message box sizes itself to its text.</param>
        /// <param name="topmost">Asked for above all windows; the WPF message box stays above its owner.</param>
        public static CustomMessageBoxResult Show(string text, string caption, CustomMessageBoxButtons buttons,
            CustomMessageBoxImage image, CustomMessageBoxResult defaultResult, object owner, int width, int height,
            bool topmost = false)
        {
            Window ownerWindow = owner as Window;
            MessageBoxResult result = ownerWindow != null
                ? MessageBox.Show(ownerWindow, text, caption, (MessageBoxButton)buttons, (MessageBoxImage)image, (MessageBoxResult)defaultResult)
                : MessageBox.Show(text, caption, (MessageBoxButton)buttons, (MessageBoxImage)image, (MessageBoxResult)defaultResult);
            return (CustomMessageBoxResult)result;
        }
    }
}
