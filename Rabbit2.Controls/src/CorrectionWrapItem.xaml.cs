/*
 * A Xamarin.Forms view that shows a correction as three labels: signed meters, kilometers, and
 * signed meters per kilometer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CorrectionWrapItem : ContentView
    {
        public CorrectionWrapItem()
        {
            InitializeComponent();
        }

        public CorrectionWrapItem(decimal mts, decimal kms, decimal mpk)
        {
            InitializeComponent();

            // Only positive values get a "+" prefix, because negatives already carry their own
            // minus and zero stays unsigned; for example, 12.34 becomes "+12.3" and 5 becomes
            // "+5".
            this.lblMeters.Text = string.Format("{0}{1}", mts > 0 ? "+" : "", mts.ToString("0.#"));
            this.lblKms.Text = kms.ToString("0.#");
            this.lblMetersPerKm.Text = string.Format("{0}{1}", mpk > 0 ? "+" : "", mpk.ToString("0.##"));
        }
    }
}
