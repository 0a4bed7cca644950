/*
 * Backs the WPF dialog that edits one scheduled ASCII export task. The data path is TaskSettings
 * into view-model fields, then through the bound UI, and back into TaskSettings. The constructors
 * copy a TaskSettings into these fields (_init_controls), then build the checkable day, month,
 * day-number and week-ordinal selector lists (InitHelper). Those selectors keep the private
 * HashSets in step through PropertyChanged handlers. ApplySettings copies everything back. Symbols
 * are added through a long-lived BackgroundWorker that opens a COM symbol-selection dialog off the
 * UI thread, with two AutoResetEvents handing control back and forth. ApplyCommand and
 * CancelCommand run the save checks, and Dispose stops the worker and writes window geometry to
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ASCIIExportSchedulerDialogs.Misc;
using ASCIIExportSсhedulerLib;
using SimplesNet;
using System.Globalization;
using System.Windows;
using WPFControls;
using System.IO;
using Ex = ASCIIExportSchedulerDialogs.Properties;
using System.ComponentModel;
using System.Runtime.InteropServices;
using PortfDlgInterop;
using System.Diagnostics;
using System.Threading;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using ASCIIExportSchedulerDialogs.Models;
using System.Windows.Data;
using TaskSchedulerLib;
using System.Windows.Interop;
using eDaysOfWeek = TaskSchedulerLib.EnumTypes.TypeDays;

namespace ASCIIExportSchedulerDialogs.Windows
{
    /// <summary>
    /// View model for the edit-task window; it owns the symbol worker and its wait handles, so
    /// Dispose must be called for the worker to stop and the handles to be released.
    /// </summary>
    [ComVisible(false)]
    public class EditTaskModelView : BaseViewModel
    {
        /// <summary>
        /// Creates a blank task with an empty name, so PrevTaskName stays null and NamesInUse keeps
        /// every existing name as a conflict.
        /// </summary>
        public EditTaskModelView()
            : base(null)
        {
            Task = new TaskSettings("");
            _init_controls();
            InitHelper();

            InitSymbolWorker();
        }

        /// <summary>
        /// Edits an existing TaskSettings in place: the same object is stored in Task, and
        /// ApplySettings later overwrites its members.
        /// </summary>
        public EditTaskModelView(TaskSettings _editTask)
            : base(null)
        {
            // Remembered so NamesInUse can drop the task's own current key and saving under an
            // unchanged name is not reported as a duplicate.
            PrevTaskName = _editTask.TaskName;
            Task = _editTask;
            // ApplySettings calls Clear and UnionWith on these sets and WasChanged compares
            // against them, so each must be non-null before use.
            if (Task.DaysOfWeek == null)
            {
                Task.DaysOfWeek = new HashSet<eDaysOfWeek>();
            }
            if (Task.Months == null)
            {
                Task.Months = new HashSet<eMonths>();
            }
            if (Task.DaysOfMonth == null)
            {
                Task.DaysOfMonth = new HashSet<int>();
            }
            if (Task.WeeklyBasisDays == null)
            {
                Task.WeeklyBasisDays = new HashSet<eCountByWeeks>();
            }
            if (Task.DaysOfWeekForMonth == null)
            {
                Task.DaysOfWeekForMonth = new HashSet<eDaysOfWeek>();
            }
            // Order matters: _init_controls fills _months, _days and the other private sets from
            // Task first, so InitHelper then sees them non-empty and highlights the stored
            // selection instead of today's defaults.
            _init_controls();
            InitHelper();

            InitSymbolWorker();
        }

        /// <summary>
        /// Wires the worker so it runs for the whole life of the view model: each run shows the
        /// symbol dialog at most once, and its completion immediately starts the next run.
        /// </summary>
        private void InitSymbolWorker()
        {
            symbolsAddWorker.WorkerReportsProgress = true;
            symbolsAddWorker.WorkerSupportsCancellation = true;
            symbolsAddWorker.DoWork += AddSymbolBackgroundTask;
            // Runs when AddSymbolBackgroundTask returns; until Dispose sets _disposed the worker
            // is restarted so it is ready to wait for the next Add Symbol click.
            symbolsAddWorker.RunWorkerCompleted += (sender, args) =>
            {
                if (!_disposed) symbolsAddWorker.RunWorkerAsync();
                else
                {
                    // the worker has ended for good: its wait handles go with it
                    symbolWorkerEventShowDlg.Dispose();
                    symbolWorkerEventReadSymbols.Dispose();
                }
            };
            symbolsAddWorker.ProgressChanged += addSymbolsProgress;
            // First run; it blocks on symbolWorkerEventShowDlg until AddSymbolCommand or Dispose
            // signals it.
            symbolsAddWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Copies every TaskSettings value into the bindable properties and private sets, and fills
        /// missing field lists with defaults. It is called only from the constructors, before
        /// InitHelper.
        /// </summary>
        private void _init_controls()
        {
            MVTaskName = Task.TaskName;
            TableSymbols = new SymbolListItems();
            if (Task.Instruments != null && Task.Instruments.Count > 0)
            {
                List<SymbolItem> _symbols = new List<SymbolItem>();
                foreach (InstrumentForExport inst in Task.Instruments)
                {
                    _symbols.Add(new SymbolItem(inst));

                }
                // AddSymbolRange marks the list as changed, so the flag is reset right after;
                // otherwise WasChanged would report loaded symbols as an edit.
                AddSymbolRange(_symbols);
                symbolListWasChanged = false;
                // Only called when instruments exist; with none, _lastExport keeps its MinValue
                // initializer and ShowLastTaskRun stays false.
                updateLastTimeRun();
            }
            IsEnabled = Task.IsEnabled;
            SelectedTrigger = (int)Task.PeriodType;
            RecurEvery = Task.RecurEvery;
            SavePath = Task.SaveASCIIPath;
            SelectedTimeZone = (int)Task.TimeZone;
            ExportMilliseconds = Task.ExportMilliseconds;
            ExportSymbol = Task.ExportSymbol;
            ExportDescription = Task.ExportDescription;
            ExportFromTime = Task.ExportFrom;
            DynamicFromTime = Task.DynamicFromTime;
            SyncAcrossTimeZones = Task.SynchronizeTimeZones;
            StartTime = Task.FirstRun;
            SelectedDayOption = (int)Task.MonthDaysOption;
            // UnionWith adds to the fresh empty field sets, so after this they hold exactly the
            // task's stored selections.
            _months.UnionWith(Task.Months);
            _weeklyBasisDays.UnionWith(Task.WeeklyBasisDays);
            _daysOfWeek.UnionWith(Task.DaysOfWeek);
            _days.UnionWith(Task.DaysOfMonth);
            AppendDataSameFile = Task.AppendDataSameFile;

            // A missing field list gets a default; minute and day bars start from the shorter
            // defaultBarFields, not from their full lists.
            if (Task.FieldsTick == null)
            {
                Task.FieldsTick = new List<DataFields>(defaultTickDataFields);
            }
            if (Task.FieldsMinute == null)
            {
                Task.FieldsMinute = new List<DataFields>(defaultBarFields);
            }
            if (Task.FieldsDay == null)
            {
                Task.FieldsDay = new List<DataFields>(defaultBarFields);
            }

            // Each collection lists the stored fields checked, then the rest of that bar type's
            // full default list unchecked. For minute bars with the defaultBarFields default, the
            // seven bar fields come first, checked, followed by UpVolume, DownVolume, UpTicks,
            // DownTicks and TotalTicks unchecked.
            TickFieldsColl = _init_additionalFields(Task.FieldsTick, defaultTickDataFields);
            MinuteFieldsColl = _init_additionalFields(Task.FieldsMinute, defaultMinuteDataFields);
            DayFieldsColl = _init_additionalFields(Task.FieldsDay, defaultDayDataFields);
        }

        /// <summary>
        /// Builds the checkbox list: every entry of source, in its order, as checked, then each
        /// defaultColl entry not in source as unchecked. Example: source [DateTime, Ask] with the
        /// tick defaults gives DateTime✓, Ask✓, Symbol✗, Bid✗. A field present in source but absent
        /// from defaultColl still appears, checked.
        /// </summary>
        private List<AdditionalFields> _init_additionalFields(List<DataFields> source, DataFields[] defaultColl)
        {
            var _ret = new List<AdditionalFields>();
            foreach (var f in source) _ret.Add(new AdditionalFields(f, true));
            foreach (var f in defaultColl)
            {
                if (!source.Contains(f)) _ret.Add(new AdditionalFields(f, false));
            }
            return _ret;
        }

        /// <summary>
        /// Writes the edited values back into the same Task object. Nothing in this class calls it
        /// on save; ApplyCommand only sets DialogResult, so the caller must call this to persist
        /// the edits.
        /// </summary>
        public void ApplySettings()
        {
            Task.IsEnabled = IsEnabled;
            Task.TaskName = MVTaskName;
            // A fresh InstrumentForExport is built for each table row, carrying the row's field
            // bitmask and LastExport date.
            Task.Instruments = new List<InstrumentForExport>(_from_table_symbols());
            Task.PeriodType = (TaskPeriodTypes)SelectedTrigger;
            Task.RecurEvery = RecurEvery;
            Task.SaveASCIIPath = SavePath;
            Task.TimeZone = (TimeZoneTypes)SelectedTimeZone;
            Task.ExportMilliseconds = ExportMilliseconds;
            Task.ExportSymbol = ExportSymbol;
            Task.ExportDescription = ExportDescription;
            // A cleared or never-set date becomes DateTime.MinValue.
            Task.ExportFrom = ExportFromTime.HasValue ? ExportFromTime.Value : DateTime.MinValue;
            Task.DynamicFromTime = DynamicFromTime;
            Task.SynchronizeTimeZones = SyncAcrossTimeZones;
            Task.FirstRun = StartTime.HasValue ? StartTime.Value : DateTime.MinValue;
            Task.MonthDaysOption = (eMonthlyDaysOption)SelectedDayOption;
            Task.Months.Clear();
            Task.Months.UnionWith(_months);
            Task.WeeklyBasisDays.Clear();
            Task.WeeklyBasisDays.UnionWith(_weeklyBasisDays);
            // The one _daysOfWeek set is written to both the month weekday list and the weekly day
            // list, because the weekly and monthly-by-weekday views edit the same set.
            Task.DaysOfWeekForMonth.Clear();
            Task.DaysOfWeekForMonth.UnionWith(_daysOfWeek);
            Task.DaysOfWeek.Clear();
            Task.DaysOfWeek.UnionWith(_daysOfWeek);
            Task.DaysOfMonth.Clear();
            Task.DaysOfMonth.UnionWith(_days);
            Task.AppendDataSameFile = AppendDataSameFile;

            // Only checked fields are stored, in their current list order; WasChanged compares
            // these lists with SequenceEqual, so order counts.
            Task.FieldsTick = TickFieldsColl.FindAll(_ => _.Checked).Select(_ => _.Field).ToList();
            Task.FieldsMinute = MinuteFieldsColl.FindAll(_ => _.Checked).Select(_ => _.Field).ToList();
            Task.FieldsDay = DayFieldsColl.FindAll(_ => _.Checked).Select(_ => _.Field).ToList();
        }

        #region Helpers

        /// <summary>
        /// Builds the four selector collections (weekdays, week ordinals, months, day numbers).
        /// Each item starts selected if it matches today's date. If the matching private set
        /// already has entries, those decide the selection. Otherwise today's default is pushed
        /// into the set, so a new task starts with today chosen. After that, every item's
        /// PropertyChanged resyncs the whole set.
        /// </summary>
        private void InitHelper()
        {
            List<Models.DaySelectNotify> daysSelectColl = new List<Models.DaySelectNotify>();
            Models.DaySelectNotify daysSelect;

            //Заполняем соблюдаемые дни
            foreach (TypeDays item in Enum.GetValues(typeof(TypeDays)))
            {
                // The second argument preselects the weekday that matches DateTime.Now.
                daysSelect = new Models.DaySelectNotify(item, item == Models.DaySelectNotify.GetTypeDaysByDayOfWeek(DateTime.Now.DayOfWeek));
                daysSelectColl.Add(daysSelect);
            }
            DaysSelect = daysSelectColl;

            //Подсвечиваем выбранные дни недели
            if (_daysOfWeek != null && _daysOfWeek.Any())
            {
                // The stored set wins: an item is selected exactly when its day is in _daysOfWeek,
                // which overrides today's preselection.
                foreach (var item in DaysSelect)
                {
                    item.IsSelect = _daysOfWeek.Contains(item.TypeDays);
                }
            }
            else
            {
                // Empty set: the today-based selection is copied into _daysOfWeek, so it ends up
                // holding one day.
                foreach (var item in DaysSelect)
                {
                    _update_day_of_week(item.TypeDays, item.IsSelect);
                }
            }
            //и обновляем DayOfWeek
            foreach (var item in DaysSelect)
            {
                (item as SimplesNet.Notify).PropertyChanged += DaySelect_PropertyChanged;
            }



            List<Models.DaysOnWeekSelectNotify> daysOnWeekSelectColl = new List<Models.DaysOnWeekSelectNotify>();
            Models.DaysOnWeekSelectNotify daysOnWeekSelect;

            //Заполняем соблюдаемые дни недели
            foreach (TypeDaysOnWeek item in Enum.GetValues(typeof(TypeDaysOnWeek)))
            {
                if (item != TypeDaysOnWeek.None)
                {
                    // Ordinals are preselected by the week index of today's date within its month;
                    // None is skipped here so it can be appended last.
                    daysOnWeekSelect = new Models.DaysOnWeekSelectNotify(item, item == Models.DaysOnWeekSelectNotify.GetTypeDaysOnWeekByIndex(Models.DaysOnWeekSelectNotify.GetDaysOnWeekIndexByDate(DateTime.Now)));
                    daysOnWeekSelectColl.Add(daysOnWeekSelect);
                }
            }
            // None is always added last and never preselected; the adapter maps it to
            // eCountByWeeks.Last.
            daysOnWeekSelect = new Models.DaysOnWeekSelectNotify(TypeDaysOnWeek.None, false);
            daysOnWeekSelectColl.Add(daysOnWeekSelect);

            DaysOnWeekSelect = daysOnWeekSelectColl;

            // SingleOrDefault on an adapter value not in the dictionary yields the default key, so
            // every selector value needs an adapter entry for this lookup to be meaningful.
            if (_weeklyBasisDays != null && _weeklyBasisDays.Any())
            {
                foreach (var item in DaysOnWeekSelect)
                {
                    // Looks up the eCountByWeeks key whose adapter value is this item's
                    // TypeDaysOnWeek, and selects the item if that key is stored.
                    item.IsSelect = _weeklyBasisDays.Contains(WeeklyBasisDaysAdapter.SingleOrDefault(ma => ma.Value == item.TypeDaysOnWeek).Key);
                }
            }
            else
            {
                foreach (var item in DaysOnWeekSelect)
                {
                    // Seeds _weeklyBasisDays from the today-based preselection when the task had
                    // none stored.
                    _update_weeklyBasisDays(WeeklyBasisDaysAdapter.SingleOrDefault(ma => ma.Value == item.TypeDaysOnWeek).Key, item.IsSelect);
                }
            }
            foreach (var item in DaysOnWeekSelect)
            {
                (item as SimplesNet.Notify).PropertyChanged += DaysOnWeekSelect_PropertyChanged;
            }



            //Заполняем соблюдаемые месяцы
            List<Models.MonthSelectNotify> monthSelectColl = new List<Models.MonthSelectNotify>();
            Models.MonthSelectNotify monthSelect;

            foreach (TypeMonth item in Enum.GetValues(typeof(TypeMonth)))
            {
                // Only the current month is preselected.
                monthSelect = new Models.MonthSelectNotify(item, item == Models.MonthSelectNotify.GetTypeMonthByMonth(DateTime.Now.Month));
                monthSelectColl.Add(monthSelect);
            }

            MonthSelect = monthSelectColl;

            //Подсвечиваем выбранные месяца
            if (_months != null && _months.Any())
            {
                // Same rule as for weekdays: stored months, mapped through MonthAdapter, replace
                // today's preselection.
                foreach (var item in MonthSelect)
                {
                    item.IsSelect = _months.Contains(MonthAdapter.SingleOrDefault(ma => ma.Value == item.TypeMonth).Key);
                }
            }
            else
            {
                foreach (var item in MonthSelect)
                {
                    _update_months(MonthAdapter.SingleOrDefault(ma => ma.Value == item.TypeMonth).Key, item.IsSelect);
                }
            }
            //и обновляем месяца
            foreach (var item in MonthSelect)
            {
                (item as SimplesNet.Notify).PropertyChanged += MonthSelect_PropertyChanged;
            }


            //Заполняем соблюдаемые номера дней
            List<Models.DayNumSelectNotify> daysNumSelectColl = new List<Models.DayNumSelectNotify>();
            Models.DayNumSelectNotify daysNumSelect;
            foreach (TypeDaysNum item in Enum.GetValues(typeof(TypeDaysNum)))
            {
                if (item != TypeDaysNum.None)
                {
                    // Day numbers are preselected by DateTime.Now.Day; None, mapped to
                    // LastDayIdent (-1), is appended after the loop.
                    daysNumSelect = new Models.DayNumSelectNotify(item, item == Models.DayNumSelectNotify.GetTypeDaysNumByDay(DateTime.Now.Day));
                    daysNumSelectColl.Add(daysNumSelect);
                }
            }
            daysNumSelect = new Models.DayNumSelectNotify(TypeDaysNum.None, false);
            daysNumSelectColl.Add(daysNumSelect);

            DaysNumSelect = daysNumSelectColl;

            // Stored day numbers, including -1 for None, decide which items are selected.
            if (_days != null && _days.Any())
            {
                foreach (var item in DaysNumSelect)
                {
                    // Reverse lookup through DaysAdapter: the int key whose TypeDaysNum equals
                    // this item.
                    item.IsSelect = _days.Contains(DaysAdapter.SingleOrDefault(ma => ma.Value == item.TypeDaysNum).Key);
                }
            }
            else
            {
                foreach (var item in DaysNumSelect)
                {
                    _update_days(DaysAdapter.SingleOrDefault(ma => ma.Value == item.TypeDaysNum).Key, item.IsSelect);
                }
            }
            foreach (var item in DaysNumSelect)
            {
                (item as SimplesNet.Notify).PropertyChanged += DaysNumSelect_PropertyChanged;
            }
        }

        /// <summary>
        /// Any property change on any weekday item resyncs all items into _daysOfWeek;
        /// _update_day_of_week returns early for items already in step, so the full pass is cheap.
        /// </summary>
        private void DaySelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var item in DaysSelect)
            {
                _update_day_of_week(item.TypeDays, item.IsSelect);
            }
        }

        /// <summary>
        /// Resyncs _months from every month item's selection through MonthAdapter.
        /// </summary>
        private void MonthSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var item in MonthSelect)
            {
                _update_months(MonthAdapter.SingleOrDefault(ma => ma.Value == item.TypeMonth).Key, item.IsSelect);
            }
        }

        /// <summary>
        /// Resyncs _days from every day-number item, with None stored as -1.
        /// </summary>
        private void DaysNumSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var item in DaysNumSelect)
            {
                _update_days(DaysAdapter.SingleOrDefault(ma => ma.Value == item.TypeDaysNum).Key, item.IsSelect);
            }
        }

        /// <summary>
        /// Resyncs _weeklyBasisDays, with the None item stored as eCountByWeeks.Last.
        /// </summary>
        private void DaysOnWeekSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var item in DaysOnWeekSelect)
            {
                _update_weeklyBasisDays(WeeklyBasisDaysAdapter.SingleOrDefault(ma => ma.Value == item.TypeDaysOnWeek).Key, item.IsSelect);
            }
        }

        #endregion

        #region UIProps

        public TaskSettings Task { get; private set; }

        #region TypeScheduler

        /// <summary>
        /// Maps SelectedTrigger positions 0 to 3 to Daily, Days, Weeks and Monthly; any other index
        /// reads as Daily, and the setter writes 0 for any unlisted value.
        /// </summary>
        public TypeScheduler TypeScheduler
        {
            get
            {
                switch (SelectedTrigger)
                {
                    case 0:
                        return TypeScheduler.Daily;
                    case 1:
                        return TypeScheduler.Days;
                    case 2:
                        return TypeScheduler.Weeks;
                    case 3:
                        return TypeScheduler.Monthly;
                    default:
                        return TypeScheduler.Daily;
                }
            }
            set
            {
                switch (value)
                {
                    case TypeScheduler.Daily:
                        SelectedTrigger = 0;
                        break;
                    case TypeScheduler.Days:
                        SelectedTrigger = 1;
                        break;
                    case TypeScheduler.Weeks:
                        SelectedTrigger = 2;
                        break;
                    case TypeScheduler.Monthly:
                        SelectedTrigger = 3;
                        break;
                    default:
                        SelectedTrigger = 0;
                        break;
                }
                // The SelectedTrigger setter already notifies for itself; this adds the
                // notification for the derived property.
                OnPropertyChanged(() => TypeScheduler);
            }
        }
        #endregion

        #region TypeMonthScheduler

        /// <summary>
        /// Two-way view of SelectedDayOption: 0 is Days (day numbers), 1 is DaysOnWeek, and any
        /// other index reads as Days.
        /// </summary>
        public TypeMonthScheduler TypeMonthScheduler
        {
            get
            {
                switch (SelectedDayOption)
                {
                    case 0:
                        return TypeMonthScheduler.Days;
                    case 1:
                        return TypeMonthScheduler.DaysOnWeek;
                    default:
                        return TypeMonthScheduler.Days;
                }
            }
            set
            {
                switch (value)
                {
                    case TypeMonthScheduler.Days:
                        SelectedDayOption = 0;
                        break;
                    case TypeMonthScheduler.DaysOnWeek:
                        SelectedDayOption = 1;
                        break;
                    default:
                        SelectedDayOption = 0;
                        break;
                }
                OnPropertyChanged(() => TypeMonthScheduler);
            }
        }

        #endregion

        #region External Helpers

        private IEnumerable<IDaySelect> _daysSelect;
        public IEnumerable<IDaySelect> DaysSelect
        {
            get { return _daysSelect; }
            set
            {
                _daysSelect = value;
                OnPropertyChanged(() => DaysSelect);
            }
        }

        private IEnumerable<IMonthSelect> _monthSelect;
        public IEnumerable<IMonthSelect> MonthSelect
        {
            get { return _monthSelect; }
            set
            {
                _monthSelect = value;
                OnPropertyChanged(() => MonthSelect);
            }
        }

        private IEnumerable<IDayNumSelect> _daysNumSelect;
        public IEnumerable<IDayNumSelect> DaysNumSelect
        {
            get { return _daysNumSelect; }
            set
            {
                _daysNumSelect = value;
                OnPropertyChanged(() => DaysNumSelect);
            }
        }

        private IEnumerable<IDaysOnWeekSelect> _daysOnWeekSelect;
        public IEnumerable<IDaysOnWeekSelect> DaysOnWeekSelect
        {
            get { return _daysOnWeekSelect; }
            set
            {
                _daysOnWeekSelect = value;
                OnPropertyChanged(() => DaysOnWeekSelect);
            }
        }

        #endregion

        /// <summary>
        /// Set from outside; it feeds IsSavePossibly, so both are notified together.
        /// </summary>
        private bool _isSettingsValidate = true;
        public bool IsSettingsValidate
        {
            get { return _isSettingsValidate; }
            set
            {
                _isSettingsValidate = value;
                OnPropertyChanged(() => IsSettingsValidate);
                OnPropertyChanged(() => IsSavePossibly);
            }
        }

        /// <summary>
        /// Also the CanExecute of ApplyCommand: true only while settings are valid and the symbol
        /// table has at least one row.
        /// </summary>
        public bool IsSavePossibly
        {
            get
            {
                return IsSettingsValidate
                    && !CannotSave_CheckInstruments();
            }
        }

        /// <summary>
        /// Recomputed from _taskName each time; the MVTaskName setter raises its change notice.
        /// </summary>
        public string MVTitle { get { return Ex.Resources.EditTaskModelView_MVTitle_Edit_Task_ + _taskName; } }

        private string _taskName;
        public string MVTaskName
        {
            get { return _taskName; }
            set
            {
                _taskName = value;
                OnPropertyChanged(() => MVTitle);
                OnPropertyChanged(() => MVTaskName);
            }
        }

        /// <summary>
        /// Only set by the editing constructor, so it is null for a new task.
        /// </summary>
        private string m_old_task_name;
        public string PrevTaskName
        {
            get
            {
                return m_old_task_name;
            }
            private set
            {
                m_old_task_name = value;
            }
        }

        /// <summary>
        /// Recreated by every TableSymbols assignment, so SymbolsDataView and SortCommand always
        /// use the view of the current table.
        /// </summary>
        private CollectionViewSource _collView;
        public ListCollectionView SymbolsDataView
        {
            get
            {
                return (ListCollectionView)_collView.View;
            }
        }

        /// <summary>
        /// Assigning a new table replaces the collection view, which drops any sort set by
        /// SortCommand; no change notice is raised here.
        /// </summary>
        private SymbolListItems _table_symbols;
        public SymbolListItems TableSymbols
        {
            get
            {
                return _table_symbols;
            }
            set
            {
                _table_symbols = value;
                _collView = new CollectionViewSource();
                _collView.Source = _table_symbols;
            }
        }

        /// <summary>
        /// Holds the grid's current selection; the field-flag properties and RemoveSymbolCommand
        /// act on its contents.
        /// </summary>
        public SymbolListItems _tableSymbolsSelected = new SymbolListItems();
        public System.Collections.IList TableSymbolsSelected
        {
            // Setting copies the given items into the existing list rather than replacing it, then
            // refreshes every property that depends on the selection.
            get { return _tableSymbolsSelected; }
            set
            {
                _tableSymbolsSelected.Clear();
                if (value != null)
                {
                    foreach (var item in value)
                    {
                        _tableSymbolsSelected.Add(item as SymbolItem);
                    }
                }
                OnPropertyChanged(() => TableSymbolsSelected);
                OnPropertyChanged(() => FieldsEnabled);
                OnPropertyChanged(() => IsAskTick);
                OnPropertyChanged(() => IsAskMin);
                OnPropertyChanged(() => IsAskDay);
                OnPropertyChanged(() => IsBidTick);
                OnPropertyChanged(() => IsBidMin);
                OnPropertyChanged(() => IsBidDay);
                OnPropertyChanged(() => IsTradeTick);
                OnPropertyChanged(() => IsTradeMin);
                OnPropertyChanged(() => IsTradeDay);
                OnPropertyChanged(() => IsSelectAllEnable);
                OnPropertyChanged(() => TickFieldsShow);
                OnPropertyChanged(() => MinuteFieldsShow);
                OnPropertyChanged(() => DayFieldsShow);
            }
        }

        /// <summary>
        /// True when there are rows and not all of them are selected.
        /// </summary>
        public bool IsSelectAllEnable
        {
            get
            {
                return TableSymbols != null && TableSymbols.Count > 0 && TableSymbols.Count != TableSymbolsSelected.Count;
            }
        }

        private int _selected_symbol;
        public int SelectedSymbolIndex
        {
            get
            {
                return _selected_symbol;
            }
            set
            {
                _selected_symbol = value;
                OnPropertyChanged(() => SelectedSymbolIndex);
            }
        }

        /// <summary>
        /// Upper limit for StartTime and ExportFromTime; later values are refused by their setters.
        /// </summary>
        public DateTime MaxDate { get { return new DateTime(9998, 12, 30, 23, 59, 59); } }

        #region SelectSettings

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Tri-state checkbox over bit 1 of each selected symbol's Fields: true or false when all
        /// selected rows agree, null when mixed, false when nothing is selected. Bits 2 and 4 back
        /// the minute and day ask flags, 16, 32 and 64 the bid flags, and 256, 512 and 1024 the
        /// trade flags.
        /// </summary>
        public bool? IsAskTick
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                // Distinct reduces the per-row flags to one or two values; one value means all
                // rows agree.
                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 1) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                // Rows lacking the bit get it when value is true; for false or null, rows having
                // it lose it.
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 1) == 0)
                    {
                        item.Fields |= 1;
                    }
                    else if ((item.Fields & 1) > 0)
                    {
                        item.Fields &= ~1;
                    }
                }
                // Marks the table as edited so WasChanged reports it even when the row count is
                // unchanged.
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsAskTick);
                OnPropertyChanged(() => TickFieldsShow);
            }
        }

        public bool? IsAskMin
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 2) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 2) == 0)
                    {
                        item.Fields |= 2;
                    }
                    else if ((item.Fields & 2) > 0)
                    {
                        item.Fields &= ~2;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsAskMin);
                OnPropertyChanged(() => MinuteFieldsShow);
            }
        }

        public bool? IsAskDay
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 4) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 4) == 0)
                    {
                        item.Fields |= 4;
                    }
                    else if ((item.Fields & 4) > 0)
                    {
                        item.Fields &= ~4;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsAskDay);
                OnPropertyChanged(() => DayFieldsShow);
            }
        }

        public bool? IsBidTick
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 16) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 16) == 0)
                    {
                        item.Fields |= 16;
                    }
                    else if ((item.Fields & 16) > 0)
                    {
                        item.Fields &= ~16;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsBidTick);
                OnPropertyChanged(() => TickFieldsShow);
            }
        }

        public bool? IsBidMin
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 32) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 32) == 0)
                    {
                        item.Fields |= 32;
                    }
                    else if ((item.Fields & 32) > 0)
                    {
                        item.Fields &= ~32;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsBidMin);
                OnPropertyChanged(() => MinuteFieldsShow);
            }
        }

        public bool? IsBidDay
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 64) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 64) == 0)
                    {
                        item.Fields |= 64;
                    }
                    else if ((item.Fields & 64) > 0)
                    {
                        item.Fields &= ~64;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsBidDay);
                OnPropertyChanged(() => DayFieldsShow);
            }
        }

        public bool? IsTradeTick
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 256) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 256) == 0)
                    {
                        item.Fields |= 256;
                    }
                    else if ((item.Fields & 256) > 0)
                    {
                        item.Fields &= ~256;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsTradeTick);
                OnPropertyChanged(() => TickFieldsShow);
            }
        }

        public bool? IsTradeMin
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 512) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 512) == 0)
                    {
                        item.Fields |= 512;
                    }
                    else if ((item.Fields & 512) > 0)
                    {
                        item.Fields &= ~512;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsTradeMin);
                OnPropertyChanged(() => MinuteFieldsShow);
            }
        }

        public bool? IsTradeDay
        {
            get
            {
                if (!_tableSymbolsSelected.Any()) return false;

                var listForCalc = _tableSymbolsSelected.Select(s => (s.Fields & 1024) > 0).Distinct();
                return listForCalc.Count() <= 1 ? listForCalc.First() : (bool?)null;
            }
            set
            {
                foreach (var item in _tableSymbolsSelected)
                {
                    if (value != null && value.Value && (item.Fields & 1024) == 0)
                    {
                        item.Fields |= 1024;
                    }
                    else if ((item.Fields & 1024) > 0)
                    {
                        item.Fields &= ~1024;
                    }
                }
                symbolListWasChanged = true;
                OnPropertyChanged(() => IsTradeDay);
                OnPropertyChanged(() => DayFieldsShow);
            }
        }

        #endregion

        /// <summary>
        /// Full field list offered for tick data; _init_additionalFields uses it to append
        /// unchecked options, and it seeds FieldsTick when the task has none.
        /// </summary>
        static DataFields[] defaultTickDataFields = new DataFields[]
        {
            DataFields.DateTime,
            DataFields.Symbol,
            DataFields.Ask,
            DataFields.Bid,
        };

        static DataFields[] defaultMinuteDataFields = new DataFields[]
        {
            DataFields.DateTime,
            DataFields.Symbol,
            DataFields.Open,
            DataFields.High,
            DataFields.Low,
            DataFields.Close,
            DataFields.UpVolume,
            DataFields.DownVolume,
            DataFields.Volume,
            DataFields.UpTicks,
            DataFields.DownTicks,
            DataFields.TotalTicks
        };

        static DataFields[] defaultDayDataFields = new DataFields[]
        {
            DataFields.DateTime,
            DataFields.Symbol,
            DataFields.Open,
            DataFields.High,
            DataFields.Low,
            DataFields.Close,
            DataFields.UpVolume,
            DataFields.DownVolume,
            DataFields.Volume,
            DataFields.UpTicks,
            DataFields.DownTicks,
            DataFields.TotalTicks,
            DataFields.OpenInterest
        };

        /// <summary>
        /// Default checked set for new minute and day field lists; not used to build the option
        /// lists.
        /// </summary>
        static DataFields[] defaultBarFields = new DataFields[]
        {
            DataFields.DateTime,
            DataFields.Symbol,
            DataFields.Open,
            DataFields.High,
            DataFields.Low,
            DataFields.Close,
            DataFields.Volume,
        };

        /// <summary>
        /// Day-number key meaning the None item, stored in _days and DaysOfMonth as -1.
        /// </summary>
        static public int LastDayIdent = -1;

        public List<AdditionalFields> TickFieldsColl { get; set; }

        public List<AdditionalFields> MinuteFieldsColl { get; set; }

        public List<AdditionalFields> DayFieldsColl { get; set; }

        /// <summary>
        /// Shows the tick field list when any selected row has any tick bit; a mixed (null) flag
        /// counts as set.
        /// </summary>
        public bool TickFieldsShow { get { return IsAskTick != false || IsBidTick != false || IsTradeTick != false; } }

        public bool MinuteFieldsShow { get { return IsAskMin != false || IsBidMin != false || IsTradeMin != false; } }

        public bool DayFieldsShow { get { return IsAskDay != false || IsBidDay != false || IsTradeDay != false; } }

        /// <summary>
        /// Set by any symbol add, remove or flag edit; WasChanged uses it because a flag edit
        /// leaves the row count unchanged.
        /// </summary>
        bool symbolListWasChanged;

        /// <summary>
        /// Appends items the table does not already Contains. When the input is non-empty the first
        /// row is selected and the list is marked changed, even if every item was a duplicate.
        /// </summary>
        public void AddSymbolRange(IList<SymbolItem> items)
        {
            foreach (var item in items)
            {
                if (!_table_symbols.Contains(item))
                {
                    _table_symbols.Add(item);
                }
            }
            if (items.Count > 0)
            {
                symbolListWasChanged = true;
                SelectedSymbolIndex = 0;
            }
            symbols_changed();
        }

        /// <summary>
        /// Removes the given rows, then selects the row at the old position of the last removed
        /// item, clamped to the new end. Example: with 5 rows, removing the item at index 4 leaves
        /// 4 rows, and Math.Min(4, 3) selects index 3.
        /// </summary>
        public void RemoveSymbolRange(IList<SymbolItem> items)
        {
            if (items.Count == 0) return;
            symbolListWasChanged = true;
            // A copy is iterated because items may be _tableSymbolsSelected itself, which the grid
            // can change while rows are removed.
            var l = new List<SymbolItem>();
            l.AddRange(items);
            var index = 0;
            foreach (var item in l)
            {
                index = _table_symbols.IndexOf(item);
                _table_symbols.Remove(item);
            }
            if (_table_symbols.Count > 0)
            {
                SelectedSymbolIndex = Math.Min(index, _table_symbols.Count - 1);
            }
            symbols_changed();

            // Removing the last row makes IsSavePossibly false, which disables ApplyCommand.
            OnPropertyChanged(() => IsSavePossibly);
        }

        /// <summary>
        /// Only notifies TableSymbols; the symbol list is modified in place, not replaced.
        /// </summary>
        void symbols_changed()
        {
            OnPropertyChanged(() => TableSymbols);
        }

        /// <summary>
        /// Converts each table row into a new InstrumentForExport with its name, feed, exchange,
        /// category, field bits and LastExport.
        /// </summary>
        IList<InstrumentForExport> _from_table_symbols()
        {
            var _to = new List<InstrumentForExport>();
            foreach (SymbolItem symb in TableSymbols)
            {
                _to.Add(new InstrumentForExport(symb.SymbolName, symb.SymbolDataFeed, symb.SymbolExchange, symb.CategoryEx,
                    symb.Fields, symb.LastExport));
            }
            return _to;
        }

        public bool FieldsEnabled
        {
            get
            {
                return _tableSymbolsSelected.Any();
            }
        }

        public TaskPeriodTypes _selected_trigger;
        public bool _sync_timezones;
        public DateTime? _first_run;

        /// <summary>
        /// Stores the trigger as a TaskPeriodTypes and shows the matching settings panel; each
        /// Visible setter, when given true, also switches the other panels off.
        /// </summary>
        public int SelectedTrigger
        {
            get { return (int)_selected_trigger; }
            set
            {
                _selected_trigger = (TaskPeriodTypes)value;
                switch (_selected_trigger)
                {
                    // OneTime shows no panel; setting these to false only raises notifications,
                    // and each getter then reads false from _selected_trigger.
                    case TaskPeriodTypes.OneTime:
                        DaysVisible = WeeksVisible = MonthsVisible = false;
                        break;
                    case TaskPeriodTypes.Days:
                        DaysVisible = true;
                        break;
                    case TaskPeriodTypes.Weeks:
                        WeeksVisible = true;
                        break;
                    case TaskPeriodTypes.Months:
                        MonthsVisible = true;
                        break;
                }
                OnPropertyChanged(() => SelectedTrigger);
            }
        }

        public bool SyncAcrossTimeZones
        {
            get { return _sync_timezones; }
            set
            {
                _sync_timezones = value;
                OnPropertyChanged(() => SyncAcrossTimeZones);
            }
        }

        /// <summary>
        /// Null or dates after MaxDate are ignored, but the notice still fires so the bound picker
        /// reloads the kept value.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _first_run; }
            set
            {
                if (value != null && value.Value <= MaxDate)
                {
                    _first_run = value;
                }
                OnPropertyChanged(() => StartTime);
            }
        }

        int _recur_every;
        public int RecurEvery
        {
            get { return _recur_every; }
            set
            {
                _recur_every = value;
                OnPropertyChanged(() => RecurEvery);
            }
        }

        //Daily        

        #region DaySettings

        public bool DaysVisible
        {
            // Derived from _selected_trigger. Setting it true switches the trigger to Days;
            // setting false only notifies.
            get { return _selected_trigger == TaskPeriodTypes.Days; }
            set
            {
                if (value == true)
                {
                    WeeksVisible = false;
                    MonthsVisible = false;
                    _selected_trigger = TaskPeriodTypes.Days;
                }
                OnPropertyChanged(() => DaysVisible);
            }
        }


        #endregion


        //Weekly

        #region WeekSettings

        public bool WeeksVisible
        {
            // Derived like DaysVisible; true switches the trigger to Weeks.
            get { return _selected_trigger == TaskPeriodTypes.Weeks; }
            set
            {
                if (value == true)
                {
                    DaysVisible = false;
                    MonthsVisible = false;
                    _selected_trigger = TaskPeriodTypes.Weeks;
                }
                OnPropertyChanged(() => WeeksVisible);
            }
        }

        /// <summary>
        /// Adds or removes one day so the set matches propVal; returns false when it already did.
        /// </summary>
        bool _update_day_of_week(eDaysOfWeek day, bool propVal)
        {
            if (_daysOfWeek.Contains(day) == propVal) return false;
            if (propVal) _daysOfWeek.Add(day);
            if (!propVal) _daysOfWeek.Remove(day);
            return true;
        }
        /// <summary>
        /// Shared by the weekly schedule and by the monthly schedule in its by-weekday mode.
        /// </summary>
        HashSet<eDaysOfWeek> _daysOfWeek = new HashSet<eDaysOfWeek>();

        #endregion

        //Monthly

        #region MonthSettings

        public bool MonthsVisible
        {
            // Derived like DaysVisible; true switches the trigger to Months.
            get { return _selected_trigger == TaskPeriodTypes.Months; }
            set
            {
                if (value == true)
                {
                    DaysVisible = false;
                    WeeksVisible = false;
                    _selected_trigger = TaskPeriodTypes.Months;
                }
                OnPropertyChanged(() => MonthsVisible);
            }
        }

        int _dayOptionIndex;
        public int SelectedDayOption
        {
            get { return _dayOptionIndex; }
            set
            {
                // Unchanged values return early, so no notifications are raised for them.
                if (_dayOptionIndex == value) return;
                _dayOptionIndex = value;
                OnPropertyChanged(() => SelectedDayOption);
                // The value passed is ignored; the assignment only raises the notice for
                // FullDaysListVisible, which is recomputed from _dayOptionIndex.
                FullDaysListVisible = false;
            }
        }

        /// <summary>
        /// True only for option 0, day numbers.
        /// </summary>
        public bool FullDaysListVisible
        {
            get { return _dayOptionIndex == 0; }
            set
            {
                OnPropertyChanged(() => FullDaysListVisible);
            }
        }

        string _save_path;
        public string SavePath
        {
            get { return _save_path; }
            set
            {
                _save_path = value;
                OnPropertyChanged(() => SavePath);
            }
        }

        /// <summary>
        /// Current culture short date plus long time; with en-US this gives "M/d/yyyy h:mm:ss tt".
        /// </summary>
        public string CustomDateTimeFormat
        {
            get
            {
                return string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
            }
        }

        /// <summary>
        /// Pairs the stored month enum with the selector month enum; the selectors look it up by
        /// value in reverse.
        /// </summary>
        Dictionary<eMonths, TypeMonth> MonthAdapter = new Dictionary<eMonths, TypeMonth>
        {
            {eMonths.January, TypeMonth.January},
            {eMonths.February, TypeMonth.February},
            {eMonths.March, TypeMonth.March},
            {eMonths.April, TypeMonth.April},
            {eMonths.May, TypeMonth.May},
            {eMonths.June, TypeMonth.June},
            {eMonths.July, TypeMonth.July},
            {eMonths.August, TypeMonth.August},
            {eMonths.September, TypeMonth.September},
            {eMonths.October, TypeMonth.October},
            {eMonths.November, TypeMonth.November},
            {eMonths.December, TypeMonth.December}
        };
        HashSet<eMonths> _months = new HashSet<eMonths>();
        /// <summary>
        /// Same add-or-remove rule as _update_day_of_week, applied to months.
        /// </summary>
        bool _update_months(eMonths months, bool propVal)
        {
            if (_months.Contains(months) == propVal) return false;
            if (propVal) _months.Add(months);
            if (!propVal) _months.Remove(months);
            return true;
        }

        /// <summary>
        /// Maps stored day numbers to selector values; LastDayIdent (-1) stands for the None item,
        /// and 1 to 31 map to their numbers.
        /// </summary>
        Dictionary<int, TypeDaysNum> DaysAdapter = new Dictionary<int, TypeDaysNum>
        {
            {LastDayIdent, TypeDaysNum.None},
            {1, TypeDaysNum.One},
            {2, TypeDaysNum.Two},
            {3, TypeDaysNum.Three},
            {4, TypeDaysNum.Four},
            {5, TypeDaysNum.Five},
            {6, TypeDaysNum.Six},
            {7, TypeDaysNum.Seven},
            {8, TypeDaysNum.Eigth},
            {9, TypeDaysNum.Nine},
            {10, TypeDaysNum.Ten},
            {11, TypeDaysNum.Eleven},
            {12, TypeDaysNum.Twelve},
            {13, TypeDaysNum.Thirteen},
            {14, TypeDaysNum.Fourteen},
            {15, TypeDaysNum.Fifteen},
            {16, TypeDaysNum.Sixteen},
            {17, TypeDaysNum.Seventeen},
            {18, TypeDaysNum.Eighteen},
            {19, TypeDaysNum.Nineteen},
            {20, TypeDaysNum.Twenty},
            {21, TypeDaysNum.TwentyOne},
            {22, TypeDaysNum.TwentyTwo},
            {23, TypeDaysNum.TwentyThree},
            {24, TypeDaysNum.TwentyFour},
            {25, TypeDaysNum.TwentyFive},
            {26, TypeDaysNum.TwentySix},
            {27, TypeDaysNum.TwentySeven},
            {28, TypeDaysNum.TwentyEigth},
            {29, TypeDaysNum.TwentyNine},
            {30, TypeDaysNum.Thirty},
            {31, TypeDaysNum.ThirtyOne}
        };
        HashSet<int> _days = new HashSet<int>();
        /// <summary>
        /// Same add-or-remove rule, applied to day numbers including -1.
        /// </summary>
        bool _update_days(int day, bool propVal)
        {
            if (_days.Contains(day) == propVal) return false;
            if (propVal) _days.Add(day);
            if (!propVal) _days.Remove(day);
            return true;
        }

        /// <summary>
        /// Maps week ordinals to selector values; Last is shown by the None item that InitHelper
        /// appends last.
        /// </summary>
        Dictionary<eCountByWeeks, TypeDaysOnWeek> WeeklyBasisDaysAdapter = new Dictionary<eCountByWeeks, TypeDaysOnWeek>
        {
            {eCountByWeeks.First, TypeDaysOnWeek.First},
            {eCountByWeeks.Second, TypeDaysOnWeek.Second},
            {eCountByWeeks.Third, TypeDaysOnWeek.Third},
            {eCountByWeeks.Fourth, TypeDaysOnWeek.Fourth},
            {eCountByWeeks.Last, TypeDaysOnWeek.None}
        };
        HashSet<eCountByWeeks> _weeklyBasisDays = new HashSet<eCountByWeeks>();
        /// <summary>
        /// Same add-or-remove rule, applied to week ordinals.
        /// </summary>
        bool _update_weeklyBasisDays(eCountByWeeks weeklyBasisDays, bool propVal)
        {
            if (_weeklyBasisDays.Contains(weeklyBasisDays) == propVal) return false;
            if (propVal) _weeklyBasisDays.Add(weeklyBasisDays);
            if (!propVal) _weeklyBasisDays.Remove(weeklyBasisDays);
            return true;
        }

        #endregion

        #region Options

        int _time_zone_selected;
        public int SelectedTimeZone
        {
            get { return _time_zone_selected; }
            set
            {
                // Unchanged values return without notifying.
                if (_time_zone_selected == value) return;
                _time_zone_selected = value;
                OnPropertyChanged(() => SelectedTimeZone);
            }
        }

        bool _export_ms;
        public bool ExportMilliseconds
        {
            get { return _export_ms; }
            set
            {
                _export_ms = value;
                OnPropertyChanged(() => ExportMilliseconds);
            }
        }

        bool _export_symbol;
        public bool ExportSymbol
        {
            get { return _export_symbol; }
            set
            {
                _export_symbol = value;
                OnPropertyChanged(() => ExportSymbol);
            }
        }

        bool _export_desc;
        public bool ExportDescription
        {
            get { return _export_desc; }
            set
            {
                _export_desc = value;
                OnPropertyChanged(() => ExportDescription);
            }
        }

        bool _append_data_to_file;
        public bool AppendDataSameFile
        {
            get { return _append_data_to_file; }
            set
            {
                _append_data_to_file = value;
                OnPropertyChanged(() => AppendDataSameFile);
            }
        }

        DateTime? _export_from;
        public DateTime? ExportFromTime
        {
            get { return _export_from; }
            set
            {
                // Same guard as StartTime: null and dates after MaxDate are kept out of the field,
                // but the notice still fires.
                if (value != null && value.Value <= MaxDate)
                {
                    _export_from = value;
                }
                OnPropertyChanged(() => ExportFromTime);
            }
        }

        bool _dynamic_from;
        public bool DynamicFromTime
        {
            get { return _dynamic_from; }
            set
            {
                _dynamic_from = value;
                OnPropertyChanged(() => DynamicFromTime);
                // ShowLastTaskRun depends on DynamicFromTime, so its binding is refreshed as well.
                OnPropertyChanged(() => ShowLastTaskRun);
            }
        }

        bool _showLastTaskRun = false;
        public bool ShowLastTaskRun
        {
            // The last-run line shows only when a dynamic start date is on and some symbol has a
            // last export date.
            get { return DynamicFromTime && _showLastTaskRun; }
            set
            {
                _showLastTaskRun = value;
                OnPropertyChanged(() => ShowLastTaskRun);
                OnPropertyChanged(() => LastTaskRunInfo);
            }
        }

        /// <summary>
        /// Formats the resource string with the date from updateLastTimeRun, or returns "" when no
        /// symbol has been exported.
        /// </summary>
        public string LastTaskRunInfo
        {
            get
            {
                var lastRun = getLastTimeRun();
                if (DateTime.MinValue != lastRun)
                {
                    return string.Format(Ex.Resources.EditTask_LastTaskRunInfo_Last_export_task_run_, lastRun);
                }
                return "";
            }
        }

        //Last time run
        DateTime _lastExport = DateTime.MinValue;
        private DateTime getLastTimeRun()
        {
            return _lastExport;
        }

        /// <summary>
        /// Scans every row's LastExport, ignoring MinValue, and keeps the earliest. Example: dates
        /// 3 May and 1 May give 1 May. Rows added later are not scanned, because this runs only
        /// from _init_controls.
        /// </summary>
        private void updateLastTimeRun()
        {
            _lastExport = DateTime.MinValue;
            foreach (var item in _table_symbols)
            {
                var d = item.LastExport;
                if (d != DateTime.MinValue)
                {
                    if (_lastExport == DateTime.MinValue || _lastExport > d)
                        _lastExport = d;
                }
            }
            ShowLastTaskRun = (_lastExport != DateTime.MinValue);
        }

        HashSet<string> _used_names = new HashSet<string>();
        public IEnumerable<string> TaskNamesExisting { get { return _used_names; } }
        /// <summary>
        /// Stores the keys of existing tasks, minus the key of this task's own name when editing,
        /// so keeping the current name passes CannotSave_CheckName.
        /// </summary>
        public void NamesInUse(string[] names)
        {
            _used_names.Clear();
            _used_names.UnionWith(names);
            if (String.IsNullOrEmpty(PrevTaskName)) return;
            // Names are compared as keys from TaskSettingsManager.KeyFromTaskName, so two
            // different names that give the same key count as a clash.
            string prev_task_as_file_name = TaskSettingsManager.KeyFromTaskName(PrevTaskName);
            if (_used_names.Contains(prev_task_as_file_name))
            {
                _used_names.Remove(prev_task_as_file_name);
            }
        }

        bool CannotSave_CheckNameEmpty()
        {
            return String.IsNullOrEmpty(MVTaskName);
        }

        /// <summary>
        /// True when the edited name's key is already used by another task.
        /// </summary>
        bool CannotSave_CheckName()
        {
            return _used_names.Contains(TaskSettingsManager.KeyFromTaskName(MVTaskName));
        }

        bool CannotSave_CheckInstruments()
        {
            return TableSymbols.Count == 0;
        }

        /// <summary>
        /// Collects rows whose Fields bitmask is 0, meaning no ask, bid or trade data is chosen.
        /// </summary>
        bool CannotSave_CheckFields(out List<SymbolItem> emptyFieldsItems)
        {
            emptyFieldsItems = new List<SymbolItem>(TableSymbols.Where(item => item.Fields == 0));
            return emptyFieldsItems.Count > 0;
        }

        /// <summary>
        /// Returns false when SavePath exists or can be created, and true when any step throws, for
        /// example on an empty or malformed path.
        /// </summary>
        bool CannotSave_CheckFolder()
        {
            try
            {
                // GetFullPath resolves a relative path against the current directory before
                // testing existence.
                if (false == new DirectoryInfo(Path.GetFullPath(SavePath)).Exists)
                {
                    new DirectoryInfo(SavePath).Create();
                }
                return false;
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Only when appending to the same file: looks for existing files in SavePath whose names
        /// start with each symbol's name-feed-exchange-category prefix, lists the matches and asks
        /// the user. It returns true only when the user picks Cancel; any exception lets the save
        /// go on.
        /// </summary>
        bool CannotSave_CheckFilesConflicts()
        {
            if (!AppendDataSameFile) return false;
            try
            {
                var bhasfileconf = false;
                var lstConfWithFiles = new List<SymbolItem>();
                foreach (var item in _table_symbols)
                {
                    // Characters invalid in Windows file names are stripped from the prefix.
                    // Example: name "A/B", feed "F", exchange "X", category "C" gives "AB-F-X-C".
                    var fName = string.Format("{0}-{1}-{2}-{3}", item.SymbolName, item.SymbolDataFeed, item.SymbolExchange, item.SymbolCategory)
                        .Replace("/", "").Replace("\\", "").Replace("*", "").Replace(":", "").Replace("?", "")
                        .Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "");
                    // Read again for each symbol; a missing folder throws here and the catch
                    // allows the save.
                    var lFiles = Directory.GetFiles(Path.GetFullPath(SavePath));

                    foreach (string f in lFiles)
                    {
                        // Keeps only the part after the last slash or backslash, so the prefix
                        // test runs on the bare file name.
                        var existingFileName = f.Remove(0, 1 + f.LastIndexOfAny(new Char[] { '/', '\\' }));
                        if (existingFileName.StartsWith(fName))
                        {
                            bhasfileconf = true;
                            lstConfWithFiles.Add(item);
                            break;
                        }
                    }
                }
                if (bhasfileconf)
                {
                    // At most three conflicting symbols are listed, one per line; a fourth adds
                    // "..." and stops the loop.
                    var strSymbs = "";
                    var symbsCount = 0;
                    foreach (var item in lstConfWithFiles)
                    {
                        symbsCount++;
                        if (symbsCount <= 3)
                            strSymbs += string.Format("{0}-{1}-{2}-{3}{4}", item.SymbolName, item.SymbolDataFeed, item.SymbolExchange, item.SymbolCategory, Environment.NewLine);
                        else
                        {
                            strSymbs += "...";
                            break;
                        }
                    }
                    // The warning takes a newline, the folder and the symbol list; only an
                    // explicit Cancel blocks the save.
                    if (CustomMessageBoxResult.Cancel == CustomMessageBox.Show(
                        string.Format(Ex.Resources._CannotSave_CheckFilesConflicts_, Environment.NewLine, SavePath, strSymbs)
                    , MVTitle, CustomMessageBoxButtons.OKCancel
                    , CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK, null, 500, 400, false))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the date picker inside the window directly; an empty start date shows a warning,
        /// focuses the picker and blocks the save. Any exception is swallowed and the check passes.
        /// </summary>
        bool CannotSave_CheckDT(EditTaskWnd wnd)
        {
            try
            {
                if (!wnd.SchedulerControl.dtPickerFrom.Value.HasValue)
                {
                    CustomMessageBox.Show(Ex.Resources.EditTaskModelView_CannotSave_CheckDT_Start_Time_not_specified_,
                        MVTitle, CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK, wnd, 500, 400, false);
                    wnd.SchedulerControl.dtPickerFrom.Focus();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Weekly needs at least one weekday; monthly needs at least one month, plus day numbers
        /// for option 0 or both week ordinals and weekdays for option 1. Exceptions are swallowed
        /// and the check passes.
        /// </summary>
        bool CannotSave_CheckEmptyLists(EditTaskWnd wnd)
        {
            try
            {
                if (_selected_trigger == TaskPeriodTypes.Weeks)
                {
                    if (!_daysOfWeek.Any())
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_CannotSave_CheckEmptyLists_Weekly_Empty_,
                        MVTitle, CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK, wnd, 500, 400, false);
                        return true;
                    }
                }
                else if (_selected_trigger == TaskPeriodTypes.Months)
                {
                    if (!_months.Any())
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_CannotSave_CheckEmptyLists_Months_Empty_,
                        MVTitle, CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK, wnd, 500, 400, false);
                        return true;
                    }
                }
                // Runs after the month check, so a monthly task with no months gets only the
                // months message.
                if (_selected_trigger == TaskPeriodTypes.Months)
                {
                    var noDayNumbers = SelectedDayOption == 0 && !_days.Any();
                    var noWeeks = SelectedDayOption == 1 && !_weeklyBasisDays.Any();
                    var noWeekDays = SelectedDayOption == 1 && !_daysOfWeek.Any();

                    if (noDayNumbers || noWeeks || noWeekDays)
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_CannotSave_CheckEmptyLists_Days_Empty_,
                        MVTitle, CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK, wnd, 500, 400, false);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// One-shot guard: WasChanged answers the real comparison only on its first read and false
        /// afterwards, until CancelCommand clears the flag.
        /// </summary>
        bool _wasChangedCheckedOnce = false;
        bool WasChanged
        {
            get
            {
                // A second read returns false without comparing, so a second Cancel click closes
                // without asking unless the flag was reset.
                if (_wasChangedCheckedOnce) return false;

                _wasChangedCheckedOnce = true;

                if (MVTaskName != Task.TaskName) return true;
                // A row count differing from the stored instruments counts as a change, even when
                // symbolListWasChanged is false.
                if (Task.Instruments.Count != TableSymbols.Count) return true;
                if (symbolListWasChanged) return true;
                if ((int)Task.PeriodType != SelectedTrigger) return true;

                // A cleared start time always counts as changed.
                if (StartTime == null || Task.FirstRun != StartTime.GetValueOrDefault()) return true;

                if (Task.PeriodType == TaskPeriodTypes.Days || Task.PeriodType == TaskPeriodTypes.Weeks)
                {
                    // The recurrence interval is compared only for day- and week-based tasks.
                    if (Task.RecurEvery != RecurEvery) return true;
                }

                if (ExportFromTime == null || Task.ExportFrom != ExportFromTime.GetValueOrDefault()) return true;

                if (SelectedTimeZone != (int)Task.TimeZone) return true;

                if (Task.PeriodType == TaskPeriodTypes.Weeks)
                {
                    // Equal counts plus IsSubsetOf means the two sets hold the same days.
                    if (_daysOfWeek.Count != Task.DaysOfWeek.Count
                    || !_daysOfWeek.IsSubsetOf(Task.DaysOfWeek))
                    {
                        return true;
                    }
                }

                if (Task.PeriodType == TaskPeriodTypes.Months)
                {
                    if ((int)Task.MonthDaysOption != SelectedDayOption) return true;

                    if (Task.MonthDaysOption == eMonthlyDaysOption.ByDayNumbers)
                    {
                        if (_days.Count != Task.DaysOfMonth.Count
                        || !_days.IsSubsetOf(Task.DaysOfMonth))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (_weeklyBasisDays.Count != Task.WeeklyBasisDays.Count
                        || !_weeklyBasisDays.IsSubsetOf(Task.WeeklyBasisDays))
                        {
                            return true;
                        }

                        if (_daysOfWeek.Count != Task.DaysOfWeekForMonth.Count
                        || !_daysOfWeek.IsSubsetOf(Task.DaysOfWeekForMonth))
                        {
                            return true;
                        }
                    }

                    if (_months.Count != Task.Months.Count
                    || !_months.IsSubsetOf(Task.Months))
                    {
                        return true;
                    }
                }

                // All remaining options, the three field lists in checked order, and the save
                // path.
                return
                (Task.SynchronizeTimeZones != SyncAcrossTimeZones)
                || (Task.DynamicFromTime != DynamicFromTime)
                || (Task.ExportMilliseconds != ExportMilliseconds)
                || (Task.ExportSymbol != ExportSymbol)
                || (Task.ExportDescription != ExportDescription)
                || (Task.AppendDataSameFile != AppendDataSameFile)
                || (Task.IsEnabled != IsEnabled)
                || !TickFieldsColl.FindAll(_ => _.Checked).Select(_ => _.Field).SequenceEqual(Task.FieldsTick)
                || !MinuteFieldsColl.FindAll(_ => _.Checked).Select(_ => _.Field).SequenceEqual(Task.FieldsMinute)
                || !DayFieldsColl.FindAll(_ => _.Checked).Select(_ => _.Field).SequenceEqual(Task.FieldsDay)
                || (Task.SaveASCIIPath != SavePath);
            }
        }

        /// <summary>
        /// Shared between the UI thread and the worker: ShowDlg releases the worker to open the
        /// dialog, and ReadSymbols tells it the UI has finished reading the chosen symbols.
        /// </summary>
        BackgroundWorker symbolsAddWorker = new BackgroundWorker();
        AutoResetEvent symbolWorkerEventShowDlg = new AutoResetEvent(false);
        AutoResetEvent symbolWorkerEventReadSymbols = new AutoResetEvent(false);
        volatile bool _disposed;
        /// <summary>
        /// Worker body, run once per RunWorkerAsync. It prepares the COM dialog, waits for ShowDlg,
        /// shows it modally over the window handle and, on OK, hands the symbol list to
        /// addSymbolsProgress through ReportProgress. It then waits for ReadSymbols before
        /// releasing the list. The COM objects created here are released at the end whichever path
        /// is taken.
        /// </summary>
        void AddSymbolBackgroundTask(object sender, DoWorkEventArgs e)
        {
            if (_disposed) return;
            Trace.TraceInformation("___Scheduler_Dispose_AddSymbolBackgroundTask_New");
            // Clears any signal left from an earlier run, so the dialog opens only on a click made
            // after this point.
            symbolWorkerEventShowDlg.Reset();
            symbolWorkerEventReadSymbols.Reset();
            var selObj = new CSelectSymbolDialog();
            CSelectedSymbolList symbols = null;
            // When a symbol was picked before, it is given to the dialog as the current selection;
            // its Name is blanked while the entry is added and restored afterwards.
            if (!String.IsNullOrEmpty(lastSymbol.Name))
            {
                symbols = new CSelectedSymbolList();
                var n = lastSymbol.Name;
                lastSymbol.Name = "";
                symbols.Add(lastSymbol);
                lastSymbol.Name = n;
                selObj.SetSelectedSymbols(symbols);
            }
            // Blocks until AddSymbolCommand or Dispose signals.
            symbolWorkerEventShowDlg.WaitOne();
            // Dispose calls CancelAsync before signalling, so a disposed view model skips the
            // dialog and falls through to the release code.
            if (!(sender as BackgroundWorker).CancellationPending)
            {
                // Shown from the worker thread with the window handle captured by AddSymbolCommand
                // as owner.
                var modalRes = selObj.Show(_thisWndHandle, ESelectSymbolDlgType.SelectSymbol_NewTree, ESelectSymbolStartPage.Last_Page);
                if (modalRes == ESelectSymbolModalRes.SelectSymbol_OK)
                {
                    // ReportProgress raises ProgressChanged through the synchronization context
                    // captured at RunWorkerAsync, which is the UI thread when the view model is
                    // built there; the list must stay alive until that handler sets ReadSymbols.
                    symbList = selObj.GetSymbols();
                    (sender as BackgroundWorker).ReportProgress(0);
                    // Released only after the UI signals it has copied every symbol out of
                    // symbList.
                    symbolWorkerEventReadSymbols.WaitOne();

                    ASCIIExportSchedulerLib.Utils.ReleaseComRef(symbList);
                    symbList = null;
                }
            }
            Trace.TraceInformation("___Scheduler_Dispose_AddSymbolBackgroundTask_Free");

            ASCIIExportSchedulerLib.Utils.ReleaseComRef(symbols);
            ASCIIExportSchedulerLib.Utils.ReleaseComRef(selObj);
        }

        /// <summary>
        /// Runs on the context that started the worker. It converts each returned symbol into a
        /// SymbolItem, skipping categories _check_can_add refuses, then signals the worker before
        /// adding the rows.
        /// </summary>
        void addSymbolsProgress(object sender, ProgressChangedEventArgs e)
        {
            var l = new List<SymbolItem>();
            var bFirst = true;
            for (uint j = 0; j < symbList.Count(); j++)
            {
                // The static lastSymbol ends up as the last symbol in the list, and the next
                // dialog opening preselects it.
                lastSymbol = symbList.Get(j);
                if (_check_can_add(_thisWnd, lastSymbol, ref bFirst))
                {
                    l.Add(
                        new SymbolItem(
                            lastSymbol.Name,
                            lastSymbol.DataFeed,
                            lastSymbol.Exchange,
                            ((tagTSCATEGORIES_)lastSymbol.Category).ToString()
                        )
                    );
                }
            }
            // Set only after the loop has finished with symbList, because the worker releases the
            // COM list as soon as it wakes.
            symbolWorkerEventReadSymbols.Set();
            AddSymbolRange(l);
            OnPropertyChanged(() => IsSavePossibly);
        }
        /// <summary>
        /// Records the window that issued the command and its native handle for the worker thread,
        /// then releases the waiting worker. Errors go to Trace.Assert.
        /// </summary>
        public ICommand AddSymbolCommand
        {
            get
            {
                return new BaseCommand(wnd =>
                {
                    try
                    {
                        _thisWnd = wnd as Window;
                        // The handle is converted to int because the COM Show call takes an int
                        // owner handle.
                        _thisWndHandle = (int)(new WindowInteropHelper(_thisWnd)).Handle;
                        symbolWorkerEventShowDlg.Set();
                    }
                    catch (Exception ex)
                    {
                        Trace.Assert(false, ex.Message);
                    }
                });
            }
        }

        volatile int _thisWndHandle;
        volatile Window _thisWnd;

        /// <summary>
        /// Refuses symbols of the Xtra category. The warning is shown only while _check_cf_once is
        /// still true, so one batch shows it at most once.
        /// </summary>
        bool _check_can_add(Window wnd, PDM_SymbolInfo symbInfo, ref bool _check_cf_once)
        {
            if (symbInfo.Category == (int)tagTSCATEGORIES_.TSCATEGORY_Xtra /*=18*/)
            {
                if (_check_cf_once)
                {
                    CustomMessageBox.Show(Ex.Resources.EditTaskModelView__check_can_add_Custom_Futures_, MVTitle,
                        CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK,
                        wnd, 500, 400, false);
                    _check_cf_once = false;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static, so the last picked symbol is shared by every instance of this view model.
        /// </summary>
        static PDM_SymbolInfo lastSymbol;
        volatile ISelectedSymbolList symbList;

        /// <summary>
        /// A SymbolItem argument removes just that row; anything else removes the current grid
        /// selection.
        /// </summary>
        public ICommand RemoveSymbolCommand
        {
            get
            {
                return new BaseCommand(obj =>
                {
                    var s = obj as SymbolItem;
                    if (s != null)
                        RemoveSymbolRange(new List<SymbolItem>() { s });
                    else RemoveSymbolRange(_tableSymbolsSelected);
                });
            }
        }

        public ICommand CheckAll_SymbolCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    foreach (var item in _tableSymbolsSelected)
                    {
                        // Sets all nine flag bits, 1+2+4+16+32+64+256+512+1024 = 1911, on every
                        // selected row.
                        item.Fields = 1 + 2 + 4 + 16 + 32 + 64 + 256 + 512 + 1024;
                    }
                    if (_tableSymbolsSelected.Count > 0)
                        symbolListWasChanged = true;
                    OnPropertyChanged(() => IsAskTick);
                    OnPropertyChanged(() => IsAskMin);
                    OnPropertyChanged(() => IsAskDay);
                    OnPropertyChanged(() => IsBidTick);
                    OnPropertyChanged(() => IsBidMin);
                    OnPropertyChanged(() => IsBidDay);
                    OnPropertyChanged(() => IsTradeTick);
                    OnPropertyChanged(() => IsTradeMin);
                    OnPropertyChanged(() => IsTradeDay);
                    OnPropertyChanged(() => TickFieldsShow);
                    OnPropertyChanged(() => MinuteFieldsShow);
                    OnPropertyChanged(() => DayFieldsShow);
                });
            }
        }

        /// <summary>
        /// Goes through each flag setter with false, which clears the bit on the selected rows,
        /// marks the list changed and refreshes that flag's panel.
        /// </summary>
        public ICommand UnCheckAll_SymbolCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    IsAskDay = IsAskMin = IsAskTick = false;
                    IsBidDay = IsBidMin = IsBidTick = false;
                    IsTradeDay = IsTradeMin = IsTradeTick = false;
                });
            }
        }
        /// <summary>
        /// Closes without saving. When WasChanged reports edits it offers Yes (run the save path),
        /// No (discard and close) or Cancel (stay open).
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new BaseCommand(wnd =>
                {
                    // Reading WasChanged uses up its one-shot check, so the Yes and Cancel
                    // branches clear the flag again.
                    if (WasChanged)
                    {
                        switch (CustomMessageBox.Show(Ex.Resources.EditTaskModelView_CancelCommand_Data_was_modified_,
                            MVTitle, CustomMessageBoxButtons.YesNoCancel,
                            CustomMessageBoxImage.Question, CustomMessageBoxResult.Cancel,
                            wnd as Window, 500, 400, false))
                        {
                            case CustomMessageBoxResult.Yes:
                                // asks again if the settings cannot be saved and the dialog stays open
                                _wasChangedCheckedOnce = false;
                                ApplyCommand.Execute(wnd);
                                return;
                            // Closes with DialogResult false and leaves _wasChangedCheckedOnce
                            // set.
                            case CustomMessageBoxResult.No:
                                (wnd as Window).DialogResult = false;
                                return;
                            // Resets the guard so the next Cancel click compares again.
                            case CustomMessageBoxResult.Cancel:
                                _wasChangedCheckedOnce = false;
                                return;
                        }
                    }
                    (wnd as Window).DialogResult = false;
                });
            }
        }

        /// <summary>
        /// Runs the save checks in order and stops at the first failure: name present, name unused,
        /// symbols present, folder usable, file conflicts, start time, non-empty schedule lists,
        /// and symbols without fields. Success closes with DialogResult true. CanExecute follows
        /// IsSavePossibly.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                return new BaseCommand(wnd =>
                {
                    // Each failing check shows its own warning and returns, leaving the window
                    // open.
                    if (CannotSave_CheckNameEmpty()) 
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_ApplyCommand_Task_empty_,
                            MVTitle, CustomMessageBoxButtons.OK,
                            CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK,
                            wnd as Window, 500, 400, false);
                        return;
                    }
                    if (CannotSave_CheckName())
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_ApplyCommand_Name_Used_,
                            MVTitle, CustomMessageBoxButtons.OK,
                            CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK,
                            wnd as Window, 500, 400, false);
                        return;
                    }
                    if (CannotSave_CheckInstruments())
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_ApplyCommand_SymbolList_Empty_,
                            MVTitle, CustomMessageBoxButtons.OK,
                            CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK,
                            wnd as Window, 500, 400, false);
                        return;
                    }
                    if (CannotSave_CheckFolder())
                    {
                        CustomMessageBox.Show(Ex.Resources.EditTaskModelView_ApplyCommand_Invalid_Path_,
                            MVTitle, CustomMessageBoxButtons.OK,
                            CustomMessageBoxImage.Warning, CustomMessageBoxResult.OK,
                            wnd as Window, 500, 400, false);
                        return;
                    }
                    // CannotSave_CheckFilesConflicts shows its own prompt, so nothing more is
                    // shown here.
                    if (CannotSave_CheckFilesConflicts())
                    {
                        return;
                    }
                    // A window that is not an EditTaskWnd passes null, and the check's catch then
                    // lets it pass.
                    if (CannotSave_CheckDT(wnd as EditTaskWnd))
                    {
                        return;
                    }
                    if (CannotSave_CheckEmptyLists(wnd as EditTaskWnd))
                    {
                        return;
                    }
                    List<SymbolItem> emptyFieldsItems;
                    // Symbols without any data fields are allowed only after the user answers Yes.
                    if (CannotSave_CheckFields(out emptyFieldsItems))
                    {
                        var strSymbs = "";
                        long symbsCount = 0;
                        foreach (SymbolItem item in emptyFieldsItems)
                        {
                            // Lists up to three names separated by ", "; a fourth adds " ..." and
                            // stops. Example: five empty rows A to E give "A, B, C ...".
                            if (3 <= symbsCount)
                            {
                                strSymbs += " ...";
                                break;
                            }
                            strSymbs += (symbsCount > 0 ? ", " : "") + item.SymbolName;
                            symbsCount++;
                        }
                        // Both No and Cancel keep the dialog open and point the user at the first
                        // row that has no fields.
                        if (CustomMessageBoxResult.Yes != CustomMessageBox.Show(
                                string.Format(Ex.Resources.EditTaskModelView_ApplyCommand_No_Quotes_, strSymbs),
                                MVTitle, CustomMessageBoxButtons.YesNoCancel,
                                CustomMessageBoxImage.Warning, CustomMessageBoxResult.Cancel,
                                wnd as Window, 500, 400, false
                                )
                            )
                        {
                            SelectedSymbolIndex = TableSymbols.IndexOf(emptyFieldsItems[0]);
                            (wnd as EditTaskWnd).SchedulerControl.symbolListControl.Focus();
                            return;
                        }
                    }
                    (wnd as Window).DialogResult = true;
                }, () => IsSavePossibly);
            }
        }

        string _sortColumn;
        System.ComponentModel.ListSortDirection _sortDirection;
        /// <summary>
        /// Clicking the same column again reverses the direction; a new column starts ascending.
        /// The view keeps a single sort description.
        /// </summary>
        public ICommand SortCommand
        {
            get
            {
                return new BaseCommand(colName =>
                {
                    try
                    {
                        var s = colName as String;
                        if (_sortColumn == s)
                        {
                            _sortDirection = _sortDirection == System.ComponentModel.ListSortDirection.Ascending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
                        }
                        else
                        {
                            _sortColumn = s;
                            _sortDirection = System.ComponentModel.ListSortDirection.Ascending;
                        }
                        _collView.View.SortDescriptions.Clear();
                        _collView.View.SortDescriptions.Add(new System.ComponentModel.SortDescription(_sortColumn, _sortDirection));
                    }
                    catch (Exception ex)
                    {
                        Trace.Assert(false, ex.Message);
                    }

                });
            }
        }

        string navigationString = "";
        DateTime lastUpdate = DateTime.MinValue;
        /// <summary>
        /// Type-ahead search: key presses less than 1000 ms apart extend a prefix, and the first
        /// row whose name starts with it (ignoring case) is selected. Example: "A" then "B" within
        /// a second searches "AB"; after a longer pause, "B" searches "B".
        /// </summary>
        public ICommand NavigationCommand
        {
            get
            {
                return new BaseCommand(letter =>
                {
                    if (TableSymbols.Count == 0) return;
                    try
                    {
                        var now = DateTime.Now;
                        if (DateTime.MinValue != lastUpdate)
                        {
                            // The first key press has no previous time, so the prefix is not reset
                            // then.
                            if (now.Subtract(lastUpdate).TotalMilliseconds > 1000) navigationString = "";
                        }
                        var tempNavStr = navigationString + (char)letter;

                        try
                        {
                            // First throws InvalidOperationException when nothing matches; the
                            // catch keeps the previous prefix and selection.
                            var item = TableSymbols.First(symbol => symbol.SymbolName.StartsWith(tempNavStr, StringComparison.OrdinalIgnoreCase));
                            if (item != null)
                            {
                                SelectedSymbolIndex = TableSymbols.IndexOf(item);
                                navigationString = tempNavStr;
                            }

                        }
                        catch (InvalidOperationException)
                        {

                        }

                        lastUpdate = now;
                    }
                    catch (Exception ex)
                    {
                        Trace.Assert(false, ex.Message);
                    }

                });
            }
        }

        /// <summary>
        /// Height, width and the column widths below are loaded once from the registry on first
        /// read, with the literal as default, truncated to int, and cached; Dispose saves them
        /// back.
        /// </summary>
        int? _ASCIISched_ETHeight = null;
        public int ASCIISched_ETHeight
        {
            get
            {
                if (_ASCIISched_ETHeight == null)
                {
                    double p = 600;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETHeight", ref p);
                    _ASCIISched_ETHeight = (int)p;
                }
                return (int)_ASCIISched_ETHeight;
            }
            set
            {
                _ASCIISched_ETHeight = value;
            }
        }

        int? _ASCIISched_ETWidth = null;
        public int ASCIISched_ETWidth
        {
            get
            {
                if (_ASCIISched_ETWidth == null)
                {
                    double p = 515;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETWidth", ref p);
                    _ASCIISched_ETWidth = (int)p;
                }
                return (int)_ASCIISched_ETWidth;
            }
            set
            {
                _ASCIISched_ETWidth = value;
            }
        }

        int? _ASCIISched_ETTop = null;
        /// <summary>
        /// Top and Left are loaded together on first read, each defaulting to the centered position
        /// on the primary screen. If the stored top-left corner is inside no screen's working area,
        /// Top falls back to its default; ASCIISched_ETLeft does the same for Left.
        /// </summary>
        public int ASCIISched_ETTop
        {
            get
            {
                double _defTop = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen, ASCIISched_ETHeight, PositionY.CenterY);
                if (_ASCIISched_ETTop == null)
                {
                    double p = _defTop;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETTop", ref p);
                    _ASCIISched_ETTop = (int)p;
                }
                if (_ASCIISched_ETLeft == null)
                {
                    double p = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen, ASCIISched_ETWidth, PositionX.CenterX);
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETLeft", ref p);
                    _ASCIISched_ETLeft = (int)p;
                }
                // Prevents restoring the window at a position left over from a monitor that is no
                // longer attached.
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)_ASCIISched_ETLeft, (int)_ASCIISched_ETTop)))
                {
                    _ASCIISched_ETTop = (int)_defTop;
                }
                return (int)_ASCIISched_ETTop;
            }
            set
            {
                _ASCIISched_ETTop = value;
            }
        }

        int? _ASCIISched_ETLeft = null;
        public int ASCIISched_ETLeft
        {
            get
            {
                // Mirror of ASCIISched_ETTop: it loads both coordinates if needed and resets only
                // Left when the stored point is off every screen.
                double _defLeft = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen, ASCIISched_ETWidth, PositionX.CenterX);
                if (_ASCIISched_ETTop == null)
                {
                    double p = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen, ASCIISched_ETHeight, PositionY.CenterY);
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETTop", ref p);
                    _ASCIISched_ETTop = (int)p;
                }
                if (_ASCIISched_ETLeft == null)
                {
                    double p = _defLeft;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETLeft", ref p);
                    _ASCIISched_ETLeft = (int)p;
                }
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)_ASCIISched_ETLeft, (int)_ASCIISched_ETTop)))
                {
                    _ASCIISched_ETLeft = (int)_defLeft;
                }
                return (int)_ASCIISched_ETLeft;
            }
            set
            {
                _ASCIISched_ETLeft = value;
            }
        }

        int? _ASCIISched_ETColWName = null;
        public int ASCIISched_ETColWName
        {
            get
            {
                if (_ASCIISched_ETColWName == null)
                {
                    double p = 100;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETColWName", ref p);
                    _ASCIISched_ETColWName = (int)p;
                }
                return (int)_ASCIISched_ETColWName;
            }
            set
            {
                _ASCIISched_ETColWName = value;
            }
        }

        int? _ASCIISched_ETColWFeed = null;
        public int ASCIISched_ETColWFeed
        {
            get
            {
                if (_ASCIISched_ETColWFeed == null)
                {
                    double p = 100;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETColWFeed", ref p);
                    _ASCIISched_ETColWFeed = (int)p;
                }
                return (int)_ASCIISched_ETColWFeed;
            }
            set
            {
                _ASCIISched_ETColWFeed = value;
            }
        }

        int? _ASCIISched_ETColWExch = null;
        public int ASCIISched_ETColWExch
        {
            get
            {
                if (_ASCIISched_ETColWExch == null)
                {
                    double p = 100;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETColWExch", ref p);
                    _ASCIISched_ETColWExch = (int)p;
                }
                return (int)_ASCIISched_ETColWExch;
            }
            set
            {
                _ASCIISched_ETColWExch = value;
            }
        }

        int? _ASCIISched_ETColWCat = null;
        public int ASCIISched_ETColWCat
        {
            get
            {
                if (_ASCIISched_ETColWCat == null)
                {
                    double p = 93;
                    SimplesNet.RegHelpers.ReadRegistryDouble(SchedulerModelView.RegMain, "ASCIISched_ETColWCat", ref p);
                    _ASCIISched_ETColWCat = (int)p;
                }
                return (int)_ASCIISched_ETColWCat;
            }
            set
            {
                _ASCIISched_ETColWCat = value;
            }
        }


        #endregion

        #endregion

        /// <summary>
        /// Runs once: it stops the symbol worker, detaches the selector handlers, clears the
        /// selector lists, and saves window geometry to the registry, ignoring any registry error.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed) return;
            Trace.TraceInformation("___Scheduler_Dispose_EditTaskModelView");
            _disposed = true;
            // CancelAsync only sets CancellationPending; the worker sees it after it is woken by
            // the next line.
            symbolsAddWorker.CancelAsync();
            // Wakes a worker blocked in WaitOne; it then skips the dialog and completes, and the
            // completion handler disposes both wait handles because _disposed is already true.
            symbolWorkerEventShowDlg.Set();

            // Handlers are removed only where isPropertyChanged reports true, and the lists are
            // set to null afterwards, so Dispose relies on InitHelper having filled them.
            foreach (var item in DaysSelect)
            {
                SimplesNet.Notify _n = item as SimplesNet.Notify;
                if (_n != null)
                {
                    if (_n.isPropertyChanged)
                        _n.PropertyChanged -= DaySelect_PropertyChanged;
                }
            }
            DaysSelect = null;

            foreach (var item in MonthSelect)
            {
                SimplesNet.Notify _n = item as SimplesNet.Notify;
                if (_n != null)
                {
                    if (_n.isPropertyChanged)
                        _n.PropertyChanged -= MonthSelect_PropertyChanged;
                }
            }
            MonthSelect = null;

            foreach (var item in DaysNumSelect)
            {
                SimplesNet.Notify _n = item as SimplesNet.Notify;
                if (_n != null)
                {
                    if (_n.isPropertyChanged)
                        _n.PropertyChanged -= DaysNumSelect_PropertyChanged;
                }
            }
            DaysNumSelect = null;

            foreach (var item in DaysOnWeekSelect)
            {
                SimplesNet.Notify _n = item as SimplesNet.Notify;
                if (_n != null)
                {
                    if (_n.isPropertyChanged)
                        _n.PropertyChanged -= DaysOnWeekSelect_PropertyChanged;
                }
            }
            DaysOnWeekSelect = null;

            // Reading Top and Left here applies the off-screen check again before saving; any
            // registry failure is ignored.
            try
            {
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETHeight", ASCIISched_ETHeight.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETWidth", ASCIISched_ETWidth.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETTop", ASCIISched_ETTop.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETLeft", ASCIISched_ETLeft.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETColWName", ASCIISched_ETColWName.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETColWFeed", ASCIISched_ETColWFeed.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETColWExch", ASCIISched_ETColWExch.ToString());
                SimplesNet.RegHelpers.SaveRegistryString(SchedulerModelView.RegMain, "ASCIISched_ETColWCat", ASCIISched_ETColWCat.ToString());
            }
            catch (Exception)
            {

            }
        }

    }
}
