using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The reference gains measured on an instrument, one entry per dye.
    /// </summary>
    [Serializable]
    public class MeasuredReferenceGain : ModelList<DyeReferenceGain>
    {
        public MeasuredReferenceGain()
        {
        }

        protected MeasuredReferenceGain(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
