using System.Runtime.InteropServices;

namespace ASCIIExportSchedulerDialogs
{
    /// <summary>
    /// The COM interface by which the host's data manager shows the scheduler's dialogs.
    /// </summary>
    [ComVisible(true)]
    [Guid("E7B8C201-2C6E-4EEE-A7C5-1B2D138A8C08")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IASCIIExportSchedulerDlg
    {
        /// <param name="parent">The window handle of the host's window, 0 for none.</param>
        void Show(int parent);
    }
}
