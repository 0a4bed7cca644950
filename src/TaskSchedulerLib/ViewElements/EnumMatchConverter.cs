using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TaskSchedulerLib.ViewElements
{
    /// <summary>
    /// Compares a bound enum value with the value named by the converter parameter: true or Visible when they match.
    /// Back from a checked radio button it gives the named value.
    /// </summary>
    public class EnumMatchConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool match = value != null && value.ToString() == (string)parameter;
            if (targetType == typeof(Visibility))
            {
                return match ? Visibility.Visible : Visibility.Collapsed;
            }
            return match;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
