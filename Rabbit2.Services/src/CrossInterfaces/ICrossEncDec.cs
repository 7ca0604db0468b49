/*
 * Contract for key-and-IV encryption: SetKeys supplies both, then byte arrays, strings or whole
 * files are encrypted or decrypted.
 */
namespace Rabbit2.Services.CrossInterfaces
{
    public interface ICrossEncDec
    {
        void SetKeys(byte[] keyValue, byte[] iVValue);
        byte[] Decrypt(byte[] input);
        string Decrypt(string text);
        void DecryptFile(string inputFile, string outputFile);
        string Encrypt(string text);
        void EncryptFile(string inputFile, string outputFile);
    }
}
