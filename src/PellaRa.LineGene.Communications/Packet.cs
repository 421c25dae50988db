using System;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// One packet between the program and the instrument.
    /// <para>Frame on the wire:</para>
    /// <code>
    /// 0xA5 | command (1 byte, an ASCII letter) | body length (2 bytes, big-endian) | body | checksum (1 byte)
    /// checksum = XOR of the command byte, both length bytes and every body byte
    /// </code>
    /// <para>A request and its reply carry the same command. A reply body starts with a status
    /// byte (0 accepted, any other value is the instrument's refusal code) followed by the reply
    /// data. Packets the instrument sends on its own (runtime, fluorescence, run or dry end,
    /// faults, origin results) have no status byte. Numbers in bodies are big-endian.</para>
    /// </summary>
    public class Packet
    {
        /// <summary>
        /// The first byte of every frame.
        /// </summary>
        public const byte StartMark = 0xA5;

        /// <summary>
        /// The largest body a frame can carry.
        /// </summary>
        public const int MaxBodyLength = ushort.MaxValue;

        public Packet(char command, byte[] body)
        {
            if (command > 0xFF)
            {
                throw new ArgumentOutOfRangeException("command");
            }
            body = body ?? new byte[0];
            if (body.Length > MaxBodyLength)
            {
                throw new ArgumentOutOfRangeException("body");
            }
            Command = command;
            Body = body;
        }

        public char Command { get; private set; }

        public byte[] Body { get; private set; }

        /// <summary>
        /// The frame of this packet.
        /// </summary>
        public byte[] ToBytes()
        {
            var frame = new byte[Body.Length + 5];
            frame[0] = StartMark;
            frame[1] = (byte)Command;
            frame[2] = (byte)(Body.Length >> 8);
            frame[3] = (byte)Body.Length;
            Buffer.BlockCopy(Body, 0, frame, 4, Body.Length);
            frame[frame.Length - 1] = Checksum(frame, 1, Body.Length + 3);
            return frame;
        }

        /// <summary>
        /// XOR of count bytes from offset.
        /// </summary>
        public static byte Checksum(byte[] data, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum ^= data[i];
            }
            return sum;
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]", Command, BitConverter.ToString(Body));
        }
    }
}
