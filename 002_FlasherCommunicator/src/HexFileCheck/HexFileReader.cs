/*
 * Parses Intel HEX text into one contiguous byte image and publishes it, its address range and a
 * processor choice through FlasherGlobalDefinitions, which ImageInfo then reads back. Read works
 * in two passes: the first turns data records into address and bytes pairs, while extended address
 * records set the upper address added to the records after them. The second pass finds the lowest
 * and highest data address, range checks them and copies the records into a 0xFF-filled buffer.
 * ImageInfo expects a successful Read first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.Utilities;

namespace FlasherCommunicator.HexFileCheck
{
    /// <summary>
    /// Reads an Intel HEX file into the image of FlasherGlobalDefinitions.
    /// </summary>
    public static class HexFileReader
    {
        const int DATA_RECORD = 0;
        const int END_OF_FILE_RECORD = 1;
        const int EXTENDED_SEGMENT_ADDRESS = 2;
        const int START_SEGMENT_ADDRESS = 3;
        const int EXTENDED_LINEAR_ADDRESS_RECORD = 4;
        const int START_LINEAR_ADDRESS = 5;

        /// <summary>
        /// The span from lowest to highest address must stay under MAX_IMAGE_SIZE; a loop card
        /// image must also end by LOOP_CARD_MAX_ADDRESS, and one ending by R8C_MAX_ADDRESS counts
        /// as R8C.
        /// </summary>
        const uint MAX_IMAGE_SIZE = 0x100000;
        const uint LOOP_CARD_MAX_ADDRESS = 0xFFFFF;
        const uint R8C_MAX_ADDRESS = 0xFFFF;

        /// <summary>
        /// Reads the file; loop card rules when loopCard, else main processor rules.
        /// The image is kept only when the result is hex_file_OPEN_OK.
        /// </summary>
        public static HexFileCode Read(string path, bool loopCard)
        {
            string[] lines;
            // Any exception while reading is reported as hex_file_NOT_OPEN, and the shared image
            // is left as it was.
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {
                return HexFileCode.hex_file_NOT_OPEN;
            }

            var records = new List<KeyValuePair<uint, byte[]>>();
            // Stays 0 until an extended address record appears, so files without one use their
            // 16-bit offsets as they are.
            uint upper_address = 0;
            bool end_of_file = false;

            foreach (string text in lines)
            {
                // Blank lines and all lines after the end-of-file record are skipped without any
                // check.
                string line = text.Trim();
                if (end_of_file || (line.Length == 0))
                {
                    continue;
                }
                if (line[0] != ':')
                {
                    return HexFileCode.hex_file_INVALID_IDENTIFIER;
                }
                if (!ValidateHexFile.ValidHexFileRecord(line))
                {
                    return HexFileCode.hex_file_CHECKSUM_ERROR;
                }

                // Length, address (2), type, data, checksum.
                byte[] record = Utils.StringToByteArray(line.Substring(1));
                uint address = (uint)((record[1] << 8) | record[2]);
                int type = record[3];
                // The data length comes from the line's length: every byte after the four header
                // bytes except the last, the checksum; record[0] is not consulted.
                byte[] data = new byte[record.Length - 5];
                Array.Copy(record, 4, data, 0, data.Length);
                uint value = (data.Length >= 2) ? (uint)((data[0] << 8) | data[1]) : 0;

                switch (type)
                {
                    case DATA_RECORD:
                        records.Add(new KeyValuePair<uint, byte[]>(upper_address + address, data));
                        break;
                    case END_OF_FILE_RECORD:
                        end_of_file = true;
                        break;
                    case EXTENDED_SEGMENT_ADDRESS:
                        // The segment base is value times 16: 0x1000 places later records from
                        // 0x10000.
                        upper_address = value << 4;
                        break;
                    case EXTENDED_LINEAR_ADDRESS_RECORD:
                        // A loop card accepts only a zero linear base; the main processor takes
                        // any, e.g. 0x0800 giving 0x08000000.
                        if (loopCard && (value != 0))
                        {
                            return HexFileCode.hex_file_EXTENDED_ADDRESS_OUT_OF_RANGE;
                        }
                        upper_address = value << 16;
                        break;
                    case START_SEGMENT_ADDRESS:
                    case START_LINEAR_ADDRESS:
                        break;
                    default:
                        return HexFileCode.hex_file_INVALID_FILE;
                }
            }

            if (!end_of_file)
            {
                return HexFileCode.hex_file_EOF_NOT_FOUND;
            }

            // The first non-empty record sets both bounds, and records with no data bytes count
            // for nothing. E.g. 16 bytes at 0x0000 and 4 at 0x0100 give start 0 and end 0x103.
            uint start = uint.MaxValue, end = 0;
            foreach (var record in records)
            {
                if (record.Value.Length > 0)
                {
                    start = Math.Min(start, record.Key);
                    end = Math.Max(end, record.Key + (uint)record.Value.Length - 1);
                }
            }
            if (start > end)
            {
                return HexFileCode.hex_file_INVALID_FILE;
            }
            // With start 0x08000000, an end of 0x080FFFFF gives a span of 0xFFFFF and passes; one
            // byte more fails.
            if ((loopCard && (end > LOOP_CARD_MAX_ADDRESS)) || ((end - start) >= MAX_IMAGE_SIZE))
            {
                return HexFileCode.hex_file_EXTENDED_ADDRESS_OUT_OF_RANGE;
            }

            // Gaps stay 0xFF (0x10 to 0xFF in the example above); records are copied in file
            // order, so where two overlap the later one's bytes remain.
            byte[] image = new byte[end - start + 1];
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = 0xFF;
            }
            foreach (var record in records)
            {
                record.Value.CopyTo(image, record.Key - start);
            }

            // Written only after every check has passed, so a failed Read leaves the earlier image
            // and addresses in place.
            FlasherGlobalDefinitions.StartAddress = start;
            FlasherGlobalDefinitions.EndAddress = end;
            FlasherGlobalDefinitions.Image = image;
            if (loopCard)
            {
                FlasherGlobalDefinitions.Processor = (end <= R8C_MAX_ADDRESS) ? TProcessor.processor_R8C : TProcessor.processor_M16C;
            }
            else
            {
                FlasherGlobalDefinitions.Processor = TProcessor.processor_ARM;
            }
            return HexFileCode.hex_file_OPEN_OK;
        }

        /// <summary>
        /// Information of the image read last: processor, start, end, checksum, then its
        /// info block: valid, product code, protocols support, program flags 1 and 2,
        /// pcb no, minor and major software revision and the stored end address.
        /// </summary>
        public static List<object> ImageInfo()
        {
            byte[] image = FlasherGlobalDefinitions.Image;
            // Bytes 0 to 3 are read as a little-endian address, e.g. 00 10 00 00 gives 0x1000;
            // index 4 of the result is true only when it equals EndAddress.
            uint stored_end = (uint)(image[0] | (image[1] << 8) | (image[2] << 16) | (image[3] << 24));
            // The sum wraps past 0xFFFF and includes the 0xFF gap bytes.
            ushort checksum = 0;
            foreach (byte data in image)
            {
                checksum += data;
            }

            // Callers read this list by position (indexes 4 to 11 are cast to fixed types, and one
            // caller appends index 13), so the order must not change.
            return new List<object>
            {
                FlasherGlobalDefinitions.Processor,
                FlasherGlobalDefinitions.StartAddress,
                FlasherGlobalDefinitions.EndAddress,
                checksum,
                stored_end == FlasherGlobalDefinitions.EndAddress,
                image[4],
                image[5],
                image[6],
                image[7],
                (ushort)(image[8] | (image[9] << 8)),
                image[10],
                image[11],
                stored_end
            };
        }
    }
}
