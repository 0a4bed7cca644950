/*
 * A choice-list item for one day of the week, whose TypeDays is a Task Scheduler DaysOfWeek bit;
 * Name turns that bit back into a DayOfWeek to get the culture's name for it.
 */
using System;
using System.Globalization;
using System.Linq;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class DaySelect : IDaySelect
    {
        public TypeDays TypeDays { get; set; }

        /// <summary>
        /// The day's name in the current culture.
        /// </summary>
        public string Name
        {
            get
            {
                // Scans the seven DayOfWeek values for the one whose bit equals TypeDays; First
                // throws InvalidOperationException when TypeDays is not exactly one day's bit,
                // such as 0 or Monday|Friday.
                DayOfWeek dayOfWeek = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().First(d => GetTypeDaysByDayOfWeek(d) == TypeDays);
                return CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(dayOfWeek);
            }
        }

        public bool IsSelect { get; set; }

        public static TypeDays GetTypeDaysByDayOfWeek(DayOfWeek dayOfWeek)
        {
            // Sunday (0) gives 1, Wednesday (3) gives 8 and Saturday (6) gives 64.
            return (TypeDays)(1 << (int)dayOfWeek);
        }

        public bool Compare(IDaySelect daySelect)
        {
            return daySelect != null && daySelect.TypeDays == TypeDays;
        }
    }
}
