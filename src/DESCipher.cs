/*
 * Encrypts UTF-8 text with DES under a key that PBKDF2 derives from the stored password, using a
 * fresh random IV as the salt, and decrypts that output back to text. Encrypt writes the IV in
 * front of the ciphertext. Decrypt reads that IV back, derives the same key and decrypts the rest.
 * The string overloads only wrap the byte versions in Base64. Each cipher object holds one
 * provider, and its IV is regenerated on every encryption.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public class DESCipher : ISymmetricCipher
{
    #region Constants

    private const int kIterations = 1000;
    
    public static readonly byte kDESCipherV1 = 0;
    public static readonly byte kDefaultCipherVersion = kDESCipherV1;

    #endregion

    #region Public Methods

    public DESCipher(string password, byte version,  int iterations = kIterations) 
	{
	    mServiceProvider = new DESCryptoServiceProvider();
		mPassword = Encoding.UTF8.GetBytes(password);
		mIterations = kIterations;
	}

    public DESCipher(byte[] password, byte version, int iterations = kIterations)
    {
        mServiceProvider = new DESCryptoServiceProvider();
        mPassword = password;
        mIterations = kIterations;
    }

	public void Encrypt(string plainText, out byte[] encryptedData)
    {
        byte[] plainTextbytes = Encoding.UTF8.GetBytes(plainText);

        // A new IV on each call also serves as the PBKDF2 salt, so equal plaintexts get different
        // keys and different output.
        mServiceProvider.GenerateIV();
        var pbkdf2 = new Rfc2898DeriveBytes(mPassword, mServiceProvider.IV, mIterations);

        // KeySize is in bits; for DES it is 64, so 64 / 8 = 8 key bytes are drawn from the
        // derivation.
        var key = pbkdf2.GetBytes(mServiceProvider.KeySize/8);

        using (MemoryStream memStream = new MemoryStream())
        {
			// The IV is stored unencrypted ahead of the ciphertext. Decrypt reads exactly
			// IV.Length bytes from the front, so this layout must stay in step with it.
			memStream.Write(mServiceProvider.IV, 0, mServiceProvider.IV.Length);

            using (CryptoStream cs = new CryptoStream(memStream, mServiceProvider.CreateEncryptor(key, mServiceProvider.IV), CryptoStreamMode.Write))
            {
                cs.Write(plainTextbytes, 0, plainTextbytes.Length);
                // FlushFinalBlock pads and writes the last block into the memory stream before
                // ToArray copies the result.
                cs.FlushFinalBlock();
            }

            encryptedData = memStream.ToArray();
        }
    }
	
	public void Encrypt(string plainText, out string base64EncryptedData)
    {
		byte[] encryptedData;

		Encrypt(plainText, out encryptedData);

        base64EncryptedData = Convert.ToBase64String(encryptedData);
    }

    public bool Decrypt(byte[] encryptedData, out string plainText)
    {
        using (MemoryStream memStream = new MemoryStream(encryptedData))
        {
			// Only the provider's IV length is used here (8 bytes for DES), and it must match the
			// prefix that Encrypt wrote.
			var ivStringBytes = new byte[mServiceProvider.IV.Length];
			memStream.Read(ivStringBytes, 0, ivStringBytes.Length);

			var pbkdf2 = new Rfc2898DeriveBytes(mPassword, ivStringBytes, mIterations);

			var key = pbkdf2.GetBytes(mServiceProvider.KeySize/8);

            // The stream now sits just past the IV, so the decryptor reads only the ciphertext
            // that follows it.
            using (CryptoStream cs = new CryptoStream(memStream, mServiceProvider.CreateDecryptor(key, ivStringBytes), CryptoStreamMode.Read))
            {
                using (StreamReader sr = new StreamReader(cs))
                {
                    plainText = sr.ReadToEnd();
                }
            }
        }

		return true;
    }

    public bool Decrypt(string base64EncryptedData, out string plainText)
    {
        var encryptedData = Convert.FromBase64String(base64EncryptedData);

		return Decrypt(encryptedData, out plainText);
    }

    #endregion

    #region Private Data

    private DESCryptoServiceProvider mServiceProvider;
    private byte[] mPassword;
    private int mIterations;

    #endregion
}
