// Stand-in for the Xamarin.Essentials package: fixed values of a desktop host for the device and its display.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => "Desktop";
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080);
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double height)
        {
            Height = height;
        }

        /// <summary>
        /// Pixels.
        /// </summary>
        public double Height { get; }
    }
}
