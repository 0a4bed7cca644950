/*
 * View model for a WPF window that lists ASCII export schedule tasks and lets the user add, edit,
 * remove and sort them. A TasksManager holds the tasks; after every add, edit or remove the
 * TaskListItems list and its sorted CollectionViewSource are rebuilt from the manager, and the
 * last chosen sort is applied again. Selection is kept two ways: SelectedTask is an index into the
 * sorted view, and TableTasksSelected is a separate list of items pushed in from the view. Window
 * size, position and column widths are read lazily from the registry under RegMain, with built-in
 * defaults, and written back on Dispose.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using SimplesNet;
using SimplesNET.SimplesWPF;
using ASCIIExportSchedulerDialogs.Windows;
using ASCIIExportSсhedulerLib;

namespace ASCIIExportSchedulerDialogs
{
    public class SchedulerModelView : BaseViewModel
    {
        /// <summary>
        /// Holds the tasks; TableItems is only a snapshot built from its CurrentTasks and is
        /// replaced after each change.
        /// </summary>
        private TasksManager m_tasks;

        public string Title => Properties.Resources.TasksManager_ASCII_Export_Scheduler;

        /// <summary>
        /// Replaced every time TableItems is set, so bindings must go through TasksDataView, which
        /// is re-announced with it.
        /// </summary>
        private CollectionViewSource _collView;
        private TaskListItems _table_tasks;
        /// <summary>
        /// Items the view reports as selected; created on first access of TableTasksSelected and
        /// refilled by its setter.
        /// </summary>
        public TaskListItems _tableTasksSelected;

        /// <summary>
        /// Null means no sort. Kept across list rebuilds, because the TableItems setter adds it to
        /// each new view source.
        /// </summary>
        private string _sortColumn = null;
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// An index into the sorted TasksDataView, not into TableItems; -1 means nothing is
        /// selected.
        /// </summary>
        private int _selectedTask = -1;

        /// <summary>
        /// A null cache means the value has not yet been read from the registry; each getter fills
        /// it on first use.
        /// </summary>
        private int? _ASCIISched_Height;
        private int? _ASCIISched_Width;
        private int? _ASCIISched_Top;
        private int? _ASCIISched_Left;

        private int? _ASCIISched_ColWName;
        private int? _ASCIISched_ColWState;
        private int? _ASCIISched_ColWPath;

        private bool _IsValidPath = true;

        private bool _disposed = false;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Loads the task list at once, so _collView and TasksDataView exist before the view binds
        /// to them.
        /// </summary>
        public SchedulerModelView() : base(null)
        {
            m_tasks = new TasksManager();

            _update_list();
        }

        /// <summary>
        /// The explicit cast throws if the view source's view is not a ListCollectionView.
        /// </summary>
        public ListCollectionView TasksDataView => (ListCollectionView)_collView.View;

        public TaskListItems TableItems
        {
            get { return _table_tasks; }
            set
            {
                _table_tasks = value;

                // A fresh view source drops the old view's sort, so the stored column and
                // direction are added again to keep the user's order.
                _collView = new CollectionViewSource();
                _collView.Source = _table_tasks;
                if (_sortColumn != null)
                {
                    _collView.SortDescriptions.Add(new SortDescription(_sortColumn, _sortDirection));
                }

                // Both are raised because the view object itself is replaced, not just its
                // contents.
                OnPropertyChanged(() => TableItems);
                OnPropertyChanged(() => TasksDataView);
            }
        }

        //TaskManager events processing
        public void OnAddTask(TaskSettings _task)
        {
            // A failure in AddTask is reported through Trace.Assert and not rethrown; the list is
            // then not refreshed.
            try
            {
                m_tasks.AddTask(_task);

                _update_list();
            }
            catch (Exception e)
            {
                Trace.Assert(false, e.Message);
            }
        }
        /// <summary>
        /// No try block here: exceptions from EditTask or RemoveTask reach the caller and skip the
        /// refresh.
        /// </summary>
        public void OnChangeTask(string _oldName, TaskSettings _task)
        {
            m_tasks.EditTask(_oldName, _task);

            _update_list();
        }
        public void OnRemoveTask(string _taskName)
        {
            m_tasks.RemoveTask(_taskName);

            _update_list();
        }

        /// <summary>
        /// Rebuilds the list from the manager and, if any tasks exist, selects the first row. The
        /// setter ignores equal values, so if the selection was already 0, no change is announced.
        /// </summary>
        private void _update_list()
        {
            TableItems = new TaskListItems(m_tasks.CurrentTasks, this);

            if (TableItems.Count > 0)
            {
                SelectedTask = 0;
            }
        }

        public int SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                // Returning early on equal values avoids raising three change events for nothing.
                if (_selectedTask == value)
                    return;

                _selectedTask = value;

                OnPropertyChanged(() => SelectedTask);
                OnPropertyChanged(() => IsTaskSelected);
                OnPropertyChanged(() => IsSingleTaskSelected);
            }
        }
        public bool IsTaskSelected => SelectedTask >= 0;
        /// <summary>
        /// Count &lt;= 1 also counts an empty selection list as a single selection.
        /// </summary>
        public bool IsSingleTaskSelected => ( SelectedTask >= 0) && ( _tableTasksSelected.Count <= 1 );
        
        public TaskSettings GetTask(string _name)
        {
            return m_tasks.GetTask(_name);
        }

        /// <summary>
        /// A new array of the manager's task names on each read; used to reject duplicate names in
        /// the edit dialog.
        /// </summary>
        public string[] UsedNames
        {
            get
            {
                return m_tasks.CurrentTasks.Keys.ToArray();
            }
        }

        public IList TableTasksSelected
        {
            get
            {
                if (_tableTasksSelected == null)
                {
                    _tableTasksSelected = new TaskListItems(null, this);
                }
                return _tableTasksSelected;
            }
            set
            {
                if (_tableTasksSelected == null)
                {
                    _tableTasksSelected = new TaskListItems(null, this);
                }
                // Cleared and refilled rather than replaced, so the same list object stays in use;
                // each item is cast to TaskItem and throws if it is anything else.
                _tableTasksSelected.Clear();
                if (value != null)
                {
                    foreach (TaskItem item in value)
                    {
                        _tableTasksSelected.Add(item);
                    }
                }
                OnPropertyChanged(() => IsSingleTaskSelected);
            }
        }

        public bool IsValidPath
        {
            get { return _IsValidPath; }
            set
            {
                _IsValidPath = value;
                OnPropertyChanged(() => IsValidPath);
            }
        }

        public void EditTask(Window owner, TaskItem taskItem)
        {
            if (taskItem == null)
                return;

            // Position taken before the dialog, because the edit rebuilds the list; afterwards the
            // same position in the sorted view is selected again.
            var taskId = TasksDataView.IndexOf(taskItem);

            //Диалог
            EditTaskWnd editDialog = new EditTaskWnd();
            ButtonsHidder.CreateHidder(editDialog);
            editDialog.Owner = owner;
            editDialog.ShowInTaskbar = false;

            EditTaskModelView editTaskModel = new EditTaskModelView(GetTask(taskItem.TaskName));
            // The task's own name is left out, so keeping the name unchanged does not count as a
            // clash.
            editTaskModel.NamesInUse(UsedNames.Where(n => n != editTaskModel.MVTaskName).ToArray());

            editDialog.DataContext = editTaskModel;
            //Диалог
            if (editDialog.ShowDialog()??false)
            {
                // Settings are applied first, so Task and PrevTaskName hold the edited values; a
                // null dialog result is treated like Cancel.
                editTaskModel.ApplySettings();

                // PrevTaskName finds the stored entry even if the user renamed the task.
                OnChangeTask(editTaskModel.PrevTaskName, editTaskModel.Task);

                SelectedTask = taskId;
            }
        }

        public void RemoveTasks(Window owner, TaskItem[] cItems)
        {
            // Null or empty input does nothing and shows no prompt.
            if (cItems == null || !cItems.Any())
                return;

            var res_id = 0;

            // The prompt lists each task on its own line after "- ", in a 500 by 400 box owned by
            // the given window.
            var result = WPFControls.CustomMessageBox.Show(
                $"{Properties.Resources.QuestionDeleteTasks}\r\n\r\n{String.Join("\r\n", cItems.Select(s=>$"- {s.TaskName}"))}", Title, 
                WPFControls.CustomMessageBoxButtons.YesNo, 
                WPFControls.CustomMessageBoxImage.Question, 
                WPFControls.CustomMessageBoxResult.Yes, 
                owner, 500, 400);

            if (result == WPFControls.CustomMessageBoxResult.Yes)
            {
                foreach (TaskItem item in cItems)
                {
                    // Looked up before removal; after the loop res_id is the view position of the
                    // last item in cItems as the view stood just before that removal.
                    res_id = TasksDataView.IndexOf(item);
                    OnRemoveTask(item.TaskName);

                    TableItems.Remove(item);
                }

                if (TableItems.Count > 0)
                {
                    // Clamped to the new end of the list: with five tasks and the one at index 4
                    // removed, four remain and Math.Min(4, 3) selects index 3.
                    SelectedTask = Math.Min(res_id, TableItems.Count - 1);
                }
            }
        }
        /// <summary>
        /// A new command is built on each read of this property; its parameter is cast to
        /// MainWindow and throws if it is some other object.
        /// </summary>
        public ICommand AddTaskCommand => new BaseCommand(wnd=>
            {
                var owner = (MainWindow)wnd;

                //Диалог
                EditTaskWnd editDialog = new EditTaskWnd();
                ButtonsHidder.CreateHidder(editDialog);

                EditTaskModelView editTaskModel = new EditTaskModelView();
                // The search for a free default name starts at the task count: with tasks named
                // "ASCII Export Schedule 2" and one other, it tries 2, finds it taken and settles
                // on 3.
                int taskId = UsedNames.Length;
                while (UsedNames.Contains($"ASCII Export Schedule {taskId}"))
                {
                    taskId++;
                }
                editTaskModel.MVTaskName = $"ASCII Export Schedule {taskId}";
                editTaskModel.NamesInUse(UsedNames);

                editDialog.Owner = owner;
                editDialog.ShowInTaskbar = false;
                editDialog.DataContext = editTaskModel;
                //Диалог
                if (editDialog.ShowDialog()??false)
                {
                    editTaskModel.ApplySettings();
                    OnAddTask(editTaskModel.Task);

                    // IndexOf returns -1 when no item in the view equals the new TaskItem, which
                    // leaves nothing selected.
                    SelectedTask = TasksDataView.IndexOf(new TaskItem(editTaskModel.Task));
                }
            });

        public ICommand EditTaskCommand => new BaseCommand(wnd =>
        {
            var i = SelectedTask;

            // The index is checked against TableItems.Count but used on the sorted view; both hold
            // the same items in different orders.
            if (i >= 0 && i < TableItems.Count)
            {
                EditTask(wnd as Window, (TaskItem)TasksDataView.GetItemAt(i));
            }
        });
        public ICommand RemoveTaskCommand => new BaseCommand(wnd=>
        {
                // Works from the selected-items list, not SelectedTask, so several rows can be
                // removed at once; the list is copied to an array before RemoveTasks runs.
                if (_tableTasksSelected != null && _tableTasksSelected.Any())
                {
                     RemoveTasks(wnd as Window, _tableTasksSelected.ToArray());
                }
            });

        public ICommand RunSchedulerCommand => new BaseCommand(()=>
            {
                try
                {
                    //Проверка на существующие консоли планировщика
                    var prcs = Process.GetProcessesByName("mmc");

                    // Only the lowercased title is compared, so the resource name must itself be
                    // lowercase to ever match; the second literal covers a Russian-language
                    // console title.
                    foreach (Process prc in prcs)
                    {
                        var title = prc.MainWindowTitle.ToLower();
                        if (title == Properties.Resources.SchedulerModelView__Task_Scheduler_Name_ || title == "планировщик заданий")
                        {
                            //Запуск предыдущего экземпляра
                            SetForegroundWindow(prc.MainWindowHandle);
                            // The first matching console is brought to the front and no new one is
                            // started.
                            return;
                        }
                    }

                    var si = new ProcessStartInfo
                    {
                        FileName = "taskschd.msc",
                        WindowStyle = ProcessWindowStyle.Normal
                    };

                    Process.Start(si);
                }
                catch (Exception e)
                {
                    // Errors while listing processes or starting the console are reported through
                    // Trace.Assert and not rethrown.
                    Trace.Assert(false, e.Message);
                }
            });

        /// <summary>
        /// Clicking the same column flips the direction, and a new column starts ascending: Name,
        /// Name, State gives Name ascending, Name descending, then State ascending. Only one sort
        /// description is kept at a time.
        /// </summary>
        public ICommand SortCommand => new BaseCommand(colName => 
            {
                try
                {
                    string sortBy = colName as string;
                    if (_sortColumn == sortBy)
                    {
                        _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    }
                    else
                    {
                        _sortColumn = sortBy;
                        _sortDirection = ListSortDirection.Ascending;
                    }
                    // The sort is changed on the current view; the fields set above carry it over
                    // to the next rebuilt view.
                    _collView.View.SortDescriptions.Clear();
                    _collView.View.SortDescriptions.Add(new SortDescription(_sortColumn, _sortDirection));
                }
                catch (Exception ex)
                {
                    Trace.Assert(false, ex.Message);
                }
            });

        /// <summary>
        /// Key name passed to RegHelpers for every stored window setting.
        /// </summary>
        public static string RegMain => "ASCII Export Scheduler";

        public int ASCIISched_Height
        {
            get
            {
                if (_ASCIISched_Height == null)
                {
                    // Starts at 373, which ReadRegistryDouble may replace with a stored value; the
                    // result is truncated to int and cached.
                    double h = 373;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_Height", ref h);
                    _ASCIISched_Height = (int)h;
                }

                return _ASCIISched_Height.Value;
            }

            // Only updates the cache; nothing is written to the registry until Dispose.
            set
            {
                _ASCIISched_Height = value;
            }
        }

        public int ASCIISched_Width
        {
            get
            {
                if (_ASCIISched_Width == null)
                {
                    double w = 624;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_Width", ref w);
                    _ASCIISched_Width = (int)w;
                }

                return _ASCIISched_Width.Value;
            }

            set
            {
                _ASCIISched_Width = value;
            }
        }

        public int ASCIISched_Top
        {
            get
            {
                // Top and Left are both loaded here because the on-screen check needs the point
                // (Left, Top). If no screen's working area contains it, for example after a
                // monitor is removed, only Top falls back to the primary-screen default; Left is
                // reset when its own getter runs.
                var defaultTopPos = (int)UIHelper.GetDefaultTopPosition(Screen.PrimaryScreen, ASCIISched_Height);
                if (_ASCIISched_Top == null)
                {
                    double top = defaultTopPos;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_Top", ref top);
                    _ASCIISched_Top = (int)top;
                }
                if (_ASCIISched_Left == null)
                {
                    double left = UIHelper.GetDefaultLeftPosition(Screen.PrimaryScreen, ASCIISched_Width);
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_Left", ref left);
                    _ASCIISched_Left = (int)left;
                }
                if (!Screen.AllScreens.Any(s => s.WorkingArea.Contains(_ASCIISched_Left.Value, _ASCIISched_Top.Value)))
                {
                    _ASCIISched_Top = defaultTopPos;
                }

                return _ASCIISched_Top.Value;
            }

            set
            {
                _ASCIISched_Top = value;
            }
        }

        public int ASCIISched_Left
        {
            get
            {
                // Mirror of ASCIISched_Top: loads both coordinates, and if the saved point lies on
                // no screen, resets only Left to the primary-screen default.
                var defaultLeftPos = (int)UIHelper.GetDefaultLeftPosition(Screen.PrimaryScreen, ASCIISched_Width);

                if (_ASCIISched_Top == null)
                {
                    double top = UIHelper.GetDefaultTopPosition(Screen.PrimaryScreen, ASCIISched_Height);
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_Top", ref top);
                    _ASCIISched_Top = (int)top;
                }
                if (_ASCIISched_Left == null)
                {
                    double left = defaultLeftPos;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_Left", ref left);
                    _ASCIISched_Left = (int)left;
                }
                if (!Screen.AllScreens.Any(s => s.WorkingArea.Contains(_ASCIISched_Left.Value, _ASCIISched_Top.Value)))
                {
                    _ASCIISched_Left = defaultLeftPos;
                }

                return _ASCIISched_Left.Value;
            }

            set
            {
                _ASCIISched_Left = value;
            }
        }

        public int ASCIISched_ColWName
        {
            get
            {
                if (_ASCIISched_ColWName == null)
                {
                    // Default width 200 for the name column unless the registry holds a value.
                    double w = 200;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_ColWName", ref w);
                    _ASCIISched_ColWName = (int)w;
                }

                return _ASCIISched_ColWName.Value;
            }

            set
            {
                _ASCIISched_ColWName = value;
            }
        }

        public int ASCIISched_ColWState
        {
            get
            {
                if (_ASCIISched_ColWState == null)
                {
                    // Default width 100 for the state column.
                    double w = 100;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_ColWState", ref w);
                    _ASCIISched_ColWState = (int)w;
                }

                return _ASCIISched_ColWState.Value;
            }

            set
            {
                _ASCIISched_ColWState = value;
            }
        }

        public int ASCIISched_ColWPath
        {
            get
            {
                if (_ASCIISched_ColWPath == null)
                {
                    // Default width 200 for the path column.
                    double w = 200;
                    RegHelpers.ReadRegistryDouble(RegMain, "ASCIISched_ColWPath", ref w);
                    _ASCIISched_ColWPath = (int)w;
                }

                return _ASCIISched_ColWPath.Value;
            }

            set
            {
                _ASCIISched_ColWPath = value;
            }
        }

        /// <summary>
        /// Writes all seven settings as strings. Reading each property first loads any value not
        /// yet read, and Top and Left go through their on-screen check. Write errors are swallowed,
        /// and _disposed is set either way, so a second call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed)
                return;

            try
            {
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_Height", ASCIISched_Height.ToString());
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_Width", ASCIISched_Width.ToString());
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_Top", ASCIISched_Top.ToString());
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_Left", ASCIISched_Left.ToString());
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_ColWName", ASCIISched_ColWName.ToString());
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_ColWState", ASCIISched_ColWState.ToString());
                RegHelpers.SaveRegistryString(RegMain, "ASCIISched_ColWPath", ASCIISched_ColWPath.ToString());
            }
            catch (Exception) { }
            _disposed = true;
        }
    }
}
