/*
 * Formats a decimal as text with at most three fractional digits, and parses entered text back,
 * accepting either comma or dot as the separator.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Rabbit2.Controls
{
    public class DecimalConverter : IValueConverter
    {
        private readonly static CultureInfo enUS = new CultureInfo("en-US");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }

            // For example, 2.5000m shows as 2.5, formatted in the current culture.
            return ((decimal)value).ToString("0.###");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var txtValue = value as string;

            if (string.IsNullOrEmpty(txtValue))
            {
                return null;
            }

            // This lets "1,5" parse as 1.5 under the en-US rules below.
            txtValue = txtValue.Replace(",", ".");

            if (decimal.TryParse(txtValue, NumberStyles.Any, enUS, out var decimalValue))
            {
                return decimalValue;
            }

            // Unparsable text yields int 0, not a decimal.
            return 0;

        }
    }
}
