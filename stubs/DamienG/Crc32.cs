// Stand-in for DamienG's Crc32 (DamienG.Security.Cryptography): hands on to System.IO.Hashing's CRC-32.
namespace DamienG.Security.Cryptography
{
    public class Crc32
    {
        public static uint Compute(byte[] buffer) => System.IO.Hashing.Crc32.HashToUInt32(buffer);
    }
}
