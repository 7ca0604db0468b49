/*
 * Fades a view out, keeps it hidden, then fades it back in and calls onFinish. Each of the three
 * animations starts from the finished callback of the one before it, so the total time is
 * fadeDuration + duration + fadeDuration, e.g. 250 + 1000 + 250 = 1500 ms.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Rabbit2.Controls.Helpers
{
    internal class Animations
    {
        internal static void FadeOutIn(View view, uint duration, uint fadeDuration, EventHandler onFinish)
        {
            view.Animate("FadeOutIn", x =>
            {
                view.Opacity = 1 - x;
            }, 16U, fadeDuration, null, delegate (double d0, bool b0)
            {
                // The empty callback changes nothing, so this step only waits duration ms while
                // the opacity stays at 0.
                view.Animate("FadeOutIn", delegate (double x)
                {
                }, 16U, duration, null, delegate (double d1, bool b1)
                {
                    view.Animate("FadeOutIn", delegate (double x)
                    {
                        view.Opacity = x;
                    }, 16U, fadeDuration, null, delegate (double d2, bool b2)
                    {
                        if (onFinish != null)
                        {
                            onFinish(null, null);
                        }
                    }, null);
                }, null);
            }, null);
        }
    }
}
