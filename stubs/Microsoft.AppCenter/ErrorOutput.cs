// Stand-in for the Microsoft.AppCenter packages: writes one line to standard error, line breaks inside the text turned into spaces.
using System;

namespace Microsoft.AppCenter
{
    static class ErrorOutput
    {
        public static void WriteLine(string text)
        {
            Console.Error.WriteLine(text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
        }
    }
}
