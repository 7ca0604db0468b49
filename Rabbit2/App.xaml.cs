using System.Threading;
using Rabbit2.Services;
using Rabbit2.Services.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Rabbit2
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainService.InitDbs(CrossSystemIO.Instance.PathCombineWithRootDir(""));
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
            // The services start from MainService's first timer tick; its started message wires the page.
            _ = new MainService().RunService(CancellationToken.None);
        }
    }
}
