// STAND-IN for the Windows Task Scheduler 2.0 COM type library (taskschd.dll, interop namespace TaskScheduler),
// which only Windows has. It holds just the members that TasksManager and TaskSchedulerLib.TaskService call
// (and what a test reads back: a registered task's Definition, a trigger's Type, the collections' items).
// It keeps the task definitions registered by this process in memory, in folders, and runs nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TaskScheduler
{
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_TIME = 1,
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_MONTHLYDOW = 5
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public enum _TASK_INSTANCES_POLICY
    {
        TASK_INSTANCES_QUEUE = 1
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_HIGHEST = 1
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE_OR_UPDATE = 6
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_INTERACTIVE_TOKEN = 3
    }

    public enum _TASK_STATE
    {
        TASK_STATE_DISABLED = 1,
        TASK_STATE_READY = 3
    }

    public enum _TASK_ENUM_FLAGS
    {
        TASK_ENUM_HIDDEN = 1
    }

    public interface ITaskService
    {
        bool Connected { get; }
        void Connect(object serverName, object user, object domain, object password);
        ITaskDefinition NewTask(uint flags);
        ITaskFolder GetFolder(string path);
    }

    public interface ITaskFolder
    {
        string Path { get; }
        ITaskFolder GetFolder(string path);
        ITaskFolder CreateFolder(string subFolderName, object sddl);
        void DeleteFolder(string subFolderName, int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId,
            object password, _TASK_LOGON_TYPE logonType, object sddl);
        void DeleteTask(string name, int flags);
        IRegisteredTaskCollection GetTasks(int flags);
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        ITaskSettings Settings { get; }
        IPrincipal Principal { get; }
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }
    }

    public interface IRegistrationInfo
    {
        string Description { get; set; }
        string Author { get; set; }
    }

    public interface ITaskSettings
    {
        _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        bool Enabled { get; set; }
        int Priority { get; set; }
    }

    public interface IPrincipal
    {
        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public interface ITriggerCollection : IEnumerable
    {
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    public interface IActionCollection : IEnumerable
    {
        IAction Create(_TASK_ACTION_TYPE type);
    }

    public interface ITrigger
    {
        _TASK_TRIGGER_TYPE2 Type { get; }
        string StartBoundary { get; set; }
        string EndBoundary { get; set; }
    }

    public interface IDailyTrigger : ITrigger
    {
        short DaysInterval { get; set; }
    }

    public interface IWeeklyTrigger : ITrigger
    {
        short WeeksInterval { get; set; }
        short DaysOfWeek { get; set; }
    }

    public interface IMonthlyTrigger : ITrigger
    {
        short MonthsOfYear { get; set; }
        int DaysOfMonth { get; set; }
        bool RunOnLastDayOfMonth { get; set; }
    }

    public interface IMonthlyDOWTrigger : ITrigger
    {
        short MonthsOfYear { get; set; }
        short DaysOfWeek { get; set; }
        short WeeksOfMonth { get; set; }
    }

    public interface IAction
    {
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        _TASK_STATE State { get; }
        ITaskDefinition Definition { get; }
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
        int Count { get; }
    }

    public class TaskSchedulerClass : ITaskService
    {
        public bool Connected { get; private set; }

        /// <summary>
        /// Ignores its arguments and connects to nothing; Task Scheduler connects to the named
        /// computer and can fail.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
            Connected = true;
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }

        public ITaskFolder GetFolder(string path)
        {
            return TaskFolder.Find(TaskFolder.RootPath, path);
        }
    }

    internal class TaskFolder : ITaskFolder
    {
        internal const string RootPath = "\\";

        // The folders of this process by path; the root is always there.
        private static readonly Dictionary<string, TaskFolder> Folders =
            new Dictionary<string, TaskFolder>(StringComparer.OrdinalIgnoreCase) { { RootPath, new TaskFolder(RootPath) } };

        private readonly Dictionary<string, RegisteredTask> _tasks = new Dictionary<string, RegisteredTask>(StringComparer.OrdinalIgnoreCase);

        private TaskFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // A path that starts with a backslash is absolute, any other is relative to the folder.
        private static string Combine(string folderPath, string path)
        {
            if (path.StartsWith(RootPath))
            {
                return path.Length > 1 ? path.TrimEnd('\\') : RootPath;
            }
            return (folderPath == RootPath ? "" : folderPath) + RootPath + path.TrimEnd('\\');
        }

        internal static TaskFolder Find(string folderPath, string path)
        {
            TaskFolder folder;
            if (!Folders.TryGetValue(Combine(folderPath, path), out folder))
            {
                throw new FileNotFoundException("The folder does not exist.", path);
            }
            return folder;
        }

        public ITaskFolder GetFolder(string path)
        {
            return Find(Path, path);
        }

        public ITaskFolder CreateFolder(string subFolderName, object sddl)
        {
            string path = Combine(Path, subFolderName);
            if (Folders.ContainsKey(path))
            {
                throw new IOException("The folder already exists.");
            }
            return Folders[path] = new TaskFolder(path);
        }

        public void DeleteFolder(string subFolderName, int flags)
        {
            // Removes the folder even while it holds tasks, unlike Task Scheduler, which refuses
            // to delete a folder that is not empty.
            Folders.Remove(Find(Path, subFolderName).Path);
        }

        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId,
            object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            // Ignores the flags, user, password, logon type and sddl, checks nothing in the
            // definition and keeps that very object, so later changes to it show in the registered
            // task; Task Scheduler validates the definition and stores its own copy.
            return _tasks[path] = new RegisteredTask(path, definition);
        }

        public void DeleteTask(string name, int flags)
        {
            if (!_tasks.Remove(name))
            {
                throw new FileNotFoundException("The task does not exist.", name);
            }
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            return new RegisteredTaskCollection(_tasks.Values.ToList());
        }
    }

    internal class RegisteredTask : IRegisteredTask
    {
        public RegisteredTask(string name, ITaskDefinition definition)
        {
            Name = name;
            Definition = definition;
        }

        public string Name { get; }

        public ITaskDefinition Definition { get; }

        /// <summary>
        /// Gives only Ready or Disabled from Settings.Enabled; Task Scheduler also reports queued
        /// and running tasks.
        /// </summary>
        public _TASK_STATE State => Definition.Settings.Enabled ? _TASK_STATE.TASK_STATE_READY : _TASK_STATE.TASK_STATE_DISABLED;
    }

    internal class RegisteredTaskCollection : IRegisteredTaskCollection
    {
        private readonly List<RegisteredTask> _tasks;

        public RegisteredTaskCollection(List<RegisteredTask> tasks)
        {
            _tasks = tasks;
        }

        public int Count => _tasks.Count;

        public IEnumerator GetEnumerator()
        {
            return _tasks.GetEnumerator();
        }
    }

    internal class TaskDefinition : ITaskDefinition
    {
        public IRegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public ITaskSettings Settings { get; } = new TaskSettings();
        public IPrincipal Principal { get; } = new Principal();
        public ITriggerCollection Triggers { get; } = new TriggerCollection();
        public IActionCollection Actions { get; } = new ActionCollection();
    }

    internal class RegistrationInfo : IRegistrationInfo
    {
        public string Description { get; set; }
        public string Author { get; set; }
    }

    internal class TaskSettings : ITaskSettings
    {
        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        public bool Enabled { get; set; } = true;
        public int Priority { get; set; } = 7;
    }

    internal class Principal : IPrincipal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    internal class TriggerCollection : List<ITrigger>, ITriggerCollection
    {
        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            Trigger trigger;
            switch (type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                    trigger = new DailyTrigger();
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                    trigger = new WeeklyTrigger();
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                    trigger = new MonthlyTrigger();
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW:
                    trigger = new MonthlyDOWTrigger();
                    break;
                default:
                    trigger = new Trigger();
                    break;
            }
            trigger.Type = type;
            Add(trigger);
            return trigger;
        }
    }

    internal class Trigger : ITrigger
    {
        public _TASK_TRIGGER_TYPE2 Type { get; set; }
        public string StartBoundary { get; set; }
        public string EndBoundary { get; set; }
    }

    internal class DailyTrigger : Trigger, IDailyTrigger
    {
        public short DaysInterval { get; set; } = 1;
    }

    internal class WeeklyTrigger : Trigger, IWeeklyTrigger
    {
        public short WeeksInterval { get; set; } = 1;
        public short DaysOfWeek { get; set; }
    }

    internal class MonthlyTrigger : Trigger, IMonthlyTrigger
    {
        public short MonthsOfYear { get; set; }
        public int DaysOfMonth { get; set; }
        public bool RunOnLastDayOfMonth { get; set; }
    }

    internal class MonthlyDOWTrigger : Trigger, IMonthlyDOWTrigger
    {
        public short MonthsOfYear { get; set; }
        public short DaysOfWeek { get; set; }
        public short WeeksOfMonth { get; set; }
    }

    internal class ActionCollection : List<IAction>, IActionCollection
    {
        public IAction Create(_TASK_ACTION_TYPE type)
        {
            // Ignores the type and always makes an exec action.
            var action = new ExecAction();
            Add(action);
            return action;
        }
    }

    internal class ExecAction : IExecAction
    {
        public string Path { get; set; }
        public string Arguments { get; set; }
    }
}
