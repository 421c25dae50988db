/*
 * Appends values to one growing byte list in call order, and each call returns the same writer so
 * calls chain. ToArray copies the finished body. Byte, UInt16 and Int16 throw
 * ArgumentOutOfRangeException before adding anything when a value does not fit, and Bool, Temp and
 * String are built on them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// Builds a packet body. Numbers are big-endian; temperatures are signed hundredths of a
    /// degree; strings are a length byte and UTF-8.
    /// </summary>
    public class BodyWriter
    {
        readonly List<byte> _bytes = new List<byte>();

        public BodyWriter Byte(int value)
        {
            if (value < 0 || value > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", value, "Does not fit in one byte.");
            }
            _bytes.Add((byte)value);
            return this;
        }

        public BodyWriter Bool(bool value)
        {
            return Byte(value ? 1 : 0);
        }

        public BodyWriter UInt16(int value)
        {
            if (value < 0 || value > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", value, "Does not fit in two bytes.");
            }
            // High byte first, so 0x1234 goes out as 0x12 then 0x34.
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
            return this;
        }

        public BodyWriter Int16(int value)
        {
            if (value < short.MinValue || value > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", value, "Does not fit in two bytes.");
            }
            // Negative values come out in two's complement: -1 gives 0xFF 0xFF, because the shift
            // keeps the sign and the cast keeps the low byte.
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
            return this;
        }

        public BodyWriter Int32(int value)
        {
            _bytes.Add((byte)(value >> 24));
            _bytes.Add((byte)(value >> 16));
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
            return this;
        }

        /// <summary>
        /// A temperature in degrees, sent as hundredths.
        /// </summary>
        public BodyWriter Temp(double degrees)
        {
            // 36.6 degrees becomes 3660. Math.Round sends midpoints to the even neighbour, and
            // anything beyond about ±327.67 degrees makes Int16 throw.
            return Int16((int)Math.Round(degrees * 100));
        }

        public BodyWriter Bytes(byte[] value)
        {
            _bytes.AddRange(value);
            return this;
        }

        public BodyWriter String(string value)
        {
            byte[] text = Encoding.UTF8.GetBytes(value ?? "");
            // The length byte counts UTF-8 bytes, not characters, so text over 255 bytes throws
            // here before any of it is added. Null is written as a single zero length byte.
            Byte(text.Length);
            return Bytes(text);
        }

        public byte[] ToArray()
        {
            return _bytes.ToArray();
        }
    }
}
