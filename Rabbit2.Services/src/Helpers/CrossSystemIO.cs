using System.IO;
using Rabbit2.Services.CrossInterfaces;
using Xamarin.Forms;

namespace Rabbit2.Services.Helpers
{
    /// <summary>
    /// The platform's file access, as registered in the DependencyService.
    /// </summary>
    public static class CrossSystemIO
    {
        public static ICrossSystemIO Instance
        {
            get { return DependencyService.Get<ICrossSystemIO>(); }
        }

        /// <summary>
        /// Replaces every character a file name can't hold with '_'.
        /// </summary>
        public static string ConvertToFileName(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            return name;
        }
    }
}
