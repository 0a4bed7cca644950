/*
 * Code-behind for the task-editing dialog. It routes closing through the view model's cancel
 * command, disposes the view model, and turns typed characters in the symbol list into navigation
 * commands.
 */
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System;
using System.Runtime.InteropServices;

namespace ASCIIExportSchedulerDialogs.Windows
{
    [ComVisible(false)]
    public partial class EditTaskWnd
    {
        private EditTaskModelView VMContext
        {
            get { return DataContext as EditTaskModelView; }
        }

        public EditTaskWnd()
        {
            InitializeComponent();
            SchedulerControl.symbolListControl.PreviewTextInput += symbolListControl_PreviewTextInput;
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            Trace.TraceInformation("___Scheduler_EditTaskWnd_Window_Closing result = {0}", DialogResult.HasValue ? DialogResult.ToString() : "null");
            // Any close without DialogResult true runs the cancel command. DialogResult is read
            // again afterwards, and if it is still unset, the close is blocked.
            if (DialogResult != true)
            {
                if (VMContext != null)
                {
                    VMContext.CancelCommand.Execute(this);
                }
                if (!DialogResult.HasValue)
                {
                    e.Cancel = true;
                }
            }
            // To avoid memory leaks
            if (!e.Cancel && VMContext != null)
            {
                // Disposed only when the close really goes ahead, so a blocked close leaves the
                // view model usable.
                VMContext.Dispose();
            }
        }

		private void symbolListControl_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// All typed text is marked handled. Only the first character is forwarded to
			// NavigationCommand, and only if it is a letter or digit.
			e.Handled = true;
            if (Char.IsLetterOrDigit(e.Text[0]))
			{
				((EditTaskModelView)DataContext).NavigationCommand.Execute(e.Text[0]);
			}
		}
    }
}
