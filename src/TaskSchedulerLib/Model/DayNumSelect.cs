/*
 * A choice-list item for one day number of a month; Name shows "Last" for None and the plain
 * number otherwise.
 */
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class DayNumSelect : IDayNumSelect
    {
        public TypeDaysNum TypeDaysNum { get; set; }

        public string Name
        {
            get { return TypeDaysNum == TypeDaysNum.None ? "Last" : ((int)TypeDaysNum).ToString(); }
        }

        public bool IsSelect { get; set; }

        /// <param name="day">The day of the month, 1 to 31.</param>
        public static TypeDaysNum GetTypeDaysNumByDay(int day)
        {
            // The enum's values equal the day numbers, so 1 gives One and 0 gives None, the last
            // day.
            return (TypeDaysNum)day;
        }

        public bool Compare(IDayNumSelect dayNumSelect)
        {
            // Only the day is compared; IsSelect is ignored.
            return dayNumSelect != null && dayNumSelect.TypeDaysNum == TypeDaysNum;
        }
    }
}
