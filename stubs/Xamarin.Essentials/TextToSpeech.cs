// Stand-in for the Xamarin.Essentials package: speech is written to standard output.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text, CancellationToken cancelToken = default(CancellationToken))
        {
            Console.WriteLine("Speak: " + text);
            return Task.CompletedTask;
        }
    }
}
