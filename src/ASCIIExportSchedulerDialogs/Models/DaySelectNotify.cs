/*
 * Wraps a DaySelect model for data binding. The TypeDays and IsSelect setters write through to the
 * wrapped instance and then raise change notifications, while Name, Compare and the static
 * day-of-week lookup just delegate to DaySelect.
 */
using System.Linq.Expressions;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using SimplesNet;

namespace ASCIIExportSchedulerDialogs.Models
{
    public class DaySelectNotify : Notify, IDaySelect
    {
        private DaySelect _daySelect { get; set; }

        public TypeDays TypeDays
        {
            get { return _daySelect.TypeDays; }
            set
            {
                _daySelect.TypeDays = value;
                // Post notification
                OnPropertyChanged(() => TypeDays);
                // Name has no setter and is read from the wrapped model, so it is announced here
                // whenever TypeDays changes.
                OnPropertyChanged(() => Name);
            }
        }

        public string Name
        {
            get { return _daySelect.Name; }
        }

        public bool IsSelect
        {
            get { return _daySelect.IsSelect; }
            set
            {
                _daySelect.IsSelect = value;
                // Post notification
                OnPropertyChanged(() => IsSelect);
            }
        }

        public DaySelectNotify(TypeDays typeDays, bool isSelect)
        {
            // Created before the property assignments, since both setters write into it.
            _daySelect = new DaySelect();

            TypeDays = typeDays;
            IsSelect = isSelect;
        }

        public static TypeDays GetTypeDaysByDayOfWeek(System.DayOfWeek dayOfWeek)
        {
            return DaySelect.GetTypeDaysByDayOfWeek(dayOfWeek);
        }

        public bool Compare(IDaySelect daySelect)
        {
            return _daySelect.Compare(daySelect);
        }
    }
}
