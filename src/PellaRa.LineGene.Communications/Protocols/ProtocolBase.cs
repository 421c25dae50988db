using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// A request/reply command. Subclasses write their request body and read their reply data;
    /// made by IConnection.CreateProtocol, which binds it to the connection.
    /// </summary>
    public abstract class ProtocolBase : IProtocol
    {
        internal PacketConnection Connection { get; set; }

        protected abstract ProtocolTypes Command { get; }

        public void Execute()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("Create protocols with IConnection.CreateProtocol.");
            }
            var request = new BodyWriter();
            WriteRequest(request);
            byte[] reply = Connection.Exchange(Command, request.ToArray());
            ReadReply(new BodyReader(reply));
        }

        protected virtual void WriteRequest(BodyWriter body)
        {
        }

        protected virtual void ReadReply(BodyReader reply)
        {
        }

        /// <summary>
        /// Checks a 4-byte big-endian number given by the caller.
        /// </summary>
        protected static byte[] Number4(byte[] value, string name)
        {
            if (value == null || value.Length != 4)
            {
                throw new ArgumentException(name + " must be 4 bytes, big-endian.", name);
            }
            return value;
        }
    }
}
