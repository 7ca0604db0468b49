// Part of the host stand-in: the phone's sound player (ICrossSounds); it prints what it is asked to play.
using System;
using Rabbit2.Services.CrossInterfaces;

namespace Rabbit2.Host
{
    public class Sounds : ICrossSounds
    {
        public void Initialize()
        {
            Console.WriteLine("[sound] initialize");
        }

        public void PrepareSound(string key, String fileName)
        {
            Console.WriteLine("[sound] prepare " + key + " = " + fileName);
        }

        public void Play(string key)
        {
            Console.WriteLine("[sound] play " + key);
        }
    }
}
