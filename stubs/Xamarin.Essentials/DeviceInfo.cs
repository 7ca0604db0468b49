// Stand-in for the Xamarin.Essentials package: fixed values of a desktop host for the device and its display.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => "Desktop";
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1);
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double height, double density)
        {
            Height = height;
            Density = density;
        }

        /// <summary>
        /// Pixels.
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Pixels per device-independent unit.
        /// </summary>
        public double Density { get; }
    }
}
