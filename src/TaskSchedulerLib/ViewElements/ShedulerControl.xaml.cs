using System.Windows.Controls;

namespace TaskSchedulerLib.ViewElements
{
    /// <summary>
    /// The schedule editor. Its DataContext offers TypeScheduler, TypeMonthScheduler and the choice lists
    /// DaysSelect, MonthSelect, DaysNumSelect and DaysOnWeekSelect.
    /// </summary>
    public partial class ShedulerControl : UserControl
    {
        public ShedulerControl()
        {
            // This builds the controls from the XAML, so it must run before any of them is
            // touched.
            InitializeComponent();
        }
    }
}
