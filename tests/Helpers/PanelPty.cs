using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Flasher.Tests.Helpers
{
    /// <summary>
    /// A pseudo terminal: the program opens its slave side as a serial line, the
    /// test plays the panel on its master side.
    /// </summary>
    internal sealed class PanelPty : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        /// <summary>
        /// libc.so.6 ties these tests to Linux with glibc.
        /// </summary>
        [DllImport("libc.so.6")] private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc.so.6")] private static extern IntPtr ttyname(int fd);
        [DllImport("libc.so.6")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc.so.6")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc.so.6")] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc.so.6")] private static extern int poll(PollFd[] fds, uint count, int timeout);
        [DllImport("libc.so.6")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc.so.6")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc.so.6")] private static extern int close(int fd);

        private readonly int master;
        private readonly int slave;

        /// <summary>
        /// The SEGGER channel's workers hold two pool threads while it is open and hand
        /// each reply on through the pool; on a small, busy machine the pool's slow
        /// growth would hold the first reply past its 2 s.
        /// </summary>
        static PanelPty()
        {
            ThreadPool.SetMinThreads(8, 8);
        }

        /// <summary>
        /// Path of the slave side.
        /// </summary>
        public string Path { get; }

        public PanelPty()
        {
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new IOException("openpty failed");
            }
            // termios is handled only by libc, and the buffer is larger than the structure.
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            // Raw mode stops echo, line buffering and CR/LF translation, so binary bytes pass
            // unchanged.
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            // A path such as /dev/pts/N.
            Path = Marshal.PtrToStringAnsi(ttyname(slave));
        }

        /// <summary>
        /// Links the slave side as COM3 in the working directory.
        /// </summary>
        public void LinkAsCom3()
        {
            UnlinkCom3();
            // CreateSymbolicLink throws when COM3 already exists, so any old link is removed
            // first.
            File.CreateSymbolicLink("COM3", Path);
        }

        public static void UnlinkCom3()
        {
            // LinkTarget is null for a missing file or a plain file, so only a link named COM3 is
            // deleted.
            if (new FileInfo("COM3").LinkTarget != null)
            {
                File.Delete("COM3");
            }
        }

        /// <summary>
        /// Reads count bytes; fewer when timeoutMs passes first.
        /// </summary>
        public byte[] Read(int count, int timeoutMs = 5000)
        {
            byte[] data = new byte[count];
            int got = 0;
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (got < count)
            {
                // Recomputed on each pass so the whole read stays within timeoutMs.
                int wait = (int)(end - DateTime.Now).TotalMilliseconds;
                // Events 1 is POLLIN: data ready to read.
                var fds = new[] { new PollFd { Fd = master, Events = 1 } };
                // poll gives 0 on a time-out and -1 on an error; both end the read with the bytes
                // gathered so far.
                if (wait <= 0 || poll(fds, 1, wait) <= 0)
                {
                    break;
                }
                byte[] chunk = new byte[count - got];
                int n = (int)read(master, chunk, (IntPtr)chunk.Length);
                if (n <= 0)
                {
                    break;
                }
                Array.Copy(chunk, 0, data, got, n);
                got += n;
            }
            Array.Resize(ref data, got);
            return data;
        }

        public void Write(params byte[] data)
        {
            write(master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            // Closing the master hangs up the slave, which the program sees as a disconnect.
            close(master);
            close(slave);
        }
    }
}
