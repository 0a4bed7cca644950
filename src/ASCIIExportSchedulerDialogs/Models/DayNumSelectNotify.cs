/*
 * Wraps a DayNumSelect so a WPF list can bind to it: each property reads and writes the wrapped
 * model and then raises PropertyChanged through Notify, and the static and Compare calls pass
 * straight on to DayNumSelect.
 */
using System.Linq.Expressions;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using SimplesNet;

namespace ASCIIExportSchedulerDialogs.Models
{
    public class DayNumSelectNotify : Notify, IDayNumSelect
    {
        private DayNumSelect _dayNumSelect { get; set; }

        public TypeDaysNum TypeDaysNum
        {
            get { return _dayNumSelect.TypeDaysNum; }
            set
            {
                _dayNumSelect.TypeDaysNum = value;
                // Post notification
                OnPropertyChanged(() => TypeDaysNum);
                // Name is computed from TypeDaysNum (None reads "Last", Fifteen reads "15"), so
                // its binding is refreshed as well.
                OnPropertyChanged(() => Name);
            }
        }

        public string Name
        {
            get { return _dayNumSelect.Name; }
        }

        public bool IsSelect
        {
            get { return _dayNumSelect.IsSelect; }
            set
            {
                _dayNumSelect.IsSelect = value;
                // Post notification
                OnPropertyChanged(() => IsSelect);
            }
        }

        public DayNumSelectNotify(TypeDaysNum typeDaysNum, bool isSelect)
        {
            // The model must exist before the two setters below write into it; they raise their
            // events, which have no subscriber yet.
            _dayNumSelect = new DayNumSelect();

            TypeDaysNum = typeDaysNum;
            IsSelect = isSelect;
        }

        public static TypeDaysNum GetTypeDaysNumByDay(int day)
        {
            return DayNumSelect.GetTypeDaysNumByDay(day);
        }

        public bool Compare(IDayNumSelect dayNumSelect)
        {
            return _dayNumSelect.Compare(dayNumSelect);
        }
    }
}
