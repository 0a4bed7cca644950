namespace TaskSchedulerLib.EnumTypes
{
    /// <summary>
    /// Days of the week, valued as Task Scheduler's DaysOfWeek bits.
    /// </summary>
    public enum TypeDays
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// The week of a month; None stands for the last one.
    /// </summary>
    public enum TypeDaysOnWeek
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4
    }

    public enum TypeMonth
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    /// <summary>
    /// The number of a day in its month; None stands for the last day.
    /// </summary>
    public enum TypeDaysNum
    {
        None = 0,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eigth,
        Nine,
        Ten,
        Eleven,
        Twelve,
        Thirteen,
        Fourteen,
        Fifteen,
        Sixteen,
        Seventeen,
        Eighteen,
        Nineteen,
        Twenty,
        TwentyOne,
        TwentyTwo,
        TwentyThree,
        TwentyFour,
        TwentyFive,
        TwentySix,
        TwentySeven,
        TwentyEigth,
        TwentyNine,
        Thirty,
        ThirtyOne
    }

    /// <summary>
    /// How a task recurs: Daily runs it once, Days every N days, Weeks every N weeks, Monthly in chosen months.
    /// </summary>
    public enum TypeScheduler
    {
        Daily,
        Days,
        Weeks,
        Monthly
    }

    /// <summary>
    /// Which days of a month a monthly task runs on: by their numbers, or by weekday and week.
    /// </summary>
    public enum TypeMonthScheduler
    {
        Days,
        DaysOnWeek
    }
}
