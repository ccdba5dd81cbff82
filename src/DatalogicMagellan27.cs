/*
 * Wraps a serial-port barcode scanner behind the IScanner interface and sends all port work
 * through one queue of commands. Open configures and opens the port, then queues a first Read.
 * Each dequeued Read queues another Read and appends the received characters to a buffer. A
 * complete line is raised through OnReadNewLine. Other commands write single bytes to the port. A
 * failure either reopens the port or stops polling and raises OnError, depending on whether Close
 * or a failed Open has cleared the continue flag.
 */
using Common.Helper;
using StandardHelper.Enum;
using System;
using System.IO.Ports;

namespace SerialReader
{
    /// <summary>
    /// Read drives the polling loop; each other command leads to at most one byte being written.
    /// </summary>
    public enum CommandToSend
    {
        None,
        Read,
        Enabled,
        Disabled,
        BeepOK,
        BeepKO
    }

    public delegate void OnReadNewLineEvent(object sender, string line);

    public delegate void OnErrorEvent(object sender, Exception ex);

    public interface IScanner
    {
        event OnReadNewLineEvent OnReadNewLine;
        event OnErrorEvent OnError;

        void SendCommand(CommandToSend commandToSend);

        bool Open();

        bool Close();
    }

    public class DatalogicMagellan27:IScanner
    {
        public QueueManager<CommandToSend> _queue;

        /// <summary>
        /// False while a port is being opened and after Close; the dequeue handler checks it to
        /// choose between reopening and stopping.
        /// </summary>
        private bool _continue;
        /// <summary>
        /// Set once a Read is cycling through the queue, so a reopen does not start a second
        /// polling loop.
        /// </summary>
        private bool _polling;
        private SerialPort _serialPort;

        /// <summary>
        /// Holds the characters received since the last carriage return, so a code split across
        /// several polls is joined before it is raised.
        /// </summary>
        private string _partialEan = "";

        private StandardHelper.Enum.Parity _parity;
        private StandardHelper.Enum.StopBits _stopBits;
        private StandardHelper.Enum.Handshake _handshake;
        private int _dataBits;
        private string _portName;
        private int _baudRate;

        public event OnReadNewLineEvent OnReadNewLine;

        public event OnErrorEvent OnError;

        public DatalogicMagellan27(string portName, int baudRate, StandardHelper.Enum.Parity parity, int dataBits, StandardHelper.Enum.StopBits stopBits, StandardHelper.Enum.Handshake handshake)
        {
            _continue = true;
            _parity = parity;
            _stopBits = stopBits;
            _dataBits = dataBits;
            _portName = portName;
            _baudRate = baudRate;
            _handshake = handshake;

            _queue = new QueueManager<CommandToSend>("Serial_" + portName, true, 1);
            _queue.OnDequeue += _queue_OnDequeue;
        }

        public void SendCommand(CommandToSend commandToSend)
        {
            _queue?.Enqueue(commandToSend);
        }

        public bool Open()
        {
            try
            {
                _serialPort?.Dispose();
                _serialPort = new SerialPort();
                _serialPort.PortName = _portName;
                _serialPort.BaudRate = _baudRate;
                // These casts convert by numeric value, so the StandardHelper enums must use the
                // same values as the System.IO.Ports ones.
                _serialPort.Parity = (System.IO.Ports.Parity)_parity;
                _serialPort.DataBits = _dataBits;
                _serialPort.StopBits = (System.IO.Ports.StopBits)_stopBits;
                _serialPort.Handshake = (System.IO.Ports.Handshake)_handshake;
                _serialPort.ReadTimeout = 500;
                _serialPort.WriteTimeout = 500;
                _serialPort.DtrEnable = true;
                _serialPort.RtsEnable = true;

                // If Open throws, this flag stays false, so the next failing poll stops polling
                // and raises OnError instead of reopening again.
                _continue = false;

                _serialPort.Open();

                _continue = true;
                read();

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, 1000);
                return false;
            }
        }

        public bool Close()
        {
            try
            {
                _continue = false;
                // If Open never ran, _serialPort is null; the exception is logged and false is
                // returned.
                _serialPort.Close();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, 1000);
                return false;
            }
        }

        private void _queue_OnDequeue(object sender, DequeueEventArgs<CommandToSend> e)
        {
            try
            {
                switch (e.Data)
                {
                    case CommandToSend.Read:
                        // The next Read is queued before reading, so polling continues even if
                        // ReadExisting throws. Only the Clear in the error branch ends the loop.
                        _queue.Enqueue(CommandToSend.Read);

                        var line = _serialPort.ReadExisting();
                        Logger.VerboseInfo("Partial Read ean: '" + line + "'");

                        foreach (var chr in line)
                        {
                            // Example: polls returning "123" and then "45\r6" raise one
                            // OnReadNewLine with "12345", and "6" stays buffered for the next
                            // poll.
                            if (chr == 13)
                            {
                                Logger.DebugInfo("Read ean: " + _partialEan);
                                OnReadNewLine?.Invoke(this, _partialEan);
                                _partialEan = "";
                            }
                            else
                            {
                                _partialEan += chr;
                            }
                        }

                        break;
                    case CommandToSend.Enabled:
                        // When the port is closed, the command is dropped without error.
                        if (_serialPort.IsOpen)
                        {
                            _serialPort.Write(new byte[] { 0x45 }, 0, 1);
                        }
                        break;
                    case CommandToSend.Disabled:
                        if (_serialPort.IsOpen)
                        {
                            _serialPort.Write(new byte[] { 0x44 }, 0, 1);
                        }
                        break;
                    case CommandToSend.BeepOK:
                        if (_serialPort.IsOpen)
                        {
                            _serialPort.Write(new byte[] { 0x42 }, 0, 1);
                        }
                        break;
                    case CommandToSend.BeepKO:
                        break;
                    default:
                        break;
                }
            }
            catch (TimeoutException) { }
            catch (Exception ex)
            {
                Logger.Error(ex, 1000);

                // Timeouts are ignored above, losing only that command. Any other failure reopens
                // the port while _continue is true, and the Read already queued keeps polling on
                // the new port.
                if (_continue)
                {
                    Open();
                }
                else
                {
                    _queue?.Clear();
                    _polling = false;
                    OnError?.Invoke(this, ex);
                }
            }
        }

        private void read()
        {
            // A reopen keeps the poll that is already queued.
            if (!_polling)
            {
                // Queues the first Read, which the handler then keeps re-queueing.
                _queue.Enqueue(CommandToSend.Read);
            }
            _polling = true;
        }
    }
}
