// Part of the host stand-in: the phone's on-screen keyboard (ICrossKeyboard); it prints what it is asked to do.
using System;
using Rabbit2.Services.CrossInterfaces;

namespace Rabbit2.Host
{
    public class Keyboard : ICrossKeyboard
    {
        public void Show()
        {
            Console.WriteLine("[keyboard] show");
        }

        public void Hide()
        {
            Console.WriteLine("[keyboard] hide");
        }
    }
}
