/*
 * Holds a product key as two 32-bit halves, where the second half is meant to equal a hash of the
 * first half together with a GUID. FromGuidAndSeed computes that hash to build a key, and IsValid
 * recomputes it to check one. Keys move between text, an 8-byte array and the two halves: TryParse
 * filters text to hex digits, reads 8 bytes and hands them to the byte constructor, and ToString
 * writes them back as four dash-separated groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DraviDor.Model
{
    public class ProductKey
    {
        private const uint FNVOffset32 = 2166136261;
        private const uint FNVPrime32 = 16777619;
        private UInt32 x;
        private UInt32 y;

        public uint X { get { return x; } }
        public uint Y { get { return y; } }

        /// <summary>
        /// Computes 32-bit FNV-1: for each byte the hash is first multiplied by the prime, wrapping
        /// around in uint, and then XORed with the byte.
        /// </summary>
        public static UInt32 FNV_1_32bit(byte[] bytes)
        {
            UInt32 hash = FNVOffset32;
            foreach (Byte b in bytes)
            {
                hash *= FNVPrime32;
                hash = hash ^ b;
            }
            return hash;
        }

        public ProductKey(UInt32 x, UInt32 y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            byte[] key = this.ToByteArray();
            return string.Format("{0:X2}{1:X2}-{2:X2}{3:X2}-{4:X2}{5:X2}-{6:X2}{7:X2}", key[0], key[1], key[2], key[3], key[4], key[5], key[6], key[7]);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProductKey;
            if(other == null)
            {
                return false;
            }
            if(this.x != other.x)
            {
                return false;
            }
            else if(this.y != other.y)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode();
        }

        /// <summary>
        /// x is read little-endian from bytes 0 to 3 and y big-endian from bytes 4 to 7, matching
        /// ToByteArray so the two round-trip.
        /// </summary>
        public ProductKey(byte[] bytes)
        {
            if (bytes.Length != 8) { throw new ArgumentException("Byte array must have exactly 8 elements"); }


            x = (uint)(bytes[0]);
            x |= ((uint)(bytes[1])) << 8;
            x |= ((uint)(bytes[2])) << 16;
            x |= ((uint)(bytes[3])) << 24;

            y = (uint)(bytes[7]);
            y |= ((uint)(bytes[6])) << 8;
            y |= ((uint)(bytes[5])) << 16;
            y |= ((uint)(bytes[4])) << 24;
        }

        /// <summary>
        /// Example: x = 0x12345678 and y = 0xAABBCCDD give 78 56 34 12 AA BB CC DD, which ToString
        /// shows as 7856-3412-AABB-CCDD.
        /// </summary>
        public byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>();

            bytes.Add((byte)(x));
            bytes.Add((byte)(x >> 8));
            bytes.Add((byte)(x >> 16));
            bytes.Add((byte)(x >> 24));

            bytes.Add((byte)(y >> 24));
            bytes.Add((byte)(y >> 16));
            bytes.Add((byte)(y >> 8));
            bytes.Add((byte)(y));

            return bytes.ToArray();
        }

        public bool IsValid(Guid guid)
        {
            var y2 = ProductKey.HashFunction(guid, x);
            return y == y2;
        }

        public static ProductKey FromGuidAndSeed(Guid guid, UInt32 x)
        {
            var y = ProductKey.HashFunction(guid, x);
            return new ProductKey(x, y);
        }

        /// <summary>
        /// Hashes 20 bytes: x in little-endian order, followed by the 16 reordered GUID bytes.
        /// </summary>
        private static uint HashFunction(Guid guid, UInt32 x)
        {
            var rawBytes = new List<byte>();
            rawBytes.Add((byte)(x));
            rawBytes.Add((byte)(x >> 8));
            rawBytes.Add((byte)(x >> 16));
            rawBytes.Add((byte)(x >> 24));
            rawBytes.AddRange(ProductKey.GetGuidBytes(guid));
            return ProductKey.FNV_1_32bit(rawBytes.ToArray());
        }

        private static byte[] GetGuidBytes(Guid guid)
        {
            // Guid.ToByteArray stores the first three GUID fields little-endian; these swaps
            // reverse the 4-byte field and both 2-byte fields, so the bytes follow the GUID's
            // written order.
            byte[] bytes = guid.ToByteArray();
            ByteArraySwap(bytes, 0, 3);
            ByteArraySwap(bytes, 1, 2);
            ByteArraySwap(bytes, 4, 5);
            ByteArraySwap(bytes, 6, 7);
            return bytes;
        }

        private static void ByteArraySwap(byte[] array, int index1, int index2)
        {
            var temp = array[index1];
            array[index1] = array[index2];
            array[index2] = temp;
        }

        private static bool IsValidChar(char c)
        {
            c = char.ToUpper(c);
            if(char.IsDigit(c))
            {
                return true;
            }
            else if(c >= 'A' && c <= 'F')
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static string GetValidChars(string text)
        {
            var builder = new StringBuilder(16);

            for(int i = 0; i < text.Length; i++)
            {
                if(IsValidChar(text[i]))
                {
                    builder.Append(char.ToUpper(text[i]));
                }
            }

            return builder.ToString();
        }

        public static bool TryParse(String text, out ProductKey key)
        {
            if (string.IsNullOrEmpty(text))
            {
                // On failure key is still set, to a zero key, because an out parameter must be
                // assigned.
                key = new ProductKey(0, 0);
                return false;
            }

            // Any character that isn't a hex digit, such as a dash or a space, is dropped and
            // letters are upper-cased, so 7856-3412-aabb-ccdd and 78563412AABBCCDD parse the same.
            text = ProductKey.GetValidChars(text);

            // Exactly 16 hex digits, two per byte, must remain; too few or too many fail.
            if(text.Length != 16)
            {
                key = new ProductKey(0, 0);
                return false;
            }

            byte[] bytes = new byte[8];
            for(int i = 0; i < bytes.Length; i++)
            {
                var str = text[i * 2].ToString() + text[i * 2 + 1].ToString();
                bytes[i] = byte.Parse(str, System.Globalization.NumberStyles.HexNumber);
            }
            key = new ProductKey(bytes);
            return true;
        }
    }
}
