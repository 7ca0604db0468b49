/*
 * A three-field hours, minutes and seconds entry. Each edit is parsed and range-checked, and
 * invalid edits are reverted. Completed moves focus from hours to minutes to seconds, and Value
 * reads or writes all three fields as one TimeSpan.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimePicker : ContentView
    {
        public TimeSpan Value
        {
            get
            {
                // Validation allows hours up to 24, so a result such as 24:00:00 equals one whole
                // day.
                return new TimeSpan(
                    Convert.ToInt32(numHH.Text),
                    Convert.ToInt32(numMM.Text),
                    Convert.ToInt32(numSS.Text));
            }
            set
            {
                // Hours excludes whole days: a 25-hour TimeSpan writes 1 to the hours field.
                numHH.Text = value.Hours.ToString();
                numMM.Text = value.Minutes.ToString();
                numSS.Text = value.Seconds.ToString();
            }
        }

        public Color TextColor
        {
            // Only the hours entry is read, since the setter gives all nine color properties the
            // same value.
            get { return numHH.TextColor; }
            set
            {
                lblHH.TextColor = value;
                lblMM.TextColor = value;
                lblSS.TextColor = value;

                numHH.TextColor = value;
                numMM.TextColor = value;
                numSS.TextColor = value;

                numHH.PlaceholderColor = value;
                numMM.PlaceholderColor = value;
                numSS.PlaceholderColor = value;
            }
        }

        public TimePicker()
        {
            InitializeComponent();

            numHH.TextChanged += NumHH_TextChanged;
            numMM.TextChanged += NumMM_TextChanged;
            numSS.TextChanged += NumSS_TextChanged;

            numHH.Completed += (sender, e) =>
            {
                numMM.Focus();
            };
            numMM.Completed += (sender, e) =>
            {
                numSS.Focus();
            };
            numSS.Completed += (sender, e) =>
            {
                numSS.Unfocus();
            };
        }

        public void SetFocus()
        {
            numHH.Focus();
        }

        private void NumHH_TextChanged(object sender, TextChangedEventArgs e)
        {
            Num_TextChangedValidate(numHH, e, 0, 24);
        }

        private void NumMM_TextChanged(object sender, TextChangedEventArgs e)
        {
            Num_TextChangedValidate(numMM, e, 0, 59);
        }

        private void NumSS_TextChanged(object sender, TextChangedEventArgs e)
        {
            Num_TextChangedValidate(numSS, e, 0, 59);
        }

        private void Num_TextChangedValidate(Entry num, TextChangedEventArgs e, int min, int max)
        {
            var valid = false;

            // The "0" prefix makes empty text parse as 0 and makes a sign fail to parse: "-5"
            // becomes "0-5" and is reverted. Writing intValue back strips leading zeros, so "07"
            // shows as "7".
            if (int.TryParse("0" + e.NewTextValue, out int intValue))
            {
                if (intValue >= min && intValue <= max)
                {
                    num.Text = intValue.ToString();
                    valid = true;
                }
            }

            if (!valid)
            {
                // An out-of-range edit reverts to the previous text: typing "60" in minutes leaves
                // "6".
                num.Text = e.OldTextValue;
            }
        }
    }
}
