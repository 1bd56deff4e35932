/*
 * Wraps text in an envelope and Base64-encodes the whole result. The envelope is a 10-byte header
 * followed by the cipher output. The header holds a 64-bit signature, a type byte, and one byte
 * that packs the version in its low nibble and the cipher version in its high nibble. Subclasses
 * supply the signature, the defaults, the password, and a cipher for a given type and version. The
 * header's type and version choose the cipher when encrypting and when decrypting. Decrypt passes
 * through text that is not Base64 or lacks the signature, so plain values can coexist with
 * encrypted ones.
 */
using System;
using System.IO;

public abstract class EncryptionManager<T> where T : EncryptionManager<T>, new()
{
    /// <summary>
    /// In-memory form of the header; Version and CipherVersion each survive serialization only in 4
    /// bits, so the range is 0 to 15.
    /// </summary>
    protected class EncryptionHeader
    {
        public UInt64 Signature;
        public byte Type;
        public byte Version;
        public byte CipherVersion;
    }

    /// <summary>
    /// 8 signature bytes, one type byte and one packed version byte, matching what
    /// SerializeEncryptionHeader writes.
    /// </summary>
    private const int kHeaderSize = 10;

    public bool IsEncrypted(string data)
    {
        bool isEncrypted = false;

        // Any exception, such as invalid Base64, is swallowed and reported as not encrypted.
        try
        {
            byte[] plainBytes = Convert.FromBase64String(data);

            isEncrypted = IsValidHeader(DeserializeEncryptionHeader(plainBytes));
        }
        catch
        {
        }

        return isEncrypted;
    }

    public string Encrypt(string plainText)
    {
        return Encrypt(plainText, GetDefaultType(), GetDefaultVersion(), GetDefaultCipherVersion());
    }

    public string Encrypt(string plainText, byte type, byte version, byte cipherVersion)
    {
        EncryptionHeader header = CreateEncryptionHeader(type, version, cipherVersion);

        return Encrypt(header, plainText);
    }

    public string Decrypt(string encryptedText)
    {
        string decryptedText;

        long offset;
        byte[] encryptedBytes;

        try
        {
            encryptedBytes = Convert.FromBase64String(encryptedText);
        }
        catch (FormatException)
        {
            // Input that is not Base64 is returned unchanged and treated as stored plaintext.
            return encryptedText;
        }

        // For input shorter than 10 bytes, the header keeps its default field values and offset
        // stays 0.
        EncryptionHeader header = DeserializeEncryptionHeader(encryptedBytes, out offset);

        if (IsValidHeader(header))
        {
            // The Type and Version from the stored header pick the cipher, so data is routed by
            // its own header rather than by the current defaults.
            ISymmetricCipher cipher = GetCipher(GetPassword(), header.Type, header.Version);

            if (cipher != null)
            {
                // The cipher receives only the bytes after the header; for example, 50 decoded
                // bytes with offset 10 give 40 cipher bytes.
                int length = encryptedBytes.Length - (int)offset;

                byte[] encryptedDataBytes = new byte[length];
                Buffer.BlockCopy(encryptedBytes, (int)offset, encryptedDataBytes, 0, length);

                try
                {
                    cipher.Decrypt(encryptedDataBytes, out decryptedText);
                }
                catch (System.Exception)
                {
                    // A cipher failure yields an empty string rather than the input, unlike the
                    // other fallback branches.
                    decryptedText = string.Empty;
                }
            }
            else
            {
                // When no cipher exists for this type and version, the original Base64 text is
                // returned as is.
                decryptedText = encryptedText;
            }
        }
        else
        {
            decryptedText = encryptedText;
        }

        return decryptedText;
    }

	protected string Encrypt(EncryptionHeader header, string plainText)
    {
        string encryptedText;

        byte[] headerBytes = SerializeEncryptionHeader(header);

        ISymmetricCipher cipher = GetCipher(GetPassword(), header.Type, header.Version);
        
        if (cipher != null)
        {
            byte[] encryptedTextBytes;
            cipher.Encrypt(plainText, out encryptedTextBytes);

            byte[] encryptedBytes = new byte[headerBytes.Length + encryptedTextBytes.Length];
            Buffer.BlockCopy(headerBytes, 0, encryptedBytes, 0, headerBytes.Length);
            Buffer.BlockCopy(encryptedTextBytes, 0, encryptedBytes, headerBytes.Length, encryptedTextBytes.Length);

            encryptedText = Convert.ToBase64String(encryptedBytes);
        }
        else
        {
            // Without a cipher, the plaintext is stored without encryption and without a header.
            // Decrypt returns such text unchanged when it is not Base64 or lacks the signature.
            encryptedText = plainText;
        }

        return encryptedText;
    }

    protected bool IsValidHeader(EncryptionHeader header)
    {
        // Only the signature is compared here; an unsupported type or version shows up later as
        // GetCipher returning null.
        return header.Signature == GetEncryptionSignature();
    }

    protected EncryptionHeader CreateEncryptionHeader(byte type, byte version, byte cipherVersion)
    {
        EncryptionHeader header = new EncryptionHeader();

        header.Signature = GetEncryptionSignature();
        header.Type = type;
        header.Version = version;
        header.CipherVersion = cipherVersion;

        return header;
    }

    protected byte[] SerializeEncryptionHeader(EncryptionHeader header)
    {
        byte[] output = null;

        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(header.Signature);
                bw.Write(header.Type);
                // Version keeps its low 4 bits and CipherVersion is shifted into the high nibble;
                // for example, version 3 and cipher version 1 pack to 0x13. Values above 15 lose
                // bits.
                bw.Write((byte)((header.Version & 0xF) | (byte)(header.CipherVersion << 4)));

                // The array is taken after all three writes; BinaryWriter writes the UInt64
                // little-endian, giving 10 bytes in total.
                output = ms.ToArray();
            }
        }

        return output;
    }

    protected EncryptionHeader DeserializeEncryptionHeader(byte[] data)
    {
        EncryptionHeader output = new EncryptionHeader();

        // Shorter input is not read, and the header is returned with every field at its default.
        if (data.Length >= kHeaderSize) 
        {
            using (MemoryStream ms = new MemoryStream(data, false)) 
            {
                using (BinaryReader br = new BinaryReader(ms)) 
                {
                    output.Signature = br.ReadUInt64();
                    output.Type = br.ReadByte();

                    byte temp = br.ReadByte();

                    output.Version = (byte)(temp & 0xF);
                    // Reverses the packing: 0x13 gives Version 3 and CipherVersion 1.
                    output.CipherVersion = (byte)(temp >> 4);
                }
            }
        }

        return output;
    }

    protected EncryptionHeader DeserializeEncryptionHeader(byte[] data, out long offset)
    {
        EncryptionHeader output = new EncryptionHeader();

        if (data.Length >= kHeaderSize)
        {
            using (MemoryStream ms = new MemoryStream(data, false))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    output.Signature = br.ReadUInt64();
                    output.Type = br.ReadByte();

                    byte temp = br.ReadByte();

                    output.Version = (byte)(temp & 0xF);
                    output.CipherVersion = (byte)(temp >> 4);

                    // Position is 10 after the reads, which marks where the cipher data starts.
                    offset = ms.Position;
                }
            }
        }
        else
        {
            offset = 0;
        }

        return output;
    }

    protected abstract UInt64 GetEncryptionSignature();

    protected abstract byte GetDefaultType();

    protected abstract byte GetDefaultVersion();

    protected abstract byte GetDefaultCipherVersion();

    protected abstract ISymmetricCipher GetCipher(byte[] password, byte type, byte version);

    protected abstract byte[] GetPassword();

    private static T sInstance;
    /// <summary>
    /// Created on first access; each closed EncryptionManager&lt;T&gt; type has its own static
    /// instance.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (EncryptionManager<T>.sInstance == null)
            {
                EncryptionManager<T>.sInstance = new T();
            }

            return EncryptionManager<T>.sInstance;
        }
    }
}
