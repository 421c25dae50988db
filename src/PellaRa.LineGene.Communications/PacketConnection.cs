using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// The part every connection shares: framing, the receive buffer and the request/reply
    /// exchange. A subclass moves the bytes: it implements Write and hands what it reads to
    /// OnReceived.
    /// </summary>
    public abstract class PacketConnection : IConnection
    {
        readonly PacketDecoder _decoder = new PacketDecoder();
        readonly PacketBuffer _buffer = new PacketBuffer();
        readonly object _exchangeLock = new object();

        protected PacketConnection()
        {
            ReadTimeoutMillseconds = 3000;
        }

        public abstract bool IsOpen { get; }

        public InstrumentFeature InstFeature { get; set; }

        public long ReceivedPacketCount
        {
            get { return _buffer.ReceivedCount; }
        }

        public int ReadTimeoutMillseconds { get; set; }

        public abstract void Open(InstrumentAddress address);

        public abstract void Close();

        public virtual void Reset()
        {
            lock (_decoder)
            {
                _decoder.Clear();
            }
            _buffer.Clear();
        }

        public IList<Packet> ReadReceivedPackets(Func<Packet, bool> filter, bool wait)
        {
            return _buffer.Take(filter, wait ? Math.Max(1, ReadTimeoutMillseconds) : 0);
        }

        public T CreateProtocol<T>() where T : IProtocol
        {
            var protocol = Activator.CreateInstance<T>();
            var bound = protocol as ProtocolBase;
            if (bound == null)
            {
                throw new NotSupportedException(typeof(T).Name + " is not a protocol of this connection.");
            }
            bound.Connection = this;
            return protocol;
        }

        /// <summary>
        /// Sends raw bytes to the instrument.
        /// </summary>
        protected abstract void Write(byte[] data);

        /// <summary>
        /// Hands bytes read from the instrument to the framing; whole packets go to the buffer.
        /// </summary>
        protected void OnReceived(byte[] data, int offset, int count)
        {
            lock (_decoder)
            {
                foreach (var packet in _decoder.Decode(data, offset, count))
                {
                    _buffer.Add(packet);
                }
            }
        }

        /// <summary>
        /// Sends one request and returns the data of its reply (the body after the status byte).
        /// One exchange runs at a time.
        /// </summary>
        internal byte[] Exchange(ProtocolTypes command, byte[] body)
        {
            char code = (char)command;
            lock (_exchangeLock)
            {
                if (!IsOpen)
                {
                    throw new CommunicationException("The connection to the instrument is not open.");
                }
                // A late reply to an earlier request of the same command must not be taken as
                // this one's.
                _buffer.Take(x => x.Command == code, 0);
                try
                {
                    Write(new Packet(code, body).ToBytes());
                }
                catch (Exception ex) when (!(ex is CommunicationException))
                {
                    throw new CommunicationException("Sending " + command + " failed: " + ex.Message, ex);
                }
                Packet reply = ReadReceivedPackets(x => x.Command == code, true).First();
                if (reply.Body.Length == 0)
                {
                    throw new CommunicationException("Malformed reply to " + command + ": no status byte.");
                }
                if (reply.Body[0] != 0)
                {
                    throw new CommunicationException(string.Format("The instrument refused {0} (code {1}).", command, reply.Body[0]));
                }
                return reply.Body.Skip(1).ToArray();
            }
        }
    }
}
