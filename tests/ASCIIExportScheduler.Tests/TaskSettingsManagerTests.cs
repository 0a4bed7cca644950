/*
 * Exercises TaskSettingsManager's round trip through its XML file in the per-test app data folder,
 * and its merge rules when it loads another file. Tasks are compared through Describe, a
 * reflective dump of every public property, so a field lost in save or load fails the test without
 * needing Equals on the types. Another file is made by saving a manager and then moving its file
 * away from SerializationPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ASCIIExportSсhedulerLib;
using TaskSchedulerLib.EnumTypes;
using Xunit;

namespace ASCIIExportScheduler.Tests
{
    public class TaskSettingsManagerTests : AppDataTest
    {
        private static TaskSettings NewTask(string name, string path)
        {
            return new TaskSettings(name) { SaveASCIIPath = path };
        }

        // Every public property of the object, lists item by item, as text.
        private static string Describe(object value)
        {
            // Strings are enumerable too, so they are kept out of the list branch and printed
            // whole.
            if (value is IEnumerable && !(value is string))
            {
                return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Describe)) + "]";
            }
            if (value is TaskSettings || value is InstrumentForExport)
            {
                return "{" + string.Join("; ", value.GetType().GetProperties().Select(p => p.Name + "=" + Describe(p.GetValue(value)))) + "}";
            }
            // The round-trip "o" format carries ticks and kind, so a DateTime that loses either
            // one after loading fails the comparison.
            return value is DateTime ? ((DateTime)value).ToString("o") : Convert.ToString(value);
        }

        [Fact]
        public void TaskWithEveryFieldSetSurvivesSaveAndAFreshLoad()
        {
            // The colon and quotes in the name make the key differ from the name: the manager is
            // expected to store this task under Gold_ _daily_.
            var task = new TaskSettings("Gold: \"daily\"")
            {
                IsEnabled = false,
                Active = true,
                Instruments = { new InstrumentForExport("GC", "Feed", "COMEX", "TSCATEGORY_Future", 1 | 32 | 1024, new DateTime(2026, 11, 30, 17, 0, 0)) },
                PeriodType = TaskPeriodTypes.Monthly,
                RecurEvery = 3,
                SaveASCIIPath = "/data/export",
                TimeZone = TimeZoneTypes.Exchange,
                ExportMilliseconds = true,
                ExportSymbol = true,
                ExportDescription = true,
                ExportFrom = new DateTime(2026, 1, 2),
                DynamicFromTime = true,
                SynchronizeTimeZones = true,
                FirstRun = new DateTime(2026, 12, 11, 8, 30, 0),
                LastTimeRun = new DateTime(2027, 12, 31),
                MonthDaysOption = eMonthlyDaysOption.DayWeek,
                AppendDataSameFile = true,
                FieldsTick = new List<DataFields> { DataFields.DateTime, DataFields.Ask },
                FieldsMinute = new List<DataFields> { DataFields.Close, DataFields.Volume },
                FieldsDay = new List<DataFields> { DataFields.OpenInterest }
            };
            task.Months.UnionWith(new[] { eMonths.January, eMonths.December });
            task.WeeklyBasisDays.Add(eCountByWeeks.Last);
            task.DaysOfWeek.Add(TypeDays.Monday);
            task.DaysOfWeekForMonth.Add(TypeDays.Friday);
            task.DaysOfMonth.UnionWith(new[] { 1, -1 });
            var saved = new TaskSettingsManager();
            saved.AddTask(task);
            saved.Save();

            var loaded = new TaskSettingsManager();
            // A second manager shows that the values come from the file and not from objects
            // shared in memory.
            loaded.Load();

            Assert.Equal(new[] { "Gold_ _daily_" }, loaded.CurrentTasks.Keys);
            // GetTask is called with the raw name, so it is expected to map that name to the same
            // key.
            Assert.Equal(Describe(task), Describe(loaded.GetTask(task.TaskName)));
        }

        [Fact]
        public void LoadFromAnotherFileClearsOrKeepsOrReplacesTheCurrentTasks()
        {
            var other = new TaskSettingsManager();
            other.AddTask(NewTask("A", "new"));
            other.AddTask(NewTask("B", "new"));
            other.Save();
            string otherFile = Path.Combine(Folder, "other.xml");
            File.Move(TaskSettingsManager.SerializationPath, otherFile);

            Func<bool, bool, string> loadInto = (isClear, isChangeMatches) =>
            {
                var manager = new TaskSettingsManager();
                manager.AddTask(NewTask("A", "old"));
                manager.AddTask(NewTask("C", "old"));
                string error;
                Assert.True(manager.Load(otherFile, out error, isClear, isChangeMatches));
                // Names are sorted so dictionary order does not matter; A is in both sets, B only
                // in the file, and C only in the manager.
                return string.Join(" ", manager.CurrentTasks.Values.Select(t => t.TaskName + t.SaveASCIIPath).OrderBy(s => s));
            };

            // With neither flag, a match keeps the old task and new names are added;
            // isChangeMatches replaces A with the file's copy; isClear drops C first.
            Assert.Equal("Aold Bnew Cold", loadInto(false, false));
            Assert.Equal("Anew Bnew Cold", loadInto(false, true));
            Assert.Equal("Anew Bnew", loadInto(true, false));
        }

        [Fact]
        public void MissingFileGivesNoTasksOrFalseWithTheReason()
        {
            var manager = new TaskSettingsManager();
            // With no file saved yet, the parameterless Load is expected to leave the list empty
            // rather than fail.
            manager.Load();
            string error;

            Assert.Empty(manager.CurrentTasks);
            Assert.False(manager.Load(Path.Combine(Folder, "missing.xml"), out error, false, true));
            Assert.Contains("missing.xml", error);
        }

        [Fact]
        public void EditTaskUnderANewNameLeavesOnlyTheNewKey()
        {
            var manager = new TaskSettingsManager();
            TaskSettings task = NewTask("Old", "path");
            manager.AddTask(task);

            task.TaskName = "New";
            // EditTask needs the old name because the object already carries the new one.
            manager.EditTask("Old", task);

            Assert.Equal(new[] { "New" }, manager.CurrentTasks.Keys);
            Assert.Same(task, manager.GetTask("New"));
        }
    }
}
