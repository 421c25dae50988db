using System;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// The instrument refused a request, or sent a packet that cannot be read, or the link failed.
    /// </summary>
    [Serializable]
    public class CommunicationException : Exception
    {
        public CommunicationException(string message)
            : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CommunicationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
