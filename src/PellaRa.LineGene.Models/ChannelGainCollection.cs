/*
 * A ModelList of per-channel gain coefficients. Its bulk Add hands the items to AddRange, and
 * serialization is left entirely to the base list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Crosstalk gain coefficients of several channels.
    /// </summary>
    [Serializable]
    public class ChannelGainCollection : ModelList<ChannelGain>
    {
        public ChannelGainCollection()
        {
        }

        /// <summary>
        /// Adds every item of the sequence in the order given.
        /// </summary>
        public void Add(IEnumerable<ChannelGain> items)
        {
            AddRange(items);
        }

        protected ChannelGainCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
