/*
 * Drives the loop card flow against LoopCardPanel on a pty whose path is set in SEGGER_USB_DEVICE,
 * which NoDeviceGivesNoResponse1 shows the flow depends on. Each test starts the panel on its own
 * long-running task before starting the flow. It then checks three things: the commands the panel
 * received, the DataProgress value seen at each FlasherProgressChanged, and the NoResponse value
 * seen at each FlasherDeviceResponse. The environment variable and FlasherGlobalDefinitions are
 * process-wide, so tests that change them put them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceCommunicator.DeviceSeggerUSB;
using Flasher.Tests.Helpers;
using Flasher_UserInterface.WorkFlowEngine;
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.WorkFlow;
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
            flow.FlasherDeviceResponse += (s, e) => responses.Add(flow.NoResponse);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", null);
            pty.Dispose();
        }

        private async Task<List<byte[]>> Program(string hexFile, Func<List<byte[]>> panel)
        {
            Assert.Equal("LoopCard", flow.GetProcessorName(hexFile));
            // The panel is started first on its own thread, so it is already waiting, for up to 5
            // s per read, when the flow sends its first byte.
            Task<List<byte[]>> played = Task.Factory.StartNew(panel, TaskCreationOptions.LongRunning);
            flow.FlasherWorkFlow(false);
            List<byte[]> commands = await played;
            // Waits for the first response, then 100 ms more so a late further event would still
            // appear in the lists that the tests compare exactly.
            await Until(() => responses.Count > 0);
            await Task.Delay(100);
            return commands;
        }

        /// <summary>
        /// Waits up to 5 s for done.
        /// </summary>
        private static async Task Until(Func<bool> done)
        {
            // 100 polls of 50 ms make the 5 s; done is checked before each wait, and on time-out
            // the method returns quietly, leaving the caller's assert to fail.
            for (int wait = 0; wait < 100 && !done(); wait++)
            {
                await Task.Delay(50);
            }
        }

        [Fact]
        public async Task EveryPageIsWrittenAndProgressReaches50()
        {
            byte[] image = HexFiles.Image(600, 0xC257, 0x21);

            List<byte[]> commands = await Program(HexFiles.LoopCard(image), () => LoopCardPanel.Play(pty, 3));

            // commands[2] is the 12-byte command whose last seven bytes are the ID code, all 0xFF
            // by default.
            Assert.Equal(new byte[] { 0xF5, 0xDF, 0xFF, 0x00, 0x07, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, commands[2]);
            // After 0xFF come bits 8 to 23 of the start address, low byte first: 0xC000 gives
            // 0xC0, 0x00.
            Assert.Equal(new byte[] { 0xFF, 0xC0, 0x00 }, commands[4]);
            // 600 bytes fill three 256-byte pages; the last 768 - 600 = 168 bytes are expected as
            // 0xFF.
            byte[] padded = image.Concat(Enumerable.Repeat((byte)0xFF, 768 - 600)).ToArray();
            for (int page = 0; page < 3; page++)
            {
                // Indexes 0 to 6 are the handshake reads; each page then adds a 259-byte write and
                // a 1-byte status request, so page writes sit at 7, 9 and 11.
                byte[] command = commands[7 + 2 * page];
                // Page p at 0xC000 + 256·p carries 0xC0 + p, 0x00 as its address bytes.
                Assert.Equal(new byte[] { 0x41, (byte)(0xC0 + page), 0x00 }, command.Take(3));
                Assert.Equal(padded.Skip(256 * page).Take(256), command.Skip(3));
            }
            // These equal 50·k/3 rounded down for k = 1, 2, 3 pages.
            Assert.Equal(new[] { 16, 33, 50 }, progress);
            Assert.Equal(new[] { 0 }, responses);
        }

        [Fact]
        public async Task PageProgramErrorGivesNoResponse4()
        {
            // A status of 0x90 instead of 0x80 for the only page gives NoResponse 4.
            await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => LoopCardPanel.Play(pty, 1, pageStatus: 0x90));

            Assert.Equal(new[] { 4 }, responses);
        }

        [Fact]
        public async Task BootModeRefusedGivesProgress101()
        {
            // Answering boot mode with 0x15 instead of 0x06 makes Play stop after one byte; the
            // flow then reports progress 101 and NoResponse 0.
            await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => LoopCardPanel.Play(pty, 0, bootModeReply: 0x15));

            Assert.Equal(new[] { 101 }, progress);
            Assert.Equal(new[] { 0 }, responses);
        }

        [Fact]
        public async Task M16CIdCheckAndProductCodeOfAnotherProductGiveWrongPanel()
        {
            // The type-2 record moves the image to 0xC0000, selecting the M16C; Play then answers
            // product code 0x22 against the file's 0x21.
            string path = HexFiles.Write(new[] { HexFiles.Record(2, 0, 0xC0, 0x00) }, HexFiles.Data(0, HexFiles.Image(32, 0xC001F, 0x21)), new[] { HexFiles.Record(1, 0) });

            List<byte[]> commands = await Program(path, () => LoopCardPanel.Play(pty, 0, otherProductCode: 0x22));

            // Byte 3 is 0x0F here against 0x00 for the R8C, and 0x00, 0x0C are bits 8 to 23 of
            // 0xC0000, low byte first.
            Assert.Equal(new byte[] { 0xF5, 0xDF, 0xFF, 0x0F, 0x07, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, commands[2]);
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x0C }, commands[4]);
            Assert.Equal(new[] { 3 }, responses);
        }

        [Fact]
        public async Task NoDeviceGivesNoResponse1()
        {
            Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", null);

            // Nothing is played, since the flow has no device path to open; it reports NoResponse
            // 1.
            await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => new List<byte[]>());

            Assert.Equal(new[] { 1 }, responses);
        }

        [Fact]
        public async Task IdCodeBytesBelow16AreSentWhole()
        {
            // TiDArray is static, so it is saved here and restored in finally for the other tests.
            byte[] blank = FlasherGlobalDefinitions.TiDArray;
            FlasherGlobalDefinitions.TiDArray = new byte[] { 0x0A, 0x01, 0xFF, 0x00, 0x10, 0x05, 0xFF };
            try
            {
                List<byte[]> commands = await Program(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21)), () => LoopCardPanel.Play(pty, 0, otherProductCode: 0x22));

                // The seven ID bytes go out exactly as set, including 0x00, 0x01 and 0x0A, which
                // are below 0x10.
                Assert.Equal(new byte[] { 0xF5, 0xDF, 0xFF, 0x00, 0x07, 0x0A, 0x01, 0xFF, 0x00, 0x10, 0x05, 0xFF }, commands[2]);
            }
            finally
            {
                FlasherGlobalDefinitions.TiDArray = blank;
            }
        }

        [Fact]
        public async Task FlashingAgainAfterADisconnectProgramsAfresh()
        {
            Assert.Equal("LoopCard", flow.GetProcessorName(HexFiles.LoopCard(HexFiles.Image(600, 0xC257, 0x21))));
            // Uses a single FlasherWorkFlow for two runs: the first against a pty closed after one
            // byte, which gives NoResponse 2, the second against the live panel, which must go
            // through every step again and give 0.
            var workFlow = new FlasherWorkFlow();
            var noResponses = new List<int>();
            workFlow.DeviceResponse += (s, e) => noResponses.Add(workFlow.NoResponse);
            using (var unplugged = new PanelPty())
            {
                Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", unplugged.Path);
                workFlow.FlashDevice();
                // Reading one byte shows the run has started; leaving the using block closes the
                // pty under it.
                unplugged.Read(1);
            }
            await Until(() => noResponses.Count == 1);

            Environment.SetEnvironmentVariable("SEGGER_USB_DEVICE", pty.Path);
            Task<List<byte[]>> played = Task.Factory.StartNew(() => LoopCardPanel.Play(pty, 3), TaskCreationOptions.LongRunning);
            workFlow.FlashDevice();
            await played;
            await Until(() => noResponses.Count == 2);

            Assert.Equal(new[] { 2, 0 }, noResponses);
        }

        /// <summary>
        /// A UI thread's context: what is posted to it runs when the thread is free.
        /// </summary>
        private sealed class UiThreadContext : SynchronizationContext
        {
            private readonly Queue<Action> posted = new Queue<Action>();

            /// <summary>
            /// Post only queues the callback; it runs when the owning thread calls RunPosted, as on
            /// a busy UI thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                {
                    posted.Enqueue(() => d(state));
                }
            }

            public void RunPosted()
            {
                lock (posted)
                {
                    while (posted.Count > 0)
                    {
                        posted.Dequeue()();
                    }
                }
            }
        }

        [Fact]
        public void ChannelClosesOnTheThreadThatOpenedIt()
        {
            var usb = new DeviceSeggerUsb();
            bool opened = false;
            // OpenConnection and CloseConnection run on a thread with this context, and posted
            // work runs only after both return. The join within 5 s therefore fails if closing
            // waits on work posted back to this thread.
            var ui = new Thread(() =>
            {
                var context = new UiThreadContext();
                SynchronizationContext.SetSynchronizationContext(context);
                opened = usb.OpenConnection();
                usb.CloseConnection();
                context.RunPosted();
            }) { IsBackground = true };

            ui.Start();

            Assert.True(ui.Join(5000));
            Assert.True(opened);
        }

        /// <summary>
        /// Twenty read time-outs of 1 s in a row make the channel unusable; time-outs with data between them don't.
        /// </summary>
        [Fact]
        public void ChannelIdleForSecondsAtATimeStaysUsable()
        {
            var usb = new DeviceSeggerUsb();
            int failures = 0;
            usb.OnChannelFailure += (s, e) => failures++;
            Assert.True(usb.OpenConnection());

            // 11 s of silence is 11 read time-outs, fewer than 20; the byte written in between
            // breaks the run, so 22 s in all must raise no OnChannelFailure.
            Thread.Sleep(11000);
            pty.Write(0x06);
            Thread.Sleep(11000);
            usb.CloseConnection();

            Assert.Equal(0, failures);
        }
    }
}
