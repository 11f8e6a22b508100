/*
 * Stands in for the printer with a pseudo-terminal pair opened through libc: the constructor opens
 * the master, unlocks and opens the slave, and puts it in raw mode, so devices can open SlavePath
 * like a serial port. Send writes a reply at the master, which the device reads from the slave.
 * Receive polls the non-blocking master for what the device wrote. Both descriptors stay open
 * until Dispose closes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tests.Usb
{
    /// <summary>
    /// The printer: a pseudo-terminal in raw mode. Devices open its slave path; the test reads the
    /// commands and writes the replies at the master side.
    /// </summary>
    public sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const int O_NONBLOCK = 0x800;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern nint read(int fd, byte[] buffer, nint count);

        [DllImport("libc", SetLastError = true)]
        private static extern nint write(int fd, byte[] buffer, nint count);

        [DllImport("libc")]
        private static extern int close(int fd);

        private readonly int _master;
        private readonly int _slave;

        public PseudoTerminal()
        {
            // O_NONBLOCK makes read on the master return at once when nothing waits, which lets
            // the Receive loop time out. O_NOCTTY keeps the terminal from becoming the controlling
            // terminal of the test process.
            _master = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
            // The slave cannot be opened until grantpt and unlockpt succeed. The && chain stops at
            // the first failure, so grantpt is never called with a negative descriptor.
            Assert(_master >= 0 && grantpt(_master) == 0 && unlockpt(_master) == 0, "posix_openpt");
            this.SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));

            // Held open for the whole test, so the terminal stays up while devices open and close it.
            _slave = open(this.SlavePath, O_RDWR | O_NOCTTY);
            // The buffer is passed as an opaque struct termios, so it must be at least as large as
            // the platform's struct.
            var termios = new byte[128];
            Assert(_slave >= 0 && tcgetattr(_slave, termios) == 0, "open slave");
            // Raw mode turns off line buffering, echo and newline translation. Without it, "READY"
            // has no newline and would sit in the line buffer unread, and "\r\n" in the command
            // could come back altered.
            cfmakeraw(termios);
            // Zero is TCSANOW, so the raw settings apply at once.
            Assert(tcsetattr(_slave, 0, termios) == 0, "tcsetattr");
        }

        public string SlavePath { get; private set; }

        /// <summary>
        /// The printer's reply, read by the device.
        /// </summary>
        public void Send(byte[] data)
        {
            // A short write counts as a failure, since the device must see the whole reply.
            Assert(write(_master, data, data.Length) == data.Length, "write");
        }

        /// <summary>
        /// What the device sent, waiting up to two seconds for count bytes.
        /// </summary>
        public byte[] Receive(int count)
        {
            var received = new List<byte>();
            var buffer = new byte[256];
            var clock = Stopwatch.StartNew();
            while (received.Count < count && clock.ElapsedMilliseconds < 2000)
            {
                // With nothing waiting, read returns -1 (or 0), so the loop sleeps 10 ms and tries
                // again until the two seconds run out.
                nint n = read(_master, buffer, buffer.Length);
                if (n > 0)
                {
                    // Only the n bytes just read are kept. The result can be longer than count if
                    // one read brought more.
                    received.AddRange(new ArraySegment<byte>(buffer, 0, (int)n));
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
            // On timeout this is shorter than count, and the caller's equality check then fails.
            return received.ToArray();
        }

        public void Dispose()
        {
            close(_slave);
            close(_master);
        }

        private static void Assert(bool condition, string call)
        {
            if (!condition)
            {
                // The error number comes from the last libc call declared with SetLastError.
                throw new InvalidOperationException(call + " failed: " + Marshal.GetLastPInvokeError());
            }
        }
    }
}
