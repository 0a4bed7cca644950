/*
 * Forwards the task list's events to the SchedulerModelView set as DataContext: the selection goes
 * to its TableTasksSelected, a double-click runs its edit command, and closing the window disposes
 * it. VMContext is null while DataContext holds anything else, so each handler checks it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASCIIExportSchedulerDialogs.Windows
{
    /// <summary>
    /// The list of the scheduled export tasks.
    /// </summary>
    [ComVisible(false)]
    public partial class MainWindow : Window
    {
        private SchedulerModelView VMContext
        {
            get { return DataContext as SchedulerModelView; }
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        void taskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VMContext != null)
            {
                // Passes the list's own SelectedItems collection, not a copy of it.
                VMContext.TableTasksSelected = taskList.SelectedItems;
            }
        }

        void taskList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The window itself is the command's parameter.
            VMContext?.EditTaskCommand.Execute(this);
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // Saves the window's layout
            VMContext?.Dispose();
        }
    }
}
