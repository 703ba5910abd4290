/*
 * Encrypts and decrypts byte arrays held in memory.
 */
namespace PrileVik.Modules.Crypt
{
    public interface IEncDec
    {
        byte[] Encrypt(byte[] clearData);
        byte[] Decrypt(byte[] encryptedData);
    }
}
