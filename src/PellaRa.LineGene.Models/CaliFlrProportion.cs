using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Fluorescence proportion calibration: one factor per well that scales the well to the
    /// strongest one (1 means no correction).
    /// </summary>
    [Serializable]
    public class CaliFlrProportion : ISerializable
    {
        private const int schema = 1;

        public CaliFlrProportion()
        {
        }

        public double[] Proportions { get; set; }

        #region Serialize
        protected CaliFlrProportion(SerializationInfo info, StreamingContext context)
        {
            Proportions = (double[])info.GetValue("Proportions", typeof(double[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Proportions", Proportions);
        }
        #endregion
    }
}
