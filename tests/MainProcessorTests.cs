/*
 * Runs the main processor flow over a pty linked as COM3 in the working directory, with MainPanel
 * on its own long-running task answering the boot loader info request and acknowledging each
 * packet. Tests check the frames received, DataProgress, NoResponse and the flow's log file. The
 * link is made per test, and NoCom3GivesNoResponse1 removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Flasher.Tests.Helpers;
using Flasher_UserInterface.WorkFlowEngine;
using Xunit;

namespace Flasher.Tests
{
    /// <summary>
    /// Programming the main processor over RS232 COM3, played on a pty.
    /// </summary>
    public class MainProcessorTests
    {
        private static readonly string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Prirator Tools\FlasherLogger", "Logger.txt");

        private static FlasherFlow ChooseImage(byte[] image)
        {
            var flow = new FlasherFlow();
            Assert.Equal("MainProcessor", flow.GetProcessorName(HexFiles.MainProcessor(image)));
            return flow;
        }

        [Fact]
        public async Task EveryImageByteIsWrittenInPacketsThenTheApplicationRuns()
        {
            // 101 full 128-byte packets plus one of 44 bytes make 102 packet frames, 1 to 102,
            // followed by the run frame at 103.
            byte[] image = HexFiles.Image(101 * 128 + 44, 0, 1);
            // The log is deleted first so its checks see only this run.
            if (File.Exists(logFile)) File.Delete(logFile);
            using var pty = new PanelPty();
            pty.LinkAsCom3();
            FlasherFlow flow = ChooseImage(image);
            var progress = new List<int>();
            flow.FlasherProgressChanged += (s, e) => progress.Add(flow.DataProgress);

            Task<List<byte[]>> panel = Task.Factory.StartNew(() => MainPanel.Play(pty, 0), TaskCreationOptions.LongRunning);
            flow.FlasherWorkFlow(true);
            List<byte[]> frames = await panel;

            Assert.Equal(MainPanel.Frame(0x49), frames[0]);
            List<byte[]> packets = frames.Skip(1).Take(102).ToList();
            for (int i = 0; i < packets.Count; i++)
            {
                byte[] payload = image.Skip(128 * i).Take(128).ToArray();
                // Each packet frame is 0x57, the address 0x08000000 + 128·i low byte first, then
                // that packet's bytes; the last one carries only 44.
                Assert.Equal(MainPanel.Frame(new byte[] { 0x57 }.Concat(BitConverter.GetBytes(0x08000000 + 128 * i)).Concat(payload).ToArray()), packets[i]);
            }
            Assert.Equal(MainPanel.Frame(0x55), frames[103]);
            // Progress runs 1 to 100, then 102 and 103, skipping 101, which
            // PanelNotReadyRefusesWithProgress101 shows marks a refused panel.
            Assert.Equal(Enumerable.Range(1, 100).Concat(new[] { 102, 103 }), progress);
            int end = (int)flow.GetHexInfo()[13];
            // The last progress value equals info[13], and every earlier one is below it.
            Assert.Equal(end, progress.Last());
            Assert.All(progress.SkipLast(1), p => Assert.True(p < end));
            Assert.Equal(0, flow.NoResponse);
            string log = File.ReadAllText(logFile);
            // The log records packet counts from the first to the 103rd.
            Assert.Contains("PacketCount 1-:", log);
            Assert.Contains("PacketCount 103-:", log);
        }

        [Fact]
        public async Task PanelNotReadyRefusesWithProgress101()
        {
            using var pty = new PanelPty();
            pty.LinkAsCom3();
            FlasherFlow flow = ChooseImage(HexFiles.Image(300, 0, 1));

            // Mode 1 makes MainPanel stop after its info reply, so only the request frame is
            // received and nothing more comes within 200 ms.
            Task<List<byte[]>> panel = Task.Factory.StartNew(() => MainPanel.Play(pty, 1), TaskCreationOptions.LongRunning);
            flow.FlasherWorkFlow(true);

            Assert.Single(await panel);
            Assert.Equal(101, flow.DataProgress);
            Assert.Empty(pty.Read(1, 200));
        }

        [Fact]
        public async Task AfterTheConnectionIsResetTheSameFlowFlashesAgain()
        {
            using var pty = new PanelPty();
            pty.LinkAsCom3();
            FlasherFlow flow = ChooseImage(HexFiles.Image(300, 0, 1));

            for (int run = 0; run < 2; run++)
            {
                Task<List<byte[]>> panel = Task.Factory.StartNew(() => MainPanel.Play(pty, 0), TaskCreationOptions.LongRunning);
                flow.FlasherWorkFlow(false);
                List<byte[]> frames = await panel;
                Assert.Equal(MainPanel.Frame(0x49), frames[0]);
                Assert.Equal(MainPanel.Frame(0x55), frames.Last());
                // Each run ends with ResetConnection, and the second run must again start with the
                // 0x49 request and end with 0x55.
                flow.ResetConnection();
            }
            Assert.Equal(0, flow.NoResponse);
        }

        [Fact]
        public void NoCom3GivesNoResponse1()
        {
            PanelPty.UnlinkCom3();
            FlasherFlow flow = ChooseImage(HexFiles.Image(300, 0, 1));

            // With no COM3 link, NoResponse is already 1 when FlasherWorkFlow returns.
            flow.FlasherWorkFlow(true);

            Assert.Equal(1, flow.NoResponse);
        }
    }
}
