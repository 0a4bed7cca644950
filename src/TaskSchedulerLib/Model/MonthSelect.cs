using System.Globalization;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class MonthSelect : IMonthSelect
    {
        public TypeMonth TypeMonth { get; set; }

        /// <summary>
        /// The month's name in the current culture.
        /// </summary>
        public string Name
        {
            get { return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName((int)TypeMonth); }
        }

        public bool IsSelect { get; set; }

        /// <param name="month">1 for January to 12 for December.</param>
        public static TypeMonth GetTypeMonthByMonth(int month)
        {
            return (TypeMonth)month;
        }

        public bool Compare(IMonthSelect monthSelect)
        {
            return monthSelect != null && monthSelect.TypeMonth == TypeMonth;
        }
    }
}
