/*
 * Declares two two-way bindable properties on TulipBuilder, a string Images and a bool ReadOnly,
 * each of which invalidates the view's layout when its value changes.
 */
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;
using Rabbit2.Services;
using Rabbit2.Services.Models;
using Xamarin.Forms;

namespace Rabbit2.Controls
{
    public partial class TulipBuilder : ContentView
    {

        /// <summary>
        /// Defaults to null. The change handler only calls InvalidateLayout and nothing here reads
        /// the new string; setting an equal value raises no change, so it causes no relayout.
        /// </summary>
        public static readonly BindableProperty ImagesProperty = BindableProperty.Create(
            propertyName: "Images",
            returnType: typeof(string),
            declaringType: typeof(TulipBuilder),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                TulipBuilder thisTulipBuilder = (TulipBuilder)bindable;
                thisTulipBuilder.InvalidateLayout();
            });

        /// <summary>
        /// Defaults to false and, like Images, only triggers a layout invalidation when it changes.
        /// </summary>
        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(
            propertyName: "ReadOnly",
            returnType: typeof(bool),
            declaringType: typeof(TulipBuilder),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                TulipBuilder thisTulipBuilder = (TulipBuilder)bindable;
                thisTulipBuilder.InvalidateLayout();
            });


    }
}
