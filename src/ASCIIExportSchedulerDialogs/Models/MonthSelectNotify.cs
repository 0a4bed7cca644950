/*
 * Wraps a MonthSelect for binding: reads and writes go to the wrapped model, each setter then
 * raises PropertyChanged through Notify, and GetTypeMonthByMonth and Compare pass straight on to
 * MonthSelect.
 */
using System.Linq.Expressions;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using SimplesNet;

namespace ASCIIExportSchedulerDialogs.Models
{
    public class MonthSelectNotify : Notify, IMonthSelect
    {
        private MonthSelect _monthSelect { get; set; }

        public TypeMonth TypeMonth
        {
            get { return _monthSelect.TypeMonth; }
            set
            {
                _monthSelect.TypeMonth = value;
                // Post notification
                OnPropertyChanged(() => TypeMonth);
                // Name is the current culture's name of TypeMonth, so a changed month changes the
                // text the list shows.
                OnPropertyChanged(() => Name);
            }
        }

        public string Name
        {
            get { return _monthSelect.Name; }
        }

        public bool IsSelect
        {
            get { return _monthSelect.IsSelect; }
            set
            {
                _monthSelect.IsSelect = value;
                // Post notification
                OnPropertyChanged(() => IsSelect);
            }
        }

        public MonthSelectNotify(TypeMonth typeMonth, bool isSelect)
        {
            // Created first because the property setters below store into it.
            _monthSelect = new MonthSelect();

            TypeMonth = typeMonth;
            IsSelect = isSelect;
        }

        /// <summary>
        /// Month 3 gives March, as the enum's values equal the month numbers.
        /// </summary>
        public static TypeMonth GetTypeMonthByMonth(int month)
        {
            return MonthSelect.GetTypeMonthByMonth(month);
        }

        public bool Compare(IMonthSelect monthSelect)
        {
            return _monthSelect.Compare(monthSelect);
        }
    }
}
