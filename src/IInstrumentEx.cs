/*
 * Internal extension of IInstrument that adds a mutable list of packet-handling callbacks and a
 * factory for protocol objects of a requested IProtocol type.
 */
using System;
using System.Collections.Generic;
namespace PellaRa.LineGene.Services
{
    interface IInstrumentEx : IInstrument
    {
        IList<Action<HandlePacketContext>> PacketHandlers { get; }

        T CreateProtocol<T>() where T : PellaRa.LineGene.Communications.IProtocol;
    }
}
