// Stand-in for the SkiaSharp.Views.Forms package: colour conversion between Xamarin.Forms and SkiaSharp.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        public static Color ToFormsColor(this SKColor color)
        {
            return Color.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);
        }

        /// <summary>
        /// Rounds to the nearest byte, where SkiaSharp's own conversion truncates: a component of
        /// 0.5 gives 128 here and 127 there.
        /// </summary>
        static byte ToByte(double component)
        {
            return (byte)Math.Round(component * 255);
        }
    }
}
