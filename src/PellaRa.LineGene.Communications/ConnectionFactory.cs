using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// Opens a connection at an instrument address.
    /// </summary>
    public static class ConnectionFactory
    {
        /// <summary>
        /// Opens the connection at the address; an open connection is closed first.
        /// </summary>
        public static void Connect(InstrumentAddress address, IConnection connection)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            if (connection.IsOpen)
            {
                connection.Close();
            }
            connection.Open(address);
        }
    }
}
