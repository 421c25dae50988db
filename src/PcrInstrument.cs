/*
 * Holds the application's single IInstrument, creating a GenericInstrument on first access unless
 * one has been assigned. EnumInstrument probes every serial port with one reused SerialConnection
 * and one pair of protocol objects: it opens the port, runs ConnectProtocol, then
 * ReadSerialNoProtocol. Each port that passes all three steps is reported through the callback.
 * Ports that failed are retried in up to two more passes, with longer read timeouts and only for
 * ports that got further. GetInstrumentChannelCount reads a channel count from one digit of a
 * serial number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.Impl;


namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// PcrInstrument, pcr 仪器
    /// </summary>
    public static class PcrInstrument
    {
        /// <summary>
        /// Guards only the lazy creation in the getter; the setter does not take it.
        /// </summary>
        private static object _currentLock = new object();
        private static IInstrument _current;

        /// <summary>
        /// PcrInstrument, pcr 仪器.
        /// </summary>
        public static IInstrument Current
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once an instance exists,
                // and the inner test stops two racing threads from each creating one.
                if (_current == null)
                {
                    lock (_currentLock)
                    {
                        if (_current == null)
                        {
                            _current = new GenericInstrument();
                        }
                    }
                }
                return _current;
            }
            set
            {
                // Replaces the shared instance; assigning null makes the next get create a new
                // GenericInstrument.
                _current = value;
            }
        }

        /// <summary>
        /// EnumInstrument, 遍历仪器
        /// </summary>
        /// <param name="instrumentFound">instrumentFound 仪器发现回调</param>
        /// <param name="cancel">cancel 取消参数</param>
        public static void EnumInstrument(Action<string, string> instrumentFound, CancelEventArgs cancel)
        {
            var conn = new SerialConnection();
            var connectProtocol = conn.CreateProtocol<ConnectProtocol>();
            var readSerialNoProtocol = conn.CreateProtocol<ReadSerialNoProtocol>();

            var allPortNames = SerialConnection.GetPortNames();
            // Maps each failed port to the step it failed at: 1 open, 2 connect command, 3
            // serial-number read.
            var failedPortNames = new Dictionary<string, int>();
            Action<IEnumerable<string>> openAndTest = (portNames) =>
            {
                foreach (string portName in portNames)
                {
                    // Cancellation is checked before each port. It ends only the current pass, but
                    // later passes also return at their first port.
                    if (cancel.Cancel)
                    {
                        return;
                    }
                    try
                    {
                        conn.Open(InstrumentAddress.CreateSerialAddress(portName));
                    }
                    catch (Exception)
                    {
                        failedPortNames.Add(portName, 1);
                        continue;
                    }
                    try
                    {
                        try
                        {
                            connectProtocol.Execute();
                        }
                        catch (Exception)
                        {
                            failedPortNames.Add(portName, 2);
                            // The continue still runs the finally below, so the port is closed
                            // before the next one is tried.
                            continue;
                        }

                        try
                        {
                            readSerialNoProtocol.Execute();
                        }
                        catch (Exception)
                        {
                            failedPortNames.Add(portName, 3);
                            continue;
                        }
                    }
                    finally
                    {
                        if (conn.IsOpen)
                        {
                            conn.Close();
                        }
                    }
                    // Reported only after both commands succeeded and the port was closed, with
                    // the serial number and the port name.
                    instrumentFound(readSerialNoProtocol.SerialNo, portName);
                }
            };

            // First pass over all ports with a one-second read timeout.
            conn.ReadTimeoutMillseconds = (int)TimeSpan.FromSeconds(1).TotalMilliseconds;
            openAndTest(allPortNames);

            if (failedPortNames.Count() > 0)
            {
                // Second pass, with a two-second timeout: only ports that opened but failed a
                // command (code 2 or 3). Ports that could not be opened are not retried.
                allPortNames = failedPortNames.Keys.Where(x => failedPortNames[x] > 1).OrderBy(x => x).ToArray();
                failedPortNames.Clear();

                conn.ReadTimeoutMillseconds = (int)TimeSpan.FromSeconds(2).TotalMilliseconds;
                openAndTest(allPortNames);
            }

            if (failedPortNames.Count() > 0)
            {
                // Third pass, with a three-second timeout: only ports whose serial-number read
                // failed in the second pass. Example: a port that fails the connect command in
                // pass one (code 2) and then the read in pass two (code 3) is tried once more
                // here.
                allPortNames = failedPortNames.Keys.Where(x => failedPortNames[x] > 2).OrderBy(x => x).ToArray();
                failedPortNames.Clear();

                conn.ReadTimeoutMillseconds = (int)TimeSpan.FromSeconds(3).TotalMilliseconds;
                openAndTest(allPortNames);
            }
        }

        /// <summary>
        /// GetInstrumentChannelCount, 获取通道个数
        /// </summary>
        /// <param name="serialNo">仪器编码序列号</param>
        /// <returns>byte</returns>
        public static byte GetInstrumentChannelCount(string serialNo)
        {
            if (string.IsNullOrEmpty(serialNo))
            {
                // Null and empty inputs are both rejected with ArgumentNullException.
                throw new ArgumentNullException("serialNo");
            }

            // The seventh character (index 6) is used; a string shorter than seven characters
            // makes Substring throw.
            string channelDigit = serialNo.Substring(6, 1);
            if (channelDigit.Equals("2"))
            {
                return 2;
            }
            else if (channelDigit.Equals("4"))
            {
                return 4;
            }
            else if (channelDigit.Equals("5"))
            {
                return 5;
            }
            else if (channelDigit.Equals("6"))
            {
                return 6;
            }
            else if (channelDigit.Equals("8"))
            {
                return 8;
            }
            // Any digit other than 2, 4, 5, 6 or 8 gives 0.
            return 0;
        }

    }
}
