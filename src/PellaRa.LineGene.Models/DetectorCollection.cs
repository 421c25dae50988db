using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The detectors of an experiment, or of a target library file.
    /// </summary>
    [Serializable]
    public class DetectorCollection : SetupCollection<Detector>
    {
        public DetectorCollection()
        {
        }

        #region Serialize
        protected DetectorCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
