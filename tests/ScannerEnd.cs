/*
 * Opens a pseudo-terminal with libc's openpty, keeps only the master descriptor as a FileStream,
 * and exposes the slave's device path for the library to open; tests then read and write raw ASCII
 * on the master.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace SerialReader.Tests
{
    /// <summary>
    /// The scanner's end of a pseudo-terminal pair: the library opens Port, the test plays the
    /// scanner on Line.
    /// </summary>
    public sealed class ScannerEnd : IDisposable
    {
        [DllImport("libc")]
        private static extern int openpty(out int master, out int slave, byte[] name, IntPtr termios, IntPtr winsize);

        [DllImport("libc")]
        private static extern int close(int fd);

        public readonly string Port;
        public readonly FileStream Line;

        public ScannerEnd()
        {
            var name = new byte[256];
            Assert.Equal(0, openpty(out var master, out var slave, name, IntPtr.Zero, IntPtr.Zero));
            // The slave descriptor is closed at once; the library reopens that device by its path.
            close(slave);
            Port = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            // A buffer size of zero leaves the stream unbuffered, so each Write reaches the
            // pseudo-terminal at once.
            Line = new FileStream(new SafeFileHandle((IntPtr)master, true), FileAccess.ReadWrite, 0);
        }

        public void Write(string text)
        {
            Line.Write(Encoding.ASCII.GetBytes(text));
        }

        public string Read(int count)
        {
            var buffer = new byte[count];
            for (var got = 0; got < count;)
            {
                var read = Line.ReadAsync(buffer, got, count - got);
                // A read may return fewer bytes than asked, so the loop continues; each read waits
                // at most five seconds and fails on zero bytes.
                Assert.True(read.Wait(5000) && read.Result > 0);
                got += read.Result;
            }
            return Encoding.ASCII.GetString(buffer);
        }

        public void Dispose()
        {
            Line.Dispose();
        }
    }
}
