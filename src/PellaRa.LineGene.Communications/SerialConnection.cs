/*
 * Carries packets over a serial port. Open closes and resets any earlier port, opens the new one
 * and starts a background thread that reads chunks of up to 1024 bytes and passes them to
 * OnReceived. Write sends bytes straight to the port and throws CommunicationException when the
 * port is not open. The reader thread and Close coordinate through the _port field. Close clears
 * that field before closing the port, and the loop stops once _port no longer refers to its own
 * port or that port is closed. Reset discards the port's buffers after the base reset.
 */
using System;
using System.IO.Ports;
using System.Threading;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// A connection over a serial port (115200 baud, 8 data bits, no parity, one stop bit). A
    /// reader thread hands incoming bytes to the framing.
    /// </summary>
    public class SerialConnection : PacketConnection
    {
        public const int BaudRate = 115200;

        SerialPort _port;
        Thread _reader;

        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public override bool IsOpen
        {
            get
            {
                var port = _port;
                return port != null && port.IsOpen;
            }
        }

        public override void Open(InstrumentAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            Close();
            Reset();
            var port = new SerialPort(address.PortName, BaudRate, Parity.None, 8, StopBits.One);
            // The short read timeout makes Read return regularly with a TimeoutException, so the
            // loop can recheck whether its port is still the current one.
            port.ReadTimeout = 100;
            port.WriteTimeout = ReadTimeoutMillseconds;
            port.Open();
            _port = port;
            _reader = new Thread(() => ReadLoop(port)) { IsBackground = true, Name = "SerialConnection " + address.PortName };
            _reader.Start();
        }

        public override void Close()
        {
            var port = _port;
            _port = null;
            if (port != null)
            {
                port.Close();
            }
            var reader = _reader;
            _reader = null;
            // The join is skipped when Close runs on the reader thread itself, since that thread
            // cannot wait for itself. Otherwise Close waits up to one second for the reader to
            // end.
            if (reader != null && reader != Thread.CurrentThread)
            {
                reader.Join(1000);
            }
        }

        public override void Reset()
        {
            base.Reset();
            var port = _port;
            if (port != null && port.IsOpen)
            {
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
            }
        }

        protected override void Write(byte[] data)
        {
            var port = _port;
            if (port == null || !port.IsOpen)
            {
                throw new CommunicationException("The serial port is not open.");
            }
            port.Write(data, 0, data.Length);
        }

        void ReadLoop(SerialPort port)
        {
            var buffer = new byte[1024];
            while (_port == port && port.IsOpen)
            {
                try
                {
                    int count = port.Read(buffer, 0, buffer.Length);
                    if (count > 0)
                    {
                        OnReceived(buffer, 0, count);
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (Exception)
                {
                    // The port was closed or the device was removed.
                    break;
                }
            }
        }
    }
}
