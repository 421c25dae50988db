/*
 * Takes values off a byte array in order, moving one read position forward. Each read first checks
 * the length through Need, so a short body raises the packet exception rather than an index error.
 * Integers are big-endian, and a string is one length byte followed by that many UTF-8 bytes. The
 * reads must follow the order in which the fields were written.
 */
using System.Text;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// Reads a packet body written as <see cref="BodyWriter"/> writes it. Reading past the end
    /// throws CommunicationException (a malformed packet).
    /// </summary>
    public class BodyReader
    {
        readonly byte[] _body;
        int _position;

        public BodyReader(byte[] body)
        {
            // A null body reads as empty, so the first read throws.
            _body = body ?? new byte[0];
        }

        /// <summary>
        /// Bytes not read yet.
        /// </summary>
        public int Remaining
        {
            get { return _body.Length - _position; }
        }

        public byte Byte()
        {
            Need(1);
            return _body[_position++];
        }

        public bool Bool()
        {
            return Byte() != 0;
        }

        public int UInt16()
        {
            Need(2);
            // Big-endian: the bytes 0x01 0x2C give 300.
            int value = (_body[_position] << 8) | _body[_position + 1];
            _position += 2;
            return value;
        }

        public int Int16()
        {
            // The cast makes the value signed: 0xFF 0x38 is 65336 unsigned and -200 here.
            return (short)UInt16();
        }

        public int Int32()
        {
            Need(4);
            int value = (_body[_position] << 24) | (_body[_position + 1] << 16) | (_body[_position + 2] << 8) | _body[_position + 3];
            _position += 4;
            return value;
        }

        /// <summary>
        /// A temperature in degrees, read from hundredths.
        /// </summary>
        public double Temp()
        {
            // The value is signed hundredths, so -200 gives -2.00 degrees, and the range is
            // -327.68 to 327.67.
            return Int16() / 100.0;
        }

        public byte[] Bytes(int count)
        {
            Need(count);
            var value = new byte[count];
            System.Buffer.BlockCopy(_body, _position, value, 0, count);
            _position += count;
            return value;
        }

        public string String()
        {
            // The length is one byte, so a string holds at most 255 bytes.
            int length = Byte();
            return Encoding.UTF8.GetString(Bytes(length));
        }

        void Need(int count)
        {
            // A negative count is rejected as well, so it cannot reach the copy.
            if (count < 0 || Remaining < count)
            {
                throw new CommunicationException("Malformed packet: the body is shorter than expected.");
            }
        }
    }
}
