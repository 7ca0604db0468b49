// Stand-in for the Syncfusion SfGauge package: the needle and range pointers of a scale, as values only.
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    /// <summary>
    /// The pointers only keep their values: setting Value moves no needle or range bar here, while
    /// Syncfusion's gauge draws each pointer at its Value and redraws it when the value changes.
    /// </summary>
    public abstract class Pointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Pointer), 0.0);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Pointer), Color.Default);
        public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(Pointer), 0.0);

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }
    }

    public class NeedlePointer : Pointer
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(NeedleType), typeof(NeedlePointer), NeedleType.Triangle);
        public static readonly BindableProperty LengthFactorProperty = BindableProperty.Create(nameof(LengthFactor), typeof(double), typeof(NeedlePointer), 0.0);
        public static readonly BindableProperty KnobRadiusProperty = BindableProperty.Create(nameof(KnobRadius), typeof(double), typeof(NeedlePointer), 0.0);
        public static readonly BindableProperty KnobColorProperty = BindableProperty.Create(nameof(KnobColor), typeof(Color), typeof(NeedlePointer), Color.Default);
        public static readonly BindableProperty EnableAnimationProperty = BindableProperty.Create(nameof(EnableAnimation), typeof(bool), typeof(NeedlePointer), false);

        public NeedleType Type { get { return (NeedleType)GetValue(TypeProperty); } set { SetValue(TypeProperty, value); } }
        public double LengthFactor { get { return (double)GetValue(LengthFactorProperty); } set { SetValue(LengthFactorProperty, value); } }
        public double KnobRadius { get { return (double)GetValue(KnobRadiusProperty); } set { SetValue(KnobRadiusProperty, value); } }
        public Color KnobColor { get { return (Color)GetValue(KnobColorProperty); } set { SetValue(KnobColorProperty, value); } }
        /// <summary>
        /// Only stored; nothing animates here, while in Syncfusion the needle sweeps to a new
        /// Value.
        /// </summary>
        public bool EnableAnimation { get { return (bool)GetValue(EnableAnimationProperty); } set { SetValue(EnableAnimationProperty, value); } }
    }

    public enum NeedleType
    {
        Triangle
    }

    public class RangePointer : Pointer
    {
        public static readonly BindableProperty RangeStartProperty = BindableProperty.Create(nameof(RangeStart), typeof(double), typeof(RangePointer), 0.0);

        public double RangeStart { get { return (double)GetValue(RangeStartProperty); } set { SetValue(RangeStartProperty, value); } }
    }
}
