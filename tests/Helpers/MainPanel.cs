using System.Collections.Generic;
using System.Linq;

namespace Flasher.Tests.Helpers
{
    /// <summary>
    /// Plays the main processor's boot loader on a pty.
    /// </summary>
    internal static class MainPanel
    {
        /// <summary>
        /// Frame: id, payload length, payload, then a checksum that makes all bytes sum to 0 mod
        /// 256.
        /// </summary>
        public static byte[] Frame(params byte[] idAndPayload)
        {
            var frame = new List<byte> { idAndPayload[0], (byte)(idAndPayload.Length - 1) };
            frame.AddRange(idAndPayload.Skip(1));
            frame.Add((byte)-frame.Sum(b => b));
            return frame.ToArray();
        }

        private static byte[] ReadFrame(PanelPty pty)
        {
            byte[] header = pty.Read(2);
            // Fewer than 2 header bytes means the read timed out. The short frame is returned and
            // ends Play.
            return header.Length < 2 ? header : header.Concat(pty.Read(header[1] + 1)).ToArray();
        }

        /// <summary>
        /// Answers the boot loader info request with this mode, then acknowledges each
        /// packet; the frames received, up to the run command.
        /// </summary>
        public static List<byte[]> Play(PanelPty pty, byte mode)
        {
            var frames = new List<byte[]> { ReadFrame(pty) };
            pty.Write(Frame(0x49, 0x21, 0x34, 0x12, 2, 7, mode));
            // Any mode but 0 ends the exchange after the info reply.
            while (mode == 0)
            {
                byte[] frame = ReadFrame(pty);
                frames.Add(frame);
                // 0x55 is the run command, the last frame recorded.
                if (frame.Length < 2 || frame[0] == 0x55)
                {
                    break;
                }
                pty.Write(0x06);
            }
            return frames;
        }
    }
}
