using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The dyes of an experiment (or of the dye file). An experiment freezes its dyes once they
    /// are set up.
    /// </summary>
    [Serializable]
    public class DyeCollection : SetupCollection<Dye>
    {
        public DyeCollection()
        {
        }

        public void Add(IEnumerable<Dye> dyes)
        {
            foreach (var dye in dyes)
            {
                Add(dye);
            }
        }

        public void Freeze()
        {
            IsFrozen = true;
        }

        /// <summary>
        /// The 1-based channel of the named dye, or 0 when no dye has that name.
        /// </summary>
        public int GetChannelByDye(string dyeName)
        {
            var dye = this.FirstOrDefault(x => x.Name == dyeName);
            return dye == null ? 0 : dye.Channel;
        }

        #region Serialize
        protected DyeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
