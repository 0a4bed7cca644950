using System;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class DaysOnWeekSelect : IDaysOnWeekSelect
    {
        public TypeDaysOnWeek TypeDaysOnWeek { get; set; }

        public string Name
        {
            get { return TypeDaysOnWeek == TypeDaysOnWeek.None ? "Last" : TypeDaysOnWeek.ToString(); }
        }

        public bool IsSelect { get; set; }

        /// <summary>
        /// The week of the given index, 1 to 4; any other index (the fifth week) is None, the last one.
        /// </summary>
        public static TypeDaysOnWeek GetTypeDaysOnWeekByIndex(int index)
        {
            return index >= 1 && index <= 4 ? (TypeDaysOnWeek)index : TypeDaysOnWeek.None;
        }

        /// <summary>
        /// The index of the week of its month that the date falls in: days 1 to 7 are in the first, 29 to 31 in the fifth.
        /// </summary>
        public static int GetDaysOnWeekIndexByDate(DateTime dt)
        {
            return (dt.Day - 1) / 7 + 1;
        }

        public bool Compare(IDaysOnWeekSelect daysOnWeekSelect)
        {
            return daysOnWeekSelect != null && daysOnWeekSelect.TypeDaysOnWeek == TypeDaysOnWeek;
        }
    }
}
