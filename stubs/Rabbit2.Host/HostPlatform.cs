// Part of the host stand-in: sets up Xamarin.Forms and the platform classes, as Forms.Init and the phone head do.
using Rabbit2.Services.CrossInterfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rabbit2.Host
{
    public static class HostPlatform
    {
        static readonly object gate = new object();
        static bool done;

        /// <summary>
        /// Starts the main thread, sets the Xamarin.Forms platform services and registers the
        /// ICross* classes in DependencyService. Later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (gate)
            {
                if (done) return;
                done = true;

                MainThread.Start();
                Device.PlatformServices = new PlatformServices();
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();

                DependencyService.Register<ICrossSystemIO, SystemIO>();
                DependencyService.Register<ICrossEncDec, EncDec>();
                DependencyService.Register<ICrossGps, GpsReceiver>();
                DependencyService.Register<ICrossSounds, Sounds>();
                DependencyService.Register<ICrossBluetoothV2, BluetoothV2>();
                DependencyService.Register<ICrossBleServer, BleServer>();
                DependencyService.Register<ICrossKeyboard, Keyboard>();
            }
        }
    }
}
