/*
 * Binding converter that turns a boolean into a colour: null gives Transparent, true gives Orange
 * and false gives White. ConvertBack only returns null, so no colour is turned back into a
 * boolean.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Rabbit2.Controls.Helpers
{
    public class LogTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Color.Transparent;
            }
            return ((bool)(value) == true) ? Color.Orange : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
