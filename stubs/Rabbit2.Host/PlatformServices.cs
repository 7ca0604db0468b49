// Part of the host stand-in: the Xamarin.Forms platform services a phone head would give (main thread, timers, named sizes).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rabbit2.Host
{
    internal class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainThread.IsCurrent;

        public string RuntimePlatform => "Linux";

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        // Like Device.StartTimer on a phone: the callback runs on the main thread, again after
        // each interval for as long as it returns true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                var again = true;
                while (again)
                {
                    await Task.Delay(interval);
                    var tick = new TaskCompletionSource<bool>();
                    MainThread.Post(() => tick.SetResult(callback()));
                    again = await tick.Task;
                }
            });
        }

        public Ticker CreateTicker()
        {
            return new HostTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        // Font sizes of a phone, as plain numbers.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The host has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("[device] open " + uri);
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        // Nothing is drawn, so a native view has no size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest();
        }
    }

    // Drives Xamarin.Forms animations: about 60 signals a second on the main thread while enabled.
    internal class HostTicker : Ticker
    {
        CancellationTokenSource running;

        protected override void EnableTimer()
        {
            running = new CancellationTokenSource();
            var token = running.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(16);
                    MainThread.Post(() => SendSignals());
                }
            });
        }

        protected override void DisableTimer()
        {
            running?.Cancel();
        }
    }

    // The screen of a phone held upright; measuring a ListView or an AbsoluteLayout reads it.
    internal class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    // The system styles a phone head gives to Application; the host has none.
    internal class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
