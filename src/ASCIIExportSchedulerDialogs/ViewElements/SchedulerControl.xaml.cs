/*
 * Code-behind for a user control that passes its symbol list's selection to an EditTaskModelView
 * data context and offers select-all and unselect-all buttons; switching tabs clears keyboard
 * focus.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using SimplesNET.SimplesWPF;
using ASCIIExportSchedulerDialogs.Windows;

namespace ASCIIExportSchedulerDialogs.ViewElements
{
    public partial class SchedulerControl : UserControl
    {
        public SchedulerControl()
        {
            InitializeComponent();
        }

        void symbolListControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EditTaskModelView vmContext = DataContext as EditTaskModelView;
            if (vmContext != null)
            {
                // With any other data context the selection is not passed on; the assignment
                // repeats on every selection change.
                vmContext.TableSymbolsSelected = symbolListControl.SelectedItems;
            }
        }

        void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            symbolListControl.SelectAll();
        }

        void btnUnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            symbolListControl.UnselectAll();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Keyboard.ClearFocus();
        }
    }
}
