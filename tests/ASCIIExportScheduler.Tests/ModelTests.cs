/*
 * Checks the helpers behind the schedule's choice items and the window layout's registry values:
 * change notification on a day item, the week of its month a date falls in, each weekday's Task
 * Scheduler bit, and reading back saved values while absent ones keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ASCIIExportSchedulerDialogs.Models;
using Microsoft.Win32;
using SimplesNet;
using TaskSchedulerLib.EnumTypes;
using Xunit;

namespace ASCIIExportScheduler.Tests
{
    /// <summary>
    /// The schedule's choice items as EditTaskModelView builds and follows them, and the window layout's registry values.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void SettingIsSelectRaisesPropertyChangedWhileSubscribed()
        {
            var day = new DaySelectNotify(TypeDays.Monday, false);
            var raised = new List<string>();
            PropertyChangedEventHandler handler = (sender, e) => raised.Add(e.PropertyName);

            // isPropertyChanged reports whether a handler is attached, so it flips with each
            // subscribe and unsubscribe.
            Assert.False(day.isPropertyChanged);
            day.PropertyChanged += handler;
            Assert.True(day.isPropertyChanged);
            day.IsSelect = true;
            day.PropertyChanged -= handler;
            Assert.False(day.isPropertyChanged);
            // With no handler attached the value still changes, but nothing is recorded, so only
            // one IsSelect name is expected.
            day.IsSelect = false;

            Assert.Equal(new[] { "IsSelect" }, raised);
            Assert.False(day.IsSelect);
        }

        [Theory]
        [InlineData(1, TypeDaysOnWeek.First)]
        [InlineData(7, TypeDaysOnWeek.First)]
        [InlineData(8, TypeDaysOnWeek.Second)]
        [InlineData(15, TypeDaysOnWeek.Third)]
        [InlineData(22, TypeDaysOnWeek.Fourth)]
        [InlineData(28, TypeDaysOnWeek.Fourth)]
        [InlineData(29, TypeDaysOnWeek.None)]
        [InlineData(31, TypeDaysOnWeek.None)]
        public void DateFallsInTheWeekOfItsMonthAndTheFifthIsTheLast(int day, TypeDaysOnWeek week)
        {
            // December 2026 only carries the day number: days 1 to 7 are expected in the first
            // week, 8 in the second, 15 in the third, 22 and 28 in the fourth, and 29 or 31 map to
            // None.
            int index = DaysOnWeekSelectNotify.GetDaysOnWeekIndexByDate(new DateTime(2026, 12, day));

            Assert.Equal(week, DaysOnWeekSelectNotify.GetTypeDaysOnWeekByIndex(index));
        }

        [Fact]
        public void EachDayOfWeekMapsToItsTaskSchedulerBit()
        {
            // Enum.GetValues orders DayOfWeek by value with Sunday first, so the bits run from
            // Sunday 1 up to Saturday 64.
            IEnumerable<int> bits = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
                .Select(d => (int)DaySelectNotify.GetTypeDaysByDayOfWeek(d));

            Assert.Equal(new[] { 1, 2, 4, 8, 16, 32, 64 }, bits);
        }

        [Fact]
        public void SavedRegistryValueReadsBackAndAnAbsentOneLeavesTheDefault()
        {
            // A fresh GUID keeps this key apart from real settings and from earlier runs.
            string section = "ASCIIExportScheduler.Tests " + Guid.NewGuid();
            try
            {
                RegHelpers.SaveRegistryString(section, "ASCIISched_Height", "420");
                double height = 373, width = 624, top = 10;

                RegHelpers.ReadRegistryDouble(section, "ASCIISched_Height", ref height);
                RegHelpers.ReadRegistryDouble(section, "ASCIISched_Width", ref width);
                // Width has no value in an existing key, and Top's key does not exist at all; both
                // are expected to keep the value passed in.
                RegHelpers.ReadRegistryDouble(section + " absent", "ASCIISched_Top", ref top);

                Assert.Equal(new[] { 420.0, 624, 10 }, new[] { height, width, top });
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + section);
            }
        }
    }
}
