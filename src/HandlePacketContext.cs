/*
 * Pairs a Packet with a Handled flag that code processing the packet can set.
 */
using PellaRa.LineGene.Communications;

namespace PellaRa.LineGene.Services
{
    public class HandlePacketContext
    {
        public readonly Packet Packet;

        public bool Handled {get;set;}

        public HandlePacketContext(Packet packet)
        {
            this.Packet = packet;
        }
    }
}
