using System;
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// A link to one instrument: it sends requests, keeps every received packet in a buffer and
    /// creates the protocol objects that talk over it.
    /// </summary>
    public interface IConnection
    {
        bool IsOpen { get; }

        /// <summary>
        /// What the connected instrument is (set after the handshake); packet parsers need it.
        /// </summary>
        InstrumentFeature InstFeature { get; set; }

        /// <summary>
        /// Packets received since the connection was made; grows with every packet.
        /// </summary>
        long ReceivedPacketCount { get; }

        /// <summary>
        /// How long a protocol waits for its reply.
        /// </summary>
        int ReadTimeoutMillseconds { get; set; }

        void Open(InstrumentAddress address);

        void Close();

        /// <summary>
        /// Drops half-received bytes and buffered packets.
        /// </summary>
        void Reset();

        /// <summary>
        /// Removes and returns the buffered packets that match the filter. With wait, it waits up
        /// to ReadTimeoutMillseconds for one and throws TimeoutException if none comes; without,
        /// it returns at once (maybe an empty list).
        /// </summary>
        IList<Packet> ReadReceivedPackets(Func<Packet, bool> filter, bool wait);

        T CreateProtocol<T>() where T : IProtocol;
    }
}
