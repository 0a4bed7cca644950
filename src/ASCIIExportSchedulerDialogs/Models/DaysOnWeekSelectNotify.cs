/*
 * Wraps a DaysOnWeekSelect model for data binding in the same way as DaySelectNotify. The
 * TypeDaysOnWeek and IsSelect setters write through to the wrapped instance and then raise change
 * notifications, and Name, Compare and the two static index helpers delegate to DaysOnWeekSelect.
 */
using System.Linq.Expressions;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using SimplesNet;

namespace ASCIIExportSchedulerDialogs.Models
{
    public class DaysOnWeekSelectNotify : Notify, IDaysOnWeekSelect
    {
        private DaysOnWeekSelect _daysOnWeekSelect { get; set; }

        public TypeDaysOnWeek TypeDaysOnWeek
        {
            get { return _daysOnWeekSelect.TypeDaysOnWeek; }
            set
            {
                _daysOnWeekSelect.TypeDaysOnWeek = value;
                // Post notification
                OnPropertyChanged(() => TypeDaysOnWeek);
                // Name is read-only and comes from the wrapped model, so it is announced again
                // whenever TypeDaysOnWeek changes.
                OnPropertyChanged(() => Name);
            }
        }

        public string Name
        {
            get { return _daysOnWeekSelect.Name; }
        }

        public bool IsSelect
        {
            get { return _daysOnWeekSelect.IsSelect; }
            set
            {
                _daysOnWeekSelect.IsSelect = value;
                // Post notification
                OnPropertyChanged(() => IsSelect);
            }
        }

        public DaysOnWeekSelectNotify(TypeDaysOnWeek typeDaysOnWeek, bool isSelect)
        {
            // Must exist before the two setters below run, because they store into it before
            // raising their events.
            _daysOnWeekSelect = new DaysOnWeekSelect();
            
            TypeDaysOnWeek = typeDaysOnWeek;
            IsSelect = isSelect;
        }

        /// <summary>
        /// Both static helpers forward directly to DaysOnWeekSelect, so their accepted ranges and
        /// results are those of the model.
        /// </summary>
        public static TypeDaysOnWeek GetTypeDaysOnWeekByIndex(int index)
        {
            return DaysOnWeekSelect.GetTypeDaysOnWeekByIndex(index);
        }

        public static int GetDaysOnWeekIndexByDate(System.DateTime dt)
        {
            return DaysOnWeekSelect.GetDaysOnWeekIndexByDate(dt);
        }

        public bool Compare(IDaysOnWeekSelect daysOnWeekSelect)
        {
            return _daysOnWeekSelect.Compare(daysOnWeekSelect);
        }
    }
}
