using System;
using System.Collections.Generic;
using System.Threading;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// Received packets waiting to be taken, in arrival order. The guard task takes the packets the
    /// instrument sends on its own; each protocol takes its own reply. Thread-safe.
    /// </summary>
    public class PacketBuffer
    {
        readonly List<Packet> _packets = new List<Packet>();
        long _receivedCount;

        /// <summary>
        /// Packets received since the buffer was made.
        /// </summary>
        public long ReceivedCount
        {
            get { return Interlocked.Read(ref _receivedCount); }
        }

        public void Add(Packet packet)
        {
            lock (_packets)
            {
                _packets.Add(packet);
                Interlocked.Increment(ref _receivedCount);
                Monitor.PulseAll(_packets);
            }
        }

        /// <summary>
        /// Removes and returns the packets that match. With a positive timeout it waits until at
        /// least one matches and throws TimeoutException when none came in time.
        /// </summary>
        public IList<Packet> Take(Func<Packet, bool> filter, int timeoutMillseconds)
        {
            int deadline = Environment.TickCount + timeoutMillseconds;
            lock (_packets)
            {
                while (true)
                {
                    var taken = new List<Packet>();
                    for (int i = 0; i < _packets.Count; i++)
                    {
                        if (filter(_packets[i]))
                        {
                            taken.Add(_packets[i]);
                            _packets.RemoveAt(i--);
                        }
                    }
                    if (taken.Count > 0 || timeoutMillseconds <= 0)
                    {
                        return taken;
                    }
                    int left = unchecked(deadline - Environment.TickCount);
                    if (left <= 0)
                    {
                        throw new TimeoutException("No packet from the instrument within " + timeoutMillseconds + " ms.");
                    }
                    Monitor.Wait(_packets, left);
                }
            }
        }

        public void Clear()
        {
            lock (_packets)
            {
                _packets.Clear();
            }
        }
    }
}
