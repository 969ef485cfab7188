/*
 * Tests Program.CmdFlasher by capturing what it prints: the constructor redirects Console.Out to a
 * StringWriter and Dispose restores it. One test runs MainPanel.Play against a PanelPty linked as
 * COM3 and checks a zero result and the printed progress; the other checks nonzero results and
 * messages for a missing and an invalid file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Flasher.Tests.Helpers;
using Flasher_UserInterface.ConsoleApp;
using Xunit;

namespace Flasher.Tests
{
    /// <summary>
    /// Flashing from the command line: Program.CmdFlasher.
    /// </summary>
    public class CommandLineTests : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        public CommandLineTests()
        {
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
        }

        [Fact]
        public async Task MainProcessorFileIsFlashed()
        {
            using var pty = new PanelPty();
            pty.LinkAsCom3();
            string path = HexFiles.MainProcessor(HexFiles.Image(300, 0, 1));
            // The panel runs on its own thread so it can answer while CmdFlasher blocks the test
            // thread.
            Task panel = Task.Factory.StartNew(() => MainPanel.Play(pty, 0), TaskCreationOptions.LongRunning);

            int result = new Program().CmdFlasher(new[] { path });
            await panel;

            Assert.Equal(0, result);
            // 300 image bytes in 128 byte packets round up to 3 packets.
            Assert.Contains("3 of 3", output.ToString());
            Assert.Contains("Programming completed", output.ToString());
        }

        [Fact]
        public void MissingOrInvalidFileIsRefused()
        {
            string invalid = HexFiles.Write(new[] { HexFiles.Record(0, 0, 1) });

            Assert.NotEqual(0, new Program().CmdFlasher(new[] { "/no/such/file.hex" }));
            Assert.NotEqual(0, new Program().CmdFlasher(new[] { invalid }));

            Assert.Contains("Hex file not found: /no/such/file.hex", output.ToString());
            Assert.Contains("The hex file is invalid", output.ToString());
        }
    }
}
