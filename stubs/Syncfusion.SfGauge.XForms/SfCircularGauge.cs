// Stand-in for the Syncfusion SfGauge package: a plain Forms view that holds the circular gauge's scales; nothing draws it.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public class SfCircularGauge : View
    {
        public static readonly BindableProperty GaugeTypeProperty =
            BindableProperty.Create(nameof(GaugeType), typeof(GaugeType), typeof(SfCircularGauge), GaugeType.Default);

        public GaugeType GaugeType
        {
            get { return (GaugeType)GetValue(GaugeTypeProperty); }
            set { SetValue(GaugeTypeProperty, value); }
        }

        public ObservableCollection<Scale> Scales { get; } = new ObservableCollection<Scale>();
    }

    public enum GaugeType
    {
        Default
    }
}
