/*
 * Subclasses ScrollView without adding anything, giving it a separate type.
 */
using Rabbit2.Services.Models;
using Xamarin.Forms;

namespace Rabbit2.Controls.Renders
{
    public class ScrollViewFocused : ScrollView 
    {
    }
}
