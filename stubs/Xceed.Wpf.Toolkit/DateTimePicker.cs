// STAND-IN for the DateTimePicker of the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which no package registry
// here serves: a plain text box that edits a date and time in the current culture's format, with only the
// members the views use (Value, and the toolkit's XAML namespace).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// The date and time typed; null while the text is not one.
        /// </summary>
        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject picker, DependencyPropertyChangedEventArgs e)
        {
            ((DateTimePicker)picker).Text = ((DateTime?)e.NewValue)?.ToString() ?? "";
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            DateTime value;
            Value = DateTime.TryParse(Text, out value) ? value : (DateTime?)null;
        }
    }
}
