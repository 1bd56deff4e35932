/*
 * Configures the envelope manager with a fixed signature, DES as the default type, version zero, a
 * fixed password and the DES cipher's default cipher version. It supplies one DES cipher for that
 * type and version only. That cipher is created on first need and reused afterwards. Its password
 * is XORed byte by byte with the UTF-8 bytes of this class's full type name before the cipher is
 * built.
 */
using System;

public class SundownEncryptionManager : EncryptionManager<SundownEncryptionManager>
{
    private const UInt64 kHeaderSignature = 15652940156406124547UL;

    private DESCipher mCachedStream;

    private readonly byte kVersion = new byte();

    private readonly byte[] kPassword = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

    protected override UInt64 GetEncryptionSignature()
    {
        return kHeaderSignature;
    }

    protected override byte GetDefaultType()
    {
        return Convert.ToByte(EncryptionType.DES);
    }

    protected override byte GetDefaultVersion()
    {
        return kVersion;
    }

    protected override byte GetDefaultCipherVersion()
    {
        return DESCipher.kDefaultCipherVersion;
    }

    protected override byte[] GetPassword()
    {
        return kPassword;
    }

    protected override ISymmetricCipher GetCipher(byte[] password, byte type, byte version)
    {
		// Any other type or version gets null, which makes the base class store or return text
		// unencrypted.
		bool isEncrypted = type == Convert.ToByte(EncryptionType.DES) && kVersion == version;

        if (isEncrypted)
        {
	        if (mCachedStream == null)
	        {
	            mCachedStream = new DESCipher(Jumble(password), kVersion);
	        }
        }

		return isEncrypted ? mCachedStream : null;
    }

	private byte[] Jumble(byte[] password)
    {
        Type type = this.GetType();

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(type.FullName);

        byte[] output = new byte[password.Length];

        // bytes[i] is read for each password byte, so the type name's UTF-8 length must be at
        // least the password length, which is 8 here.
        for (byte i = 0; i < password.Length; ++i)
        {
			output[i] = Convert.ToByte(password[i] ^ bytes[i]);
        }

		return output;
    }
}
