using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
    /// <summary>
    /// All of our controls have (nearly) the same code for their
    /// constructors. Rather than copying and pasting the same code
    /// into each control, I made this a base control.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyContentPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Fixed culture so formatting ignores the device locale.
        /// </summary>
        protected CultureInfo _enUS = new CultureInfo("en-US");

        public MyContentPage()
        {
            // Loads the XAML that turns on the iOS safe area for every derived page.
            InitializeComponent();
        }

        #region IDisposable Support

        public virtual void Dispose()
        {
        }
        #endregion
    }
}
