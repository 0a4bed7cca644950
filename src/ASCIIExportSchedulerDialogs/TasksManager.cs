/*
 * Keeps a saved list of export task settings in step with the Windows Task Scheduler. An add or
 * edit first updates the settings store, then tries to register a scheduler task that runs
 * qmExportASCII.exe with arguments built from the settings, then saves. Removal deletes the
 * scheduler task first and drops the setting only if that worked. Scheduler errors are shown in
 * message boxes rather than thrown, and the outcome is recorded in each setting's Active flag. On
 * construction and after a successful load, Active is cleared for tasks the scheduler lacks or has
 * disabled.
 */
using System;

using System.Collections.Generic;

using TaskScheduler;

using WPFControls;
using ASCIIExportSсhedulerLib;
using ASCIIExportSchedulerLib;
using System.Diagnostics;

namespace ASCIIExportSchedulerDialogs
{
    public class TasksManager
    {
        /// <summary>
        /// Folder access used by removal, registration and the startup check; _scheduler below is
        /// only used to build new task definitions.
        /// </summary>
        TaskSchedulerLib.TaskService tService = new TaskSchedulerLib.TaskService(string.Empty);
        ITaskService _scheduler;
        TaskSettingsManager m_settings = new TaskSettingsManager();

		/// <summary>
		/// Order matters: settings must be loaded before _check_tasks can compare them with the
		/// scheduler's registered tasks.
		/// </summary>
		public TasksManager()
		{
			m_settings.Load();
			_check_tasks();
		}

        public Dictionary<string, TaskSettings> CurrentTasks
        {
            get { return m_settings.CurrentTasks; }
        }

		/// <summary>
		/// Returns the settings manager's result and error text unchanged; a failed load skips the
		/// Active recheck.
		/// </summary>
		public bool LoadCheck(string serializationPath, out string error, bool isClear=false, bool isChangeMatches=true)
		{
			bool ret = m_settings.Load(serializationPath, out error, isClear, isChangeMatches);
			if (ret)
			{
				_check_tasks();
			}
			return ret;
		}

        /// <summary>
        /// Save runs whether or not registration succeeded, so a task the scheduler rejected is
        /// still kept in the list.
        /// </summary>
        public void AddTask(TaskSettings _settings)
        {
            m_settings.AddTask(_settings);
            try_add_to_scheduler(_settings);
            m_settings.Save();
        }

        public void EditTask(string _oldName, TaskSettings _settings)
        {
            m_settings.EditTask(_oldName, _settings);
            // A rename registers under the new name, so the old task is deleted first; with the
            // same name, TASK_CREATE_OR_UPDATE replaces the existing definition.
            if (_oldName != _settings.TaskName)
            {
                remove_from_scheduler(_oldName);
            }
            try_add_to_scheduler(_settings);
            m_settings.Save();
        }

        public void RemoveTask(string _taskName)
        {
            if (!remove_from_scheduler(_taskName))
            {
                // the scheduler still runs it: it stays in the list
                return;
            }
            m_settings.RemoveTask(_taskName);
            m_settings.Save();
        }

        public TaskSettings GetTask(string _taskName)
        {
            return m_settings.GetTask(_taskName);
        }

        /// <summary>
        /// Returns true when the task is gone or never existed, and also on Windows versions below
        /// 6. Returns false only after showing an unexpected error, which makes RemoveTask keep the
        /// setting.
        /// </summary>
        bool remove_from_scheduler(string name)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                // error: WinScheduler api doesn't present on Win2k/XP
                return true;
            }
            try
            {
                ITaskFolder _folder = tService.GetFolderService(false);
                if (_folder != null)
                {
                    // The second argument is reserved in the Task Scheduler API and must be 0.
                    _folder.DeleteTask(name, 0);
                }
                tService.ClearIsMissing(_folder);
            }
            catch (System.IO.FileNotFoundException)
            {
                // the task is not registered
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Scheduler API Exception", CustomMessageBoxButtons.OK, CustomMessageBoxImage.Error, CustomMessageBoxResult.OK, null, 500, 400, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds and registers a scheduler task from the settings and returns true on success.
        /// Every exception is caught and shown in a message box titled by its kind, and then false
        /// is returned.
        /// </summary>
        bool try_add_to_scheduler(TaskSettings _settings)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                // error: WinScheduler api doesn't present on Win2k/XP
                return false;
            }
            try
            {
                // Cleared before any step that can throw, so a failed registration leaves the
                // setting inactive; it is set again only from the registered task's state at the
                // end.
                _settings.Active = false;
                ITaskService _sheduler = SchedulerInstance;

                ITaskFolder _folder = tService.GetFolderService(true);

                ITaskDefinition _task = _sheduler.NewTask(0);
                _task.RegistrationInfo.Description = ASCIIExportSchedulerDialogs.Properties.Resources.TasksManager_Scheduler_Description_;
                _task.RegistrationInfo.Author = ASCIIExportSchedulerDialogs.Properties.Resources.TasksManager_ASCII_Export_Scheduler;

                // With the queue policy, a run that starts while another is still going waits for
                // it instead of running in parallel.
                _task.Settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_QUEUE;

                _task.Settings.Enabled = _settings.IsEnabled;
                _task.Settings.Priority = 6;

                // Security descriptor
                using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                {
                    var principal = new System.Security.Principal.WindowsPrincipal(identity);
                    // Administrators and power users get the highest run level; other users keep
                    // the default level.
                    if (principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator) || principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.PowerUser))
                    {
                        _task.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
                    }
                }
                

                // triggers

                ITrigger _trigger = _task.Triggers.Create(_to_scheduler_triggerType(_settings.PeriodType, _settings.MonthDaysOption));

                // An end before the start is rejected as a warning, before any boundary is written
                // to the trigger.
                if (_settings.LastTimeRun < _settings.FirstRun)
                {
                    throw new TaskAddException(string.Format(ASCIIExportSchedulerDialogs.Properties.Resources.TasksManager_try_add_to_scheduler_End_Before_Start_, _settings.TaskName));
                }

                // The "s" format gives yyyy-MM-ddTHH:mm:ss with no time zone part, a form the
                // scheduler accepts for boundaries.
                _trigger.StartBoundary = _settings.FirstRun.ToString("s");
                _trigger.EndBoundary = _settings.LastTimeRun.ToString("s");

                // Must follow the trigger creation above, because _fill_trigger casts the trigger
                // to the interface matching the type that _to_scheduler_triggerType chose.
                _fill_trigger(ref _trigger, _settings);

                IExecAction execAction = (IExecAction)_task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);

                string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The executable is expected in the same folder as this assembly; its argument is
                // the key built from the settings.
                execAction.Path = System.IO.Path.GetDirectoryName(location) + @"\qmExportASCII.exe";
                execAction.Arguments = TaskSettingsManager.KeyFromTask(_settings);

                // With interactive-token logon the task runs only while the user is logged on, so
                // no password is stored; the empty user and password select the current user.
                IRegisteredTask regTask = _folder.RegisterTaskDefinition(_settings.TaskName, _task, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, "");

                // A registered but disabled task, such as one whose IsEnabled is false, leaves the
                // setting inactive.
                _settings.Active = (_TASK_STATE.TASK_STATE_DISABLED != regTask.State);
                return true;
            }
            catch (TaskAddException e)
            {
                CustomMessageBox.Show(e.Message, "Task cannot be activated", CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK, null, 500, 400, false);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                CustomMessageBox.Show(e.Message, "COM Error", CustomMessageBoxButtons.OK, CustomMessageBoxImage.Error, CustomMessageBoxResult.OK, null, 500, 400, false);
            }
            catch (System.IO.IOException e) { CustomMessageBox.Show(e.Message, "Input/Output Exception", CustomMessageBoxButtons.OK, CustomMessageBoxImage.Error, CustomMessageBoxResult.OK, null, 500, 400, false); }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Scheduler API Exception", CustomMessageBoxButtons.OK, CustomMessageBoxImage.Error, CustomMessageBoxResult.OK, null, 500, 400, false);
            }
            return false;
        }

        /// <summary>
        /// Maps the period type to a trigger type. Once, any unknown period type, and a monthly
        /// period with an unrecognised day option all fall back to a one-time trigger.
        /// </summary>
        _TASK_TRIGGER_TYPE2 _to_scheduler_triggerType(TaskPeriodTypes type, eMonthlyDaysOption monthOption)
        {
            switch (type)
            {
                case TaskPeriodTypes.Once:
                    return _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME;
                case TaskPeriodTypes.Daily:
                    return _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY;
                case TaskPeriodTypes.Weekly:
                    return _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
                case TaskPeriodTypes.Monthly:
                    {
                        switch (monthOption)
                        {
                            case eMonthlyDaysOption.DayDate:
                                return _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY;
                            case eMonthlyDaysOption.DayWeek:
                                return _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW;
                        }
                    }
                    break;
                default:
                    break;
            }
            return _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME;
        }

        /// <summary>
        /// Fills the type-specific trigger fields; an empty selection throws TaskAddException,
        /// which try_add_to_scheduler reports as a warning.
        /// </summary>
        void _fill_trigger(ref ITrigger trigger, TaskSettings _settings)
        {
            switch (_settings.PeriodType)
            {
                case TaskPeriodTypes.Once:
                    // just one time action
                    break;
                case TaskPeriodTypes.Daily:
                    // RecurEvery is cast to short, so RecurEvery 2 gives a run every 2 days.
                    IDailyTrigger dailyTrigger = (IDailyTrigger)trigger;
                    dailyTrigger.DaysInterval = (short)_settings.RecurEvery;
                    break;
                case TaskPeriodTypes.Weekly:
                    {
                        IWeeklyTrigger weeklyTrigger = (IWeeklyTrigger)trigger;
                        weeklyTrigger.WeeksInterval = (short)_settings.RecurEvery;
                        short dayOfWeeks = 0;
                        // The selected days are combined by a bitwise OR of each enum value into
                        // one mask; an empty selection gives 0 and is rejected.
                        foreach (var dow in _settings.DaysOfWeek)
                        {
                            dayOfWeeks |= (short) dow;
                        }
                        if (dayOfWeeks == 0)
                        {
                            throw new TaskAddException("TODO: empty DaysOfWeek for weekly task");
                        }
                        weeklyTrigger.DaysOfWeek = dayOfWeeks;
                    }  
                    break;
                case TaskPeriodTypes.Monthly:
                    {
                        short monthOfYears = 0;
                        foreach (var moy in _settings.Months)
                        {
                            monthOfYears |= (short)moy;
                        }
                        if (_settings.MonthDaysOption == eMonthlyDaysOption.DayDate)
                        {
                            if (monthOfYears == 0)
                            {
                                throw new TaskAddException("TODO: empty MonthsOfYear for monthly task");
                            }
                            IMonthlyTrigger monthlyTrigger = (IMonthlyTrigger)trigger;
                            monthlyTrigger.MonthsOfYear = monthOfYears;
                            int daysOfMonth = 0;
                            bool isRunOnLastDay = false;
                            // Day numbers map to bits: day 1 sets bit 0 and day 3 sets 1 << 2 = 4,
                            // so days 1 and 3 give mask 5. A value of -1 sets the
                            // last-day-of-month flag instead.
                            foreach (int day in _settings.DaysOfMonth)
                            {
                                if (day == -1)
                                {
                                    isRunOnLastDay = true;
                                }
                                else
                                    daysOfMonth |= 1 << (day - 1);
                            }
                            // A list holding only -1 is accepted, giving mask 0 with the last-day
                            // flag set.
                            if ((daysOfMonth == 0) && (!isRunOnLastDay))
                            {
                                throw new TaskAddException("TODO: empty DaysOfMonth for monthly task");
                            }
                            monthlyTrigger.DaysOfMonth = daysOfMonth;
                            monthlyTrigger.RunOnLastDayOfMonth = isRunOnLastDay;
                        }
                        else if (_settings.MonthDaysOption == eMonthlyDaysOption.DayWeek)
                        {
                            if (monthOfYears == 0)
                            {
                                throw new TaskAddException("TODO: empty MonthsOfYear for monthly task");
                            }
                            IMonthlyDOWTrigger monthlyDOWTrigger = (IMonthlyDOWTrigger)trigger;
                            monthlyDOWTrigger.MonthsOfYear = monthOfYears;
                            short daysOfWeek = 0;
                            foreach (var dow in _settings.DaysOfWeekForMonth)
                            {
                                daysOfWeek |= (short) dow;
                            }
                            if (daysOfWeek == 0)
                            {
                                throw new TaskAddException("TODO: empty DaysOfWeek for monthly task");
                            }
                            monthlyDOWTrigger.DaysOfWeek = daysOfWeek;
                            short weeksOfMonth = 0;
                            // Week-of-month choices form a third mask; all three masks (months,
                            // days, weeks) must be non-empty for a day-of-week monthly trigger.
                            foreach (var wbd in _settings.WeeklyBasisDays)
                            {
                                weeksOfMonth |= (short)wbd;
                            }
                            if (weeksOfMonth == 0)
                            {
                                throw new TaskAddException("TODO: empty WeeksOfMonth for monthly task");
                            }
                            monthlyDOWTrigger.WeeksOfMonth = weeksOfMonth;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a name-to-enabled map of the scheduler folder's tasks, hidden ones included, then
        /// clears Active on each setting whose task is missing or disabled. It never sets Active to
        /// true and does not save.
        /// </summary>
        void _check_tasks()
        {
            Dictionary<string,bool> _tasks = new Dictionary<string,bool>();
            ITaskFolder _folder = tService.GetFolderService(false);
            if (_folder != null)
            {
                IRegisteredTaskCollection subTasks = _folder.GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);
                foreach (IRegisteredTask subTask in subTasks)
                {
                    _tasks.Add(subTask.Name, (subTask.State != _TASK_STATE.TASK_STATE_DISABLED));
                }
            }
            foreach (var setting in m_settings.CurrentTasks)
            {
                if (setting.Value.Active)
                {
                    if (!_tasks.ContainsKey(setting.Value.TaskName) || !_tasks[setting.Value.TaskName])
                    {
                        setting.Value.Active = false;
                    }
                }
            }
        }

        #region Properties
        /// <summary>
        /// Created once and reconnected whenever Connected is false; the null arguments connect to
        /// the local computer as the current user.
        /// </summary>
        ITaskService SchedulerInstance
        {
            get
            {
                if (_scheduler == null)
                {
                    _scheduler = new TaskSchedulerClass();
                }

                if (!_scheduler.Connected)
                {
                    _scheduler.Connect(null, null, null, null);
                }

                Debug.Assert(_scheduler.Connected);
                return _scheduler;
            }
        }
        #endregion
    }
}
