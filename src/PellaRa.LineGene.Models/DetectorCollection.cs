using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The detectors of an experiment, or of a target library file.
    /// </summary>
    [Serializable]
    public class DetectorCollection : SetupCollection<Detector>, ICesModel<DetectorCollection>
    {
        public DetectorCollection()
        {
        }

        public DetectorCollection DeepClone()
        {
            var clone = new DetectorCollection();
            foreach (var detector in this)
            {
                clone.Add(detector.DeepClone());
            }
            return clone;
        }

        public bool AreEqual(DetectorCollection other)
        {
            return other != null && Count == other.Count && this.Zip(other, (x, y) => x.AreEqual(y)).All(x => x);
        }

        #region Serialize
        protected DetectorCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
