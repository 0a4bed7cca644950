using System.Runtime.Serialization;

namespace ASCIIExportSсhedulerLib
{
    // The names after the first of a value are the same value under the names EditTaskModelView uses;
    // only the first is stored.

    /// <summary>
    /// How a task recurs, in the order of the dialog's choices.
    /// </summary>
    [DataContract]
    public enum TaskPeriodTypes
    {
        [EnumMember] Once = 0,
        OneTime = Once,
        [EnumMember] Daily = 1,
        Days = Daily,
        [EnumMember] Weekly = 2,
        Weeks = Weekly,
        [EnumMember] Monthly = 3,
        Months = Monthly
    }

    /// <summary>
    /// Which days of a month a monthly task runs on: by their numbers, or by weekday and week.
    /// </summary>
    [DataContract]
    public enum eMonthlyDaysOption
    {
        [EnumMember] DayDate = 0,
        ByDayNumbers = DayDate,
        [EnumMember] DayWeek = 1
    }

    /// <summary>
    /// Months, valued as Task Scheduler's MonthsOfYear bits.
    /// </summary>
    public enum eMonths
    {
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048
    }

    /// <summary>
    /// Weeks of a month, valued as Task Scheduler's WeeksOfMonth bits.
    /// </summary>
    public enum eCountByWeeks
    {
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Last = 16
    }

    /// <summary>
    /// The time zone in which the data are exported.
    /// </summary>
    public enum TimeZoneTypes
    {
        Local,
        Exchange
    }

    /// <summary>
    /// The columns of an exported file.
    /// </summary>
    public enum DataFields
    {
        DateTime,
        Symbol,
        Ask,
        Bid,
        Open,
        High,
        Low,
        Close,
        UpVolume,
        DownVolume,
        Volume,
        UpTicks,
        DownTicks,
        TotalTicks,
        OpenInterest
    }
}
