/*
 * Encrypts or decrypts one file into another by path.
 */
namespace PrileVik.Modules.Crypt
{
    public interface IEncDecFile
    {
        void Encrypt(string sourceFile, string destinyFile);
        void Decrypt(string sourceFile, string destinyFile);
    }
}
