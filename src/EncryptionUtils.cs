/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as Base64, always 24
 * characters. The preference store uses the result as its stored key.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class EncryptionUtils
{
    public static string GenerateMD5(string input)
    {
		string output = input;

        using (MD5 md5 = MD5.Create())
        {
			byte[] inputBytes = Encoding.UTF8.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			output = Convert.ToBase64String(hash);
        }

		return output;
    }
}
