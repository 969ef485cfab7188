using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flasher.Tests.Helpers
{
    /// <summary>
    /// Writes Intel HEX files for the tests.
    /// </summary>
    internal static class HexFiles
    {
        public static string Record(int type, int address, params byte[] data)
        {
            // Layout: byte count, address high, address low, type, data, checksum. Addresses are
            // cut to 16 bits.
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            // Two's-complement checksum, so all bytes of a record sum to 0 mod 256; Record(1, 0)
            // gives ":00000001FF".
            bytes.Add((byte)-bytes.Sum(b => b));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Data records of 16 bytes for the image at this 16 bit offset.
        /// </summary>
        public static IEnumerable<string> Data(int offset, byte[] image)
        {
            for (int i = 0; i < image.Length; i += 16)
            {
                yield return Record(0, offset + i, image.Skip(i).Take(16).ToArray());
            }
        }

        /// <summary>
        /// An image of length bytes whose info block stores end as its end address.
        /// </summary>
        public static byte[] Image(int length, uint end, byte productCode)
        {
            byte[] image = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();
            // Bytes 0 to 3 hold end in the machine's byte order (little-endian on x86 and ARM),
            // and byte 4 holds the product code.
            BitConverter.GetBytes(end).CopyTo(image, 0);
            image[4] = productCode;
            return image;
        }

        public static string Write(params IEnumerable<string>[] parts)
        {
            // A new file on every call; files are not deleted.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            File.WriteAllLines(path, parts.SelectMany(p => p));
            return path;
        }

        /// <summary>
        /// A loop card image from 0xC000 (02 records), as a hex file.
        /// </summary>
        public static string LoopCard(byte[] image)
        {
            // The 02 record sets segment 0, so data offsets are absolute addresses from 0xC000.
            return Write(new[] { Record(2, 0, 0, 0) }, Data(0xC000, image), new[] { Record(1, 0) });
        }

        /// <summary>
        /// A main processor image from 0x08000000 (04 record), as a hex file.
        /// </summary>
        public static string MainProcessor(byte[] image)
        {
            // The 05 record gives the start address 0x08000000.
            return Write(new[] { Record(4, 0, 0x08, 0x00) }, Data(0, image), new[] { Record(5, 0, 0x08, 0, 0, 0), Record(1, 0) });
        }
    }
}
