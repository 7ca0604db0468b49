/*
 * Adds a two-way bindable SetFocus flag to an Entry. When it turns true and the binding context is
 * a SubStageEditorModel, the model's TxtKmFinFocus flag is cleared and the entry is focused about
 * half a second later.
 */
using Rabbit2.Services.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rabbit2.Controls.Renders
{
    public class DoneEntry : Entry
    {
        public static readonly BindableProperty SetFocusProperty =
    BindableProperty.Create(propertyName: "SetFocus", returnType:
    typeof(bool), declaringType: typeof(DoneEntry),
    defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnEventSetFocus);

        public bool SetFocus
        {
            get { return (bool)GetValue(SetFocusProperty); }
            set { SetValue(SetFocusProperty, value); }
        }

        private static void OnEventSetFocus(BindableObject bindable, object oldValue, object newValue)
        {
            DoneEntry txtEntry = bindable as DoneEntry;
            SubStageEditorModel model = bindable.BindingContext as SubStageEditorModel;

            if (txtEntry != null && model != null && (bool)newValue)
            {
                model.TxtKmFinFocus = false;
                // The delay blocks a pool thread instead of the UI thread, and the focus call is
                // then sent back to the main thread.
                Task.Run(() =>
                {
                    Task.Delay(500).Wait();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        txtEntry?.Focus();
                    });
                });
            }
        }
    }
}
