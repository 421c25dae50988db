/*
 * A serializable list of dye crosstalk coefficients that can also take a whole sequence of them at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Crosstalk coefficients of several dyes.
    /// </summary>
    [Serializable]
    public class DyeCoeCollection : ModelList<DyeCoe>
    {
        public DyeCoeCollection()
        {
        }

        /// <summary>
        /// This Add overload appends a whole sequence; the work is done by AddRange.
        /// </summary>
        public void Add(IEnumerable<DyeCoe> items)
        {
            AddRange(items);
        }

        protected DyeCoeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
