// Stand-in support, not part of the libraries: a Linux pseudo-terminal whose slave side is linked
// to a serial port name, so that SerialComs can open it as the dongle's port.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DongleStandIn
{
    /// <summary>
    /// The master side of a pseudo-terminal, its slave raw, without echo, and linked to a port name.
    /// </summary>
    public sealed class Pty : IDisposable
    {
        private const int ReadWrite = 2;
        private const int NoControllingTerminal = 0x100;
        private const short PollIn = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short ReturnedEvents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private readonly int master;
        private readonly int slave;
        private readonly string portName;
        private readonly string slaveName;
        private readonly byte[] rawSettings = new byte[256];

        /// <summary>
        /// Opens a pseudo-terminal and links portName to its slave.
        /// </summary>
        public Pty(string portName)
        {
            this.portName = portName;
            master = posix_openpt(ReadWrite | NoControllingTerminal);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            slaveName = Marshal.PtrToStringAnsi(ptsname(master));

            // Keep the slave open here too, else a client's close ends the master with EIO.
            slave = open(slaveName, ReadWrite | NoControllingTerminal);
            tcgetattr(slave, rawSettings);
            cfmakeraw(rawSettings);
            tcsetattr(slave, 0, rawSettings);

            File.Delete(portName);
            File.CreateSymbolicLink(portName, slaveName);
        }

        /// <summary>
        /// Reads what the client wrote, waiting at most timeoutMs; returns the count read, 0 if none.
        /// </summary>
        public int Read(byte[] buffer, int timeoutMs)
        {
            int count = 0;
            PollFd fds = new PollFd { Fd = master, Events = PollIn };

            if (poll(ref fds, 1, timeoutMs) > 0 && (fds.ReturnedEvents & PollIn) == PollIn)
            {
                count = (int)Math.Max(0, read(master, buffer, buffer.Length));
            }

            // A pty drops the even parity that SerialComs asks for, and glibc refuses a tcsetattr that then
            // changes nothing: so put the slave back to these settings, that the next open changes them again.
            tcsetattr(slave, 0, rawSettings);

            return count;
        }

        /// <summary>
        /// Writes bytes for the client to read.
        /// </summary>
        public void Write(byte[] buffer, int length)
        {
            write(master, buffer, length);
        }

        /// <summary>
        /// Removes the link and closes the pseudo-terminal.
        /// </summary>
        public void Dispose()
        {
            if (new FileInfo(portName).LinkTarget == slaveName)
            {
                File.Delete(portName);
            }
            close(slave);
            close(master);
        }
    }
}
