/*
 * Exercises DatalogicMagellan27 against a ScannerEnd pseudo-terminal: each test opens the scanner
 * on the pair's port, plays the device by writing or reading the other end, and checks what the
 * scanner raised through two blocking collections, each taken with a timeout.
 */
using StandardHelper.Enum;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Xunit;

namespace SerialReader.Tests
{
    public class DatalogicMagellan27Tests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test starts with empty
        /// collections.
        /// </summary>
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private readonly BlockingCollection<Exception> _errors = new BlockingCollection<Exception>();

        private IScanner scanner(string port)
        {
            IScanner scanner = new DatalogicMagellan27(port, 9600, Parity.None, 8, StopBits.One, Handshake.None);
            scanner.OnReadNewLine += (sender, line) => _lines.Add(line);
            scanner.OnError += (sender, ex) => _errors.Add(ex);
            return scanner;
        }

        [Fact]
        public void OpenSucceedsOnThePortAndFailsQuietlyWithoutIt()
        {
            using var end = new ScannerEnd();
            Assert.True(scanner(end.Port).Open());
            Assert.False(scanner("/dev/ttyNoScanner").Open());
            // A failed Open must report its failure only by returning false, with no OnError.
            Assert.False(_errors.TryTake(out _, 300));
        }

        [Fact]
        public void ReadsEachCodeEndedByACarriageReturn()
        {
            using var end = new ScannerEnd();
            Assert.True(scanner(end.Port).Open());
            end.Write("123");
            Thread.Sleep(100); // lets a poll take the first part on its own
            // The code split across two writes must come back joined, and a lone carriage return
            // yields an empty line.
            end.Write("45\r678\r\r");
            foreach (var code in new[] { "12345", "678", "" })
            {
                Assert.True(_lines.TryTake(out var line, 5000));
                Assert.Equal(code, line);
            }
        }

        [Fact]
        public void SendsEachCommandAsItsByte()
        {
            using var end = new ScannerEnd();
            var scanner = this.scanner(end.Port);
            Assert.True(scanner.Open());
            foreach (var command in new[] { CommandToSend.Enabled, CommandToSend.Disabled, CommandToSend.BeepOK, CommandToSend.BeepKO, CommandToSend.Enabled })
            {
                scanner.SendCommand(command);
            }
            // Only the first four bytes that arrive are checked.
            Assert.Equal("EDBE", end.Read(4));
        }

        [Fact]
        public void CloseStopsThePollAndDropsLaterCommands()
        {
            using var end = new ScannerEnd();
            var scanner = this.scanner(end.Port);
            Assert.True(scanner.Open());
            // Opening a scanner that is already open still returns true.
            Assert.True(scanner.Open());
            Assert.True(scanner.Close());
            // Closing is expected to surface one error from the stopped poll.
            Assert.True(_errors.TryTake(out _, 5000));
            scanner.SendCommand(CommandToSend.Enabled);
            Assert.False(_errors.TryTake(out _, 300));
            // Once the port is closed, reading the pseudo-terminal fails with an IOException
            // wrapped by Wait.
            Assert.IsAssignableFrom<IOException>(Assert.ThrowsAny<AggregateException>(() => end.Read(1)).InnerException);
        }

        [Fact]
        public void LosingTheLineRaisesOnErrorAfterOneReopen()
        {
            // No using here, because the test disposes this end midway to drop the line.
            var end = new ScannerEnd();
            Assert.True(scanner(end.Port).Open());
            end.Dispose();
            Assert.True(_errors.TryTake(out _, 5000));
        }
    }
}
