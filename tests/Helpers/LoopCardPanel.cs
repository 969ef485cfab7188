using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Flasher.Tests.Helpers
{
    /// <summary>
    /// Plays the loop card's boot loader on a pty.
    /// </summary>
    internal static class LoopCardPanel
    {
        private static readonly byte[] ready = { 0x80, 0x00 };

        /// <summary>
        /// Answers boot mode with bootModeReply, the product code page as blank or with
        /// otherProductCode at byte 4 (and stops there), and each page status with
        /// pageStatus; the commands received.
        /// </summary>
        public static List<byte[]> Play(PanelPty pty, int pages, byte bootModeReply = 0x06, byte? otherProductCode = null, byte pageStatus = 0x80)
        {
            // Each read count must equal the command's size: 1 for boot mode and version, 12 for
            // ID, 3 for the product code, 2 for erase, and 259 (3 header bytes plus 256 data
            // bytes) for a page.
            var commands = new List<byte[]> { pty.Read(1) };
            pty.Write(bootModeReply);
            if (bootModeReply != 0x06)
            {
                return commands;
            }
            commands.Add(pty.Read(1));
            pty.Write(Encoding.ASCII.GetBytes("VER.1.00"));
            commands.Add(pty.Read(12));
            commands.Add(pty.Read(1));
            // A status reply that passes the flow's ID check.
            pty.Write(0x80, 0x0C);
            commands.Add(pty.Read(3));
            byte[] page = Enumerable.Repeat((byte)0xFF, 256).ToArray();
            // 0xFF at byte 4 counts as a blank card.
            page[4] = otherProductCode ?? 0xFF;
            pty.Write(page);
            if (otherProductCode != null)
            {
                return commands;
            }
            commands.Add(pty.Read(2));
            commands.Add(pty.Read(1));
            pty.Write(ready);
            for (int i = 0; i < pages; i++)
            {
                commands.Add(pty.Read(259));
                commands.Add(pty.Read(1));
                pty.Write(pageStatus, 0x00);
            }
            return commands;
        }
    }
}
