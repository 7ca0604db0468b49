using System.Linq;
using System.Text;
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using Xamarin.Forms;

namespace Rabbit2.Services
{
    /// <summary>
    /// Encrypts the app's own files and decrypts route-book packages with the platform cipher.
    /// </summary>
    public class EncDecService
    {
        public static EncDecService Instance;

        // The keys of this build (AES: 32-byte key, 16-byte IV); files are only readable by a
        // build with the same keys.
        private static readonly byte[] keyValue = Encoding.ASCII.GetBytes("Rabbit2.Services.EncDecService.K");
        private static readonly byte[] iVValue = Encoding.ASCII.GetBytes("Rabbit2.EncDec.V");

        private readonly ICrossEncDec crossEncDec;

        public EncDecService()
        {
            Instance = this;
            crossEncDec = DependencyService.Get<ICrossEncDec>();
            crossEncDec.SetKeys(keyValue, iVValue);
        }

        public string Encrypt(string text)
        {
            return crossEncDec.Encrypt(text);
        }

        public string Decrypt(string text)
        {
            return crossEncDec.Decrypt(text);
        }

        public byte[] Decrypt(byte[] input)
        {
            return crossEncDec.Decrypt(input);
        }

        /// <summary>
        /// Decrypts in place every .png and .webp image of the folder.
        /// </summary>
        public void DecAllPngWebp(string folder)
        {
            var files = CrossSystemIO.Instance.GetFiles(folder, "*.png").Concat(CrossSystemIO.Instance.GetFiles(folder, "*.webp"));
            foreach (var file in files)
            {
                var decFile = file + ".dec";
                crossEncDec.DecryptFile(file, decFile);
                CrossSystemIO.Instance.FileDelete(file);
                CrossSystemIO.Instance.MoveFile(decFile, file);
            }
        }
    }
}
