/*
 * Reformats time text as the user types in an Entry, and is called from its TextChanged handler.
 * It rejects text that is too long and turns '.' and ',' into ':'. It zero-pads single-digit hours
 * and minutes, inserts ':' or '.' after full hh:mm:ss fields, and clears text of four or more
 * characters that TimeSpan cannot parse.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Rabbit2.Controls.Helpers
{
    public class EntryValidators
    {
        public static void FormatValidateTime(Entry entry, TextChangedEventArgs e, int maxLength = 8)
        {
            string text = e.NewTextValue;
            if (text == null)
            {
                return;
            }
            if (text.Length > maxLength)
            {
                // Putting the old text back keeps the length at most maxLength; SfTimeCountdown
                // passes 11.
                entry.Text = e.OldTextValue; return;
            }
            // Until two colons exist, '.' and ',' count as ':'. After that a '.' is kept as the
            // fraction separator.
            if (text.ToCharArray().Count(f => f == ':') < 2)
            {
                text = text.Replace(".", ":").Replace(",", ":");
            }

            var parts = text.Split(':');
            if (parts.Length == 2)
            {
                string hours = parts[0];
                string minutes = parts[1];

                if (hours.Length == 1)
                {
                    text = "0" + hours + ':' + minutes;
                }
            }
            else if (parts.Length == 3)
            {
                string hours = parts[0];
                string minutes = parts[1];
                string seconds = parts[2];

                if (hours.Length == 1)
                {
                    hours = "0" + hours;
                    text = hours + ':' + minutes + ':' + seconds;
                }
                if (minutes.Length == 1)
                {
                    text = hours + ":0" + minutes + ':' + seconds;
                }
            }


            // Inserts the next separator once a digit follows a full field: "123" becomes "12:3",
            // "12:345" becomes "12:34:5", and "12:34:567" becomes "12:34:56.7".
            if (text.Length == 3 && !text.EndsWith(":") && !text.EndsWith(".") && !text.EndsWith(","))
            {
                text = text.Substring(0, 2) + ':' + text.Substring(2);
            }
            else if (text.Length == 6 && !text.EndsWith(":") && !text.EndsWith(".") && !text.EndsWith(","))
            {
                text = text.Substring(0, 5) + ':' + text.Substring(5);
            }
            else if (text.Length == 9 && !text.EndsWith(":") && !text.EndsWith(".") && !text.EndsWith(","))
            {
                text = text.Substring(0, 8) + '.' + text.Substring(8);
            }

            if (text != e.NewTextValue)
            {
                // Setting Text raises TextChanged again, so the rewritten text goes through this
                // method once more before it reaches the parse check.
                entry.Text = text; return;
            }

            if (text.Length >= 4 && !text.EndsWith(":") && !text.EndsWith(".") && !text.EndsWith(","))
            {
                if (!TimeSpan.TryParse(text, out _))
                {
                    // The "00:" fallback reads two fields as minutes:seconds. "45:10" fails as
                    // hours but passes as 0:45:10, while "99:99" fails both and is cleared.
                    if (!TimeSpan.TryParse("00:" + text, out _))
                    {
                        entry.Text = ""; return;
                    }
                }
            }
        }
    }
}
