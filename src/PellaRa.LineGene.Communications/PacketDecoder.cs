using System;
using System.Collections.Generic;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// Cuts a byte stream into packets (framing in <see cref="Packet"/>). Bytes before a start
    /// mark and frames with a wrong checksum are dropped.
    /// </summary>
    public class PacketDecoder
    {
        readonly List<byte> _pending = new List<byte>();

        /// <summary>
        /// Frames dropped for a wrong checksum.
        /// </summary>
        public int BadFrameCount { get; private set; }

        /// <summary>
        /// Adds received bytes and returns the packets they complete.
        /// </summary>
        public IList<Packet> Decode(byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                _pending.Add(data[i]);
            }

            var packets = new List<Packet>();
            while (true)
            {
                int start = _pending.IndexOf(Packet.StartMark);
                if (start < 0)
                {
                    _pending.Clear();
                    break;
                }
                if (start > 0)
                {
                    _pending.RemoveRange(0, start);
                }
                if (_pending.Count < 5)
                {
                    break;
                }
                int length = (_pending[2] << 8) | _pending[3];
                if (_pending.Count < length + 5)
                {
                    break;
                }
                byte[] frame = _pending.GetRange(0, length + 5).ToArray();
                if (Packet.Checksum(frame, 1, length + 3) != frame[frame.Length - 1])
                {
                    // Skip this start mark only: a real frame may begin inside the bad one.
                    BadFrameCount++;
                    _pending.RemoveAt(0);
                    continue;
                }
                _pending.RemoveRange(0, frame.Length);
                var body = new byte[length];
                Buffer.BlockCopy(frame, 4, body, 0, length);
                packets.Add(new Packet((char)frame[1], body));
            }
            return packets;
        }

        public void Clear()
        {
            _pending.Clear();
        }
    }
}
