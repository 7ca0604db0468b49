// Stand-in for Xamarin.Essentials' Battery: a desktop host on mains power reads as full.
namespace Xamarin.Essentials
{
    public static class Battery
    {
        public static double ChargeLevel => 1.0;
    }
}
