using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flasher.Tests.Helpers;
using Flasher_UserInterface.WorkFlowEngine;
using Xunit;

namespace Flasher.Tests
{
    /// <summary>
    /// Programming the loop card through the SEGGER link, played on a pty.
    /// </summary>
    public class LoopCardTests : IDisposable
    {
        private readonly PanelPty pty = new PanelPty();
        private readonly FlasherFlow flow = new FlasherFlow();
        private readonly List<int> progress = new List<int>();
        private readonly List<int> responses = new List<int>();

        public LoopCardTests()
        {
            PanelPty.UnlinkCom3();
            Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", pty.Path);
            flow.FlasherProgressChanged += (s, e) => progress.Add(flow.DataProgress);
            flow.FasherDeviceResponse += (s, e) => responses.Add(flow.NoResponse);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", null);
            pty.Dispose();
        }

        private async Task<List<byte[]>> Program(string hexFile, Func<List<byte[]>> panel)
        {
            Assert.Equal("LoopCard", flow.GetProcessorName(hexFile));
            Task<List<byte[]>> played = Task.Factory.StartNew(panel, TaskCreationOptions.LongRunning);
            flow.FlasherWorkFlow(false);
            List<byte[]> commands = await played;
            for (int wait = 0; wait < 100 && responses.Count == 0; wait++)
            {
                await Task.Delay(50);
            }
            await Task.Delay(100);
            return commands;
        }

        [Fact]
        public async Task EveryPageIsWrittenAndProgressReaches50()
        {
            byte[] image = HexFiles.Image(600, 0xC257, 0x21);

            List<byte[]> commands = await Program(HexFiles.LoopCard(image), () => LoopCardPanel.Play(pty, 3));

            Assert.Equal(new byte[] { 0xF5, 0xDF, 0xFF, 0x00, 0x07, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, commands[2]);
            Assert.Equal(new byte[] { 0xFF, 0xC0, 0x00 }, commands[4]);
            byte[] padded = image.Concat(Enumerable.Repeat((byte)0xFF, 768 - 600)).ToArray();
            for (int page = 0; page < 3; page++)
            {
                byte[] command = commands[7 + 2 * page];
                Assert.Equal(new byte[] { 0x41, (byte)(0xC0 + page), 0x00 }, command.Take(3));
                Assert.Equal(padded.Skip(256 * page).Take(256), command.Skip(3));
            }
            Assert.Equal(new[] { 16, 33, 50 }, progress);
            Assert.Equal(new[] { 0 }, responses);
        }

        [Fact]
        public async Task PageProgramErrorGivesNoResponse4()
        {
            await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => LoopCardPanel.Play(pty, 1, pageStatus: 0x90));

            Assert.Equal(new[] { 4 }, responses);
        }

        [Fact]
        public async Task BootModeRefusedGivesProgress101()
        {
            await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => LoopCardPanel.Play(pty, 0, bootModeReply: 0x15));

            Assert.Equal(new[] { 101 }, progress);
            Assert.Equal(new[] { 0 }, responses);
        }

        [Fact]
        public async Task M16CIdCheckAndProductCodeOfAnotherProductGiveWrongPanel()
        {
            string path = HexFiles.Write(new[] { HexFiles.Record(2, 0, 0xC0, 0x00) }, HexFiles.Data(0, HexFiles.Image(32, 0xC001F, 0x21)), new[] { HexFiles.Record(1, 0) });

            List<byte[]> commands = await Program(path, () => LoopCardPanel.Play(pty, 0, otherProductCode: 0x22));

            Assert.Equal(new byte[] { 0xF5, 0xDF, 0xFF, 0x0F, 0x07, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, commands[2]);
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x0C }, commands[4]);
            Assert.Equal(new[] { 3 }, responses);
        }

        [Fact]
        public async Task NoDeviceGivesNoResponse1()
        {
            Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", null);

            await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => new List<byte[]>());

            Assert.Equal(new[] { 1 }, responses);
        }
    }
}
