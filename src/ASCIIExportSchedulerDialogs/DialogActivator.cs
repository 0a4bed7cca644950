/*
 * Exposes a COM-creatable activator. Its Show opens the scheduler's main WPF window as a modal
 * dialog with a SchedulerModelView as its data context. The window can be owned by a native window
 * handle that the caller passes in.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms.Integration;
using System.Windows.Interop;


using ASCIIExportSchedulerDialogs.Windows;
using SimplesNET.SimplesWPF;

namespace ASCIIExportSchedulerDialogs
{
	[ProgId("ASCIIExportScheduler.Activator.1")]
	[Guid("800C66B1-0BA5-4a2a-AEF4-B56D4AD232B9")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public sealed class DialogActivator : IASCIIExportSchedulerDlg
	{
		#region IASCIIExportSchedulerDlg Members

		public void Show(int parent)
		{
			try
			{
				var wndMngDlg = new MainWindow();

				WindowInteropHelper helper = new WindowInteropHelper(wndMngDlg);
				// A zero handle leaves the window unowned. Any other value becomes its native
				// owner, so the dialog stays above the calling window.
				if (parent != 0)
				{
					helper.Owner = new System.IntPtr(parent);
				}
				ButtonsHidder.CreateHidder(wndMngDlg);
				wndMngDlg.DataContext = new SchedulerModelView();
				wndMngDlg.ShowActivated = true;
				wndMngDlg.ShowInTaskbar = false;
				ElementHost.EnableModelessKeyboardInterop(wndMngDlg);
				wndMngDlg.ShowDialog();
			}
			catch (Exception)
            {
				// The COM caller gets the failure as the call's HRESULT
				throw;
			}
		}

		#endregion IASCIIExportSchedulerDlg Members
	}
}
