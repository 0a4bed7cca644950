using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using eDaysOfWeek = TaskSchedulerLib.EnumTypes.TypeDays;

namespace ASCIIExportSсhedulerLib
{
    /// <summary>
    /// A scheduled ASCII export task: its symbols, its export options and its schedule.
    /// </summary>
    [DataContract]
    public class TaskSettings
    {
        /// <summary>
        /// A new task, ready to edit: enabled, first run now, running until the latest date, every set empty.
        /// The lists of fields stay null until the dialog gives them their defaults.
        /// </summary>
        public TaskSettings(string taskName)
        {
            TaskName = taskName;
            IsEnabled = true;
            Instruments = new List<InstrumentForExport>();
            RecurEvery = 1;
            FirstRun = DateTime.Now;
            LastTimeRun = DateTime.MaxValue;
            Months = new HashSet<eMonths>();
            WeeklyBasisDays = new HashSet<eCountByWeeks>();
            DaysOfWeek = new HashSet<eDaysOfWeek>();
            DaysOfWeekForMonth = new HashSet<eDaysOfWeek>();
            DaysOfMonth = new HashSet<int>();
        }

        [DataMember] public string TaskName { get; set; }
        [DataMember] public bool IsEnabled { get; set; }

        /// <summary>
        /// True while the task is registered, enabled, in Windows Task Scheduler.
        /// </summary>
        [DataMember] public bool Active { get; set; }

        [DataMember] public List<InstrumentForExport> Instruments { get; set; }

        #region Export options

        [DataMember] public string SaveASCIIPath { get; set; }
        [DataMember] public TimeZoneTypes TimeZone { get; set; }
        [DataMember] public bool SynchronizeTimeZones { get; set; }
        [DataMember] public bool ExportMilliseconds { get; set; }
        [DataMember] public bool ExportSymbol { get; set; }
        [DataMember] public bool ExportDescription { get; set; }
        [DataMember] public bool AppendDataSameFile { get; set; }
        [DataMember] public DateTime ExportFrom { get; set; }
        [DataMember] public bool DynamicFromTime { get; set; }
        [DataMember] public List<DataFields> FieldsTick { get; set; }
        [DataMember] public List<DataFields> FieldsMinute { get; set; }
        [DataMember] public List<DataFields> FieldsDay { get; set; }

        #endregion

        #region Schedule

        [DataMember] public TaskPeriodTypes PeriodType { get; set; }

        /// <summary>
        /// Every how many days or weeks a daily or weekly task runs.
        /// </summary>
        [DataMember] public int RecurEvery { get; set; }

        /// <summary>
        /// The start boundary of the task's trigger.
        /// </summary>
        [DataMember] public DateTime FirstRun { get; set; }

        /// <summary>
        /// The end boundary of the task's trigger.
        /// </summary>
        [DataMember] public DateTime LastTimeRun { get; set; }

        [DataMember] public eMonthlyDaysOption MonthDaysOption { get; set; }
        [DataMember] public HashSet<eMonths> Months { get; set; }
        [DataMember] public HashSet<eCountByWeeks> WeeklyBasisDays { get; set; }
        [DataMember] public HashSet<eDaysOfWeek> DaysOfWeek { get; set; }
        [DataMember] public HashSet<eDaysOfWeek> DaysOfWeekForMonth { get; set; }

        /// <summary>
        /// Day numbers of a monthly task; -1 is the last day of the month.
        /// </summary>
        [DataMember] public HashSet<int> DaysOfMonth { get; set; }

        #endregion
    }
}
