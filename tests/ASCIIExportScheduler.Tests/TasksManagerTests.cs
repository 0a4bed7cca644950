/*
 * Drives TasksManager through add, edit, remove and load, then checks both the scheduler's
 * registrations and the saved task file. Registered looks a task up by name in the scheduler's
 * root folder, and every task gets a GUID name so tests that share the scheduler do not clash. The
 * trigger tests turn schedule choices into Task Scheduler bit masks; the last two check that
 * Active follows whether the scheduler really holds the task, not what the file says.
 */
using System;
using System.IO;
using System.Linq;
using ASCIIExportSchedulerDialogs;
using ASCIIExportSсhedulerLib;
using TaskSchedulerLib;
using TaskSchedulerLib.EnumTypes;
using TaskScheduler;
using Xunit;

namespace ASCIIExportScheduler.Tests
{
    /// <summary>
    /// TasksManager as the list window's view model calls it, against the Task Scheduler stand-in.
    /// </summary>
    public class TasksManagerTests : AppDataTest
    {
        private static IRegisteredTask Registered(string name)
        {
            // SingleOrDefault gives null when the task is not registered, which the removal tests
            // rely on, and throws if one name were registered twice.
            return new TaskService(string.Empty).GetFolderService(false).GetTasks(0).Cast<IRegisteredTask>().SingleOrDefault(t => t.Name == name);
        }

        private static TaskSettings NewTask(TaskPeriodTypes period)
        {
            // FirstRun and LastTimeRun become the trigger's start and end boundaries, expected in
            // the form 2026-12-11T08:30:00 with no zone.
            return new TaskSettings("Export " + Guid.NewGuid())
            {
                PeriodType = period,
                SaveASCIIPath = "export",
                FirstRun = new DateTime(2026, 12, 11, 8, 30, 0),
                LastTimeRun = new DateTime(2027, 6, 30, 18, 0, 0)
            };
        }

        private static ITrigger AddAndGetTrigger(TaskSettings task)
        {
            new TasksManager().AddTask(task);
            // A fresh manager adds the task, and exactly one trigger is expected for it.
            return Registered(task.TaskName).Definition.Triggers.Cast<ITrigger>().Single();
        }

        [Fact]
        public void AddTaskRegistersItsTriggerAndTheExportActionAndActivatesTheSavedTask()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Once);
            var manager = new TasksManager();

            manager.AddTask(task);

            ITaskDefinition definition = Registered(task.TaskName).Definition;
            ITrigger trigger = definition.Triggers.Cast<ITrigger>().Single();
            Assert.Equal(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME, trigger.Type);
            Assert.Equal("2026-12-11T08:30:00", trigger.StartBoundary);
            Assert.Equal("2027-06-30T18:00:00", trigger.EndBoundary);
            var action = (IExecAction)definition.Actions.Cast<IAction>().Single();
            Assert.EndsWith("qmExportASCII.exe", action.Path);
            // The export program gets the task's key, not its display name, as its whole argument
            // string.
            Assert.Equal(TaskSettingsManager.KeyFromTask(task), action.Arguments);
            Assert.True(task.Active);
            Assert.Same(task, manager.GetTask(task.TaskName));
            // A fresh manager reading the saved file still sees Active, so AddTask saves the flag
            // it sets.
            Assert.True(new TasksManager().GetTask(task.TaskName).Active);
        }

        [Fact]
        public void DailyTaskRecursEveryNDays()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Daily);
            task.RecurEvery = 3;

            var trigger = (IDailyTrigger)AddAndGetTrigger(task);

            Assert.Equal(3, trigger.DaysInterval);
        }

        [Fact]
        public void WeeklyTaskRunsOnItsDaysEveryNWeeks()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Weekly);
            task.RecurEvery = 2;
            task.DaysOfWeek.UnionWith(new[] { TypeDays.Monday, TypeDays.Friday });

            var trigger = (IWeeklyTrigger)AddAndGetTrigger(task);

            Assert.Equal(2, trigger.WeeksInterval);
            // Monday is bit 2 and Friday bit 32, matching the weekday mapping that ModelTests
            // checks.
            Assert.Equal(2 | 32, trigger.DaysOfWeek);
        }

        [Fact]
        public void MonthlyTaskByDayNumbersRunsOnThoseDaysAndTheLast()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Monthly);
            task.MonthDaysOption = eMonthlyDaysOption.DayDate;
            task.Months.UnionWith(new[] { eMonths.January, eMonths.December });
            task.DaysOfMonth.UnionWith(new[] { 1, 15, -1 });

            var trigger = (IMonthlyTrigger)AddAndGetTrigger(task);

            // Months take one bit each, from January 1 to December 2048; day n sets bit n-1, so
            // day 1 gives 1 and day 15 gives 1 << 14. The -1 sets no day bit and turns on
            // RunOnLastDayOfMonth instead.
            Assert.Equal(1 | 2048, trigger.MonthsOfYear);
            Assert.Equal(1 | 1 << 14, trigger.DaysOfMonth);
            Assert.True(trigger.RunOnLastDayOfMonth);
        }

        [Fact]
        public void MonthlyTaskByWeeksRunsOnItsWeekdaysOfItsWeeks()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Monthly);
            task.MonthDaysOption = eMonthlyDaysOption.DayWeek;
            task.Months.Add(eMonths.March);
            task.DaysOfWeekForMonth.UnionWith(new[] { TypeDays.Sunday, TypeDays.Saturday });
            task.WeeklyBasisDays.UnionWith(new[] { eCountByWeeks.First, eCountByWeeks.Last });

            var trigger = (IMonthlyDOWTrigger)AddAndGetTrigger(task);

            // March is bit 4; Sunday is 1 and Saturday 64; the First week is bit 1 and the Last
            // week bit 16.
            Assert.Equal(4, trigger.MonthsOfYear);
            Assert.Equal(1 | 64, trigger.DaysOfWeek);
            Assert.Equal(1 | 16, trigger.WeeksOfMonth);
        }

        [Fact]
        public void DisabledTaskIsRegisteredDisabledAndStaysInactive()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Once);
            task.IsEnabled = false;

            new TasksManager().AddTask(task);

            // The task is still registered, only in the disabled state, and AddTask leaves Active
            // false.
            Assert.Equal(_TASK_STATE.TASK_STATE_DISABLED, Registered(task.TaskName).State);
            Assert.False(task.Active);
        }

        [Fact]
        public void EditTaskUnderANewNameLeavesOnlyTheNewRegistration()
        {
            var manager = new TasksManager();
            TaskSettings task = NewTask(TaskPeriodTypes.Once);
            manager.AddTask(task);
            string oldName = task.TaskName;

            task.TaskName = oldName + " renamed";
            // EditTask gets the old name so the old registration can be found and dropped.
            manager.EditTask(oldName, task);

            Assert.Null(Registered(oldName));
            Assert.NotNull(Registered(task.TaskName));
        }

        [Fact]
        public void RemoveTaskRemovesItFromTheSavedTasksAndTheScheduler()
        {
            var manager = new TasksManager();
            TaskSettings task = NewTask(TaskPeriodTypes.Once);
            manager.AddTask(task);

            manager.RemoveTask(task.TaskName);

            Assert.Null(Registered(task.TaskName));
            // The fresh manager reads the file, so this checks that the removal was saved as well.
            Assert.Null(new TasksManager().GetTask(task.TaskName));
        }

        [Fact]
        public void NewManagerMarksASavedTaskThatIsNotRegisteredInactive()
        {
            TaskSettings task = NewTask(TaskPeriodTypes.Once);
            new TasksManager().AddTask(task);

            // The registration is deleted straight through the scheduler, leaving the saved file
            // untouched.
            new TaskService(string.Empty).GetFolderService(false).DeleteTask(task.TaskName, 0);

            // Although the file still says Active, a fresh manager is expected to report the task
            // inactive once the scheduler lacks it.
            Assert.False(new TasksManager().GetTask(task.TaskName).Active);
        }

        [Fact]
        public void LoadCheckBringsInTheTasksOfAnotherFileAndChecksThem()
        {
            var other = new TaskSettingsManager();
            TaskSettings task = NewTask(TaskPeriodTypes.Once);
            // Active is set in the file on purpose; the task was never registered, so LoadCheck is
            // expected to clear it.
            task.Active = true;
            other.AddTask(task);
            other.Save();
            string otherFile = Path.Combine(Folder, "other.xml");
            File.Move(TaskSettingsManager.SerializationPath, otherFile);
            var manager = new TasksManager();
            string error;

            Assert.True(manager.LoadCheck(otherFile, out error));
            Assert.False(manager.GetTask(task.TaskName).Active);
        }
    }
}
