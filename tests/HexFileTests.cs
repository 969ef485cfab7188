/*
 * Checks how FlasherFlow classifies a chosen hex file and what GetHexInfo then reports, and which
 * result codes the loop card and main processor readers give for malformed or out-of-range
 * records. Each test calls GetProcessorName before GetHexInfo on the same flow and reads the list
 * by index. The readers also leave results in static fields of FlasherGlobalDefinitions and
 * AppInfo, which the tests read back after the call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flasher.Tests.Helpers;
using Flasher_UserInterface.WorkFlowEngine;
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.HexFileInfo;
using FlasherCommunicator.HexFileValidation;
using Xunit;

namespace Flasher.Tests
{
    /// <summary>
    /// Choosing a hex file: FlasherFlow.GetProcessorName and GetHexInfo, and the reader's rules.
    /// </summary>
    public class HexFileTests
    {
        [Fact]
        public void LoopCardImageGivesLoopCardAndItsInfoBlock()
        {
            byte[] image = HexFiles.Image(600, 0xC257, 0x21);
            // Bytes 8 and 9 are set low byte first, so info[9] must read them back as the ushort
            // 0x1234; byte 11 set to 3 comes back as info[11].
            image[8] = 0x34;
            image[9] = 0x12;
            image[11] = 3;
            var flow = new FlasherFlow();

            Assert.Equal("LoopCard", flow.GetProcessorName(HexFiles.LoopCard(image)));
            List<object> info = flow.GetHexInfo();

            Assert.Equal(TProcessor.processor_R8C, info[0]);
            // The image is expected to span 0xC000 to 0xC257, and 0xC257 - 0xC000 + 1 = 600, the
            // image length.
            Assert.Equal(0xC000u, info[1]);
            Assert.Equal(0xC257u, info[2]);
            // info[3] is the byte sum truncated to 16 bits, so a sum of 0x10005 would be expected
            // as 0x0005.
            Assert.Equal((ushort)image.Sum(b => b), info[3]);
            Assert.Equal(true, info[4]);
            Assert.Equal((byte)0x21, info[5]);
            Assert.Equal((ushort)0x1234, info[9]);
            Assert.Equal((byte)3, info[11]);
            Assert.Equal(0xC257u, info[12]);
            // The product code is also written to the static AppInfo.product_code, not only to the
            // info list.
            Assert.Equal(0x21, AppInfo.product_code);
        }

        [Fact]
        public void MainProcessorImageGivesMainProcessorAndItsPacketCount()
        {
            var flow = new FlasherFlow();

            Assert.Equal("MainProcessor", flow.GetProcessorName(HexFiles.MainProcessor(HexFiles.Image(300, 0, 1))));
            List<object> info = flow.GetHexInfo();

            Assert.Equal(TProcessor.processor_ARM, info[0]);
            Assert.Equal(0x08000000u, info[1]);
            // 300 bytes from 0x08000000 end at 0x0800012B, since 0x12B = 299.
            Assert.Equal(0x0800012Bu, info[2]);
            // info[13] is the packet count reported for this 300-byte image.
            Assert.Equal(3, (int)info[13]);
        }

        public static IEnumerable<object[]> InvalidFiles()
        {
            byte[] image = HexFiles.Image(32, 0xC01F, 1);
            string[] lines = File.ReadAllLines(HexFiles.LoopCard(image));
            // Replaces the third line's last two hex digits, its checksum byte, with 00.
            yield return new object[] { lines.Take(2).Concat(new[] { lines[2].Substring(0, lines[2].Length - 2) + "00" }).Concat(lines.Skip(3)).ToArray() };
            // Drops the last line, the end record.
            yield return new object[] { lines.Take(lines.Length - 1).ToArray() };
            // A 32-byte image given 0xC020 as its end, while a 32-byte image from 0xC000 ends at
            // 0xC01F.
            yield return new object[] { File.ReadAllLines(HexFiles.LoopCard(HexFiles.Image(32, 0xC020, 1))) };
        }

        [Theory]
        [MemberData(nameof(InvalidFiles))]
        public void BadChecksumMissingEndRecordOrWrongStoredEndIsInvalid(string[] lines)
        {
            string path = HexFiles.Write(lines);

            Assert.Equal("Invalid", new FlasherFlow().GetProcessorName(path));
        }

        [Fact]
        public void ReaderRulesGiveTheirCodes()
        {
            var loopCard = new ProcessLoopCardHexFile();
            var mainProcessor = new ExtractMainProHexFileInfo();
            // end is an end-of-file record and data a data record, both at address 0.
            string end = HexFiles.Record(1, 0);
            string data = HexFiles.Record(0, 0, 1, 2);

            Assert.Equal("hex_file_NOT_OPEN", loopCard.HexFileResult("/no/such/file.hex"));
            // Substring(1) drops the leading colon that every Intel HEX record starts with.
            Assert.Equal("hex_file_INVALID_IDENTIFIER", loopCard.HexFileResult(HexFiles.Write(new[] { data.Substring(1), end })));
            // Record type 6 is not defined in Intel HEX, and a file holding only the end record
            // has no data; both count as invalid.
            Assert.Equal("hex_file_INVALID_FILE", loopCard.HexFileResult(HexFiles.Write(new[] { HexFiles.Record(6, 0), data, end })));
            Assert.Equal("hex_file_INVALID_FILE", loopCard.HexFileResult(HexFiles.Write(new[] { end })));
            // An extended linear address of 0x0001 moves the following data to 0x10000, which the
            // loop card reader rejects and the main processor reader accepts.
            string aboveLoopCard = HexFiles.Write(new[] { HexFiles.Record(4, 0, 0, 1), data, end });
            Assert.Equal("hex_file_EXTENDED_ADDRESS_OUT_OF_RANGE", loopCard.HexFileResult(aboveLoopCard));
            Assert.Equal("hex_file_OPEN_OK", mainProcessor.VerifyHexFile(aboveLoopCard));
            // Upper address 0x0010 puts the second data record at 0x100000, which is 1 MiB.
            string overOneMiB = HexFiles.Write(new[] { data, HexFiles.Record(4, 0, 0, 0x10), data, end });
            Assert.Equal("hex_file_EXTENDED_ADDRESS_OUT_OF_RANGE", mainProcessor.VerifyHexFile(overOneMiB));
        }

        [Fact]
        public void LoopCardImageAbove64KiBIsForTheM16C()
        {
            // A type-2 segment of 0xC000 shifts addresses by 0xC000 × 16 = 0xC0000, above 64 KiB,
            // so the reader chooses the M16C and stores 0xC0000 as the start address.
            string path = HexFiles.Write(new[] { HexFiles.Record(2, 0, 0xC0, 0x00) }, HexFiles.Data(0, HexFiles.Image(16, 0xC000F, 1)), new[] { HexFiles.Record(1, 0) });

            Assert.Equal("hex_file_OPEN_OK", new ProcessLoopCardHexFile().HexFileResult(path));
            Assert.Equal(TProcessor.processor_M16C, FlasherGlobalDefinitions.Processor);
            Assert.Equal(0xC0000u, FlasherGlobalDefinitions.StartAddress);
        }
    }
}
