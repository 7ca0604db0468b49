// Stand-in for the Syncfusion SfGauge package: a gauge scale, its tick settings and its pointers, as values only.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    /// <summary>
    /// Each setting is only kept: no rim, ticks, labels or pointers are drawn from these values,
    /// while Syncfusion's scale renders all of them on the gauge.
    /// </summary>
    public class Scale : BindableObject
    {
        public static readonly BindableProperty NumberOfDecimalDigitsProperty = BindableProperty.Create(nameof(NumberOfDecimalDigits), typeof(int), typeof(Scale), 0);
        public static readonly BindableProperty StartAngleProperty = BindableProperty.Create(nameof(StartAngle), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty SweepAngleProperty = BindableProperty.Create(nameof(SweepAngle), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(ScaleDirection), typeof(Scale), ScaleDirection.Clockwise);
        public static readonly BindableProperty RimThicknessProperty = BindableProperty.Create(nameof(RimThickness), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty RimColorProperty = BindableProperty.Create(nameof(RimColor), typeof(Color), typeof(Scale), Color.Default);
        public static readonly BindableProperty ShowRimProperty = BindableProperty.Create(nameof(ShowRim), typeof(bool), typeof(Scale), false);
        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor), typeof(Color), typeof(Scale), Color.Default);
        public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty LabelOffsetProperty = BindableProperty.Create(nameof(LabelOffset), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty StartValueProperty = BindableProperty.Create(nameof(StartValue), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty EndValueProperty = BindableProperty.Create(nameof(EndValue), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty IntervalProperty = BindableProperty.Create(nameof(Interval), typeof(double), typeof(Scale), 0.0);
        public static readonly BindableProperty LabelPostfixProperty = BindableProperty.Create(nameof(LabelPostfix), typeof(string), typeof(Scale), null);
        public static readonly BindableProperty MinorTicksPerIntervalProperty = BindableProperty.Create(nameof(MinorTicksPerInterval), typeof(int), typeof(Scale), 0);
        public static readonly BindableProperty MajorTickSettingsProperty = BindableProperty.Create(nameof(MajorTickSettings), typeof(TickSettings), typeof(Scale), null);
        public static readonly BindableProperty MinorTickSettingsProperty = BindableProperty.Create(nameof(MinorTickSettings), typeof(TickSettings), typeof(Scale), null);

        /// <summary>
        /// No label text is formatted from this or from LabelPostfix, unlike Syncfusion, where they
        /// shape the scale's value labels.
        /// </summary>
        public int NumberOfDecimalDigits { get { return (int)GetValue(NumberOfDecimalDigitsProperty); } set { SetValue(NumberOfDecimalDigitsProperty, value); } }
        public double StartAngle { get { return (double)GetValue(StartAngleProperty); } set { SetValue(StartAngleProperty, value); } }
        public double SweepAngle { get { return (double)GetValue(SweepAngleProperty); } set { SetValue(SweepAngleProperty, value); } }
        public ScaleDirection Direction { get { return (ScaleDirection)GetValue(DirectionProperty); } set { SetValue(DirectionProperty, value); } }
        public double RimThickness { get { return (double)GetValue(RimThicknessProperty); } set { SetValue(RimThicknessProperty, value); } }
        public Color RimColor { get { return (Color)GetValue(RimColorProperty); } set { SetValue(RimColorProperty, value); } }
        public bool ShowRim { get { return (bool)GetValue(ShowRimProperty); } set { SetValue(ShowRimProperty, value); } }
        public Color LabelColor { get { return (Color)GetValue(LabelColorProperty); } set { SetValue(LabelColorProperty, value); } }
        public double LabelFontSize { get { return (double)GetValue(LabelFontSizeProperty); } set { SetValue(LabelFontSizeProperty, value); } }
        public double LabelOffset { get { return (double)GetValue(LabelOffsetProperty); } set { SetValue(LabelOffsetProperty, value); } }
        public double StartValue { get { return (double)GetValue(StartValueProperty); } set { SetValue(StartValueProperty, value); } }
        public double EndValue { get { return (double)GetValue(EndValueProperty); } set { SetValue(EndValueProperty, value); } }
        public double Interval { get { return (double)GetValue(IntervalProperty); } set { SetValue(IntervalProperty, value); } }
        public string LabelPostfix { get { return (string)GetValue(LabelPostfixProperty); } set { SetValue(LabelPostfixProperty, value); } }
        public int MinorTicksPerInterval { get { return (int)GetValue(MinorTicksPerIntervalProperty); } set { SetValue(MinorTicksPerIntervalProperty, value); } }
        public TickSettings MajorTickSettings { get { return (TickSettings)GetValue(MajorTickSettingsProperty); } set { SetValue(MajorTickSettingsProperty, value); } }
        public TickSettings MinorTickSettings { get { return (TickSettings)GetValue(MinorTickSettingsProperty); } set { SetValue(MinorTickSettingsProperty, value); } }

        public ObservableCollection<Pointer> Pointers { get; } = new ObservableCollection<Pointer>();
    }

    public enum ScaleDirection
    {
        Clockwise,
        AntiClockwise
    }

    public class TickSettings : BindableObject
    {
        public static readonly BindableProperty LengthProperty = BindableProperty.Create(nameof(Length), typeof(double), typeof(TickSettings), 0.0);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(TickSettings), Color.Default);
        public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(TickSettings), 0.0);

        public double Length { get { return (double)GetValue(LengthProperty); } set { SetValue(LengthProperty, value); } }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }
    }
}
