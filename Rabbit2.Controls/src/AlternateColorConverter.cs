/*
 * Maps an integer row index to a row background color: even indexes give white (#FFFFFF), odd ones
 * give light grey (#F2F2F2).
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Rabbit2.Controls
{
    /// <summary>
    /// Converter to set alterante color to rows
    /// </summary>
    public class AlternateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return (int)value % 2 == 0 ? Color.FromHex("#FFFFFF") : Color.FromHex("#F2F2F2");
            }
            catch
            {
                // A value that isn't a boxed int, such as null, makes the cast throw, so no color
                // is returned.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
