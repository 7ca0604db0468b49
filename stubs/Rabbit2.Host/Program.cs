// Part of the host stand-in: starts the app as the phone's head would and, in place of a screen, prints the main page's labels.
using System;
using System.Linq;
using Rabbit2.Services;
using Xamarin.Forms;

namespace Rabbit2.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostPlatform.Init();
            AppSettings.ApiBackUrl = Environment.GetEnvironmentVariable("RABBIT2_API_URL");

            // The app is created, started and shown on the main thread, as on the phone.
            Application app = null;
            Device.InvokeOnMainThreadAsync(() =>
            {
                app = new Rabbit2.App();
                app.SendStart();
                app.MainPage.SendAppearing();
            }).GetAwaiter().GetResult();

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                var texts = app.MainPage.Descendants().OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text);
                Console.WriteLine(string.Join(" | ", texts));
                return true;
            });

            while (Console.In.ReadLine() != null)
            {
            }
        }
    }
}
