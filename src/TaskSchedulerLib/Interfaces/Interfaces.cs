using TaskSchedulerLib.EnumTypes;

namespace TaskSchedulerLib.Interfaces
{
    // An item of a schedule's choice list: its value, the text the view shows, and whether it is chosen.

    public interface IDaySelect
    {
        TypeDays TypeDays { get; }
        string Name { get; }
        bool IsSelect { get; set; }
    }

    public interface IDaysOnWeekSelect
    {
        TypeDaysOnWeek TypeDaysOnWeek { get; }
        string Name { get; }
        bool IsSelect { get; set; }
    }

    public interface IMonthSelect
    {
        TypeMonth TypeMonth { get; }
        string Name { get; }
        bool IsSelect { get; set; }
    }

    public interface IDayNumSelect
    {
        TypeDaysNum TypeDaysNum { get; }
        string Name { get; }
        bool IsSelect { get; set; }
    }
}
