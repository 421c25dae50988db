/*
 * Holds SNP genotyping output as a list of per-well, per-detector results. Each result has a
 * genotype, a flag for a hand-set call and the two allele values. SnpResult only owns the list.
 * SnpWdResult carries the values and can be deep-copied. Every type saves through ISerializable
 * under named keys that its protected constructor reads back.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// SNP genotyping results, one per well and detector.
    /// </summary>
    [Serializable]
    public class SnpResult : ISerializable
    {
        private const int schema = 1;

        public SnpResult()
        {
            // The list is made here and, with a private setter, is replaced only by
            // deserialization.
            WdResults = new SnpWdResultCollection();
        }

        public SnpWdResultCollection WdResults { get; private set; }

        #region Serialize
        protected SnpResult(SerializationInfo info, StreamingContext context)
        {
            WdResults = (SnpWdResultCollection)info.GetValue("WdResults", typeof(SnpWdResultCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WdResults", WdResults);
        }
        #endregion
    }

    [Serializable]
    public class SnpWdResultCollection : ModelList<SnpWdResult>
    {
        public SnpWdResultCollection()
        {
        }

        protected SnpWdResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Genotype of one well for one detector, with the two allele values it was called from
    /// (Data[0] first allele, Data[1] second allele).
    /// </summary>
    [Serializable]
    public class SnpWdResult : ISerializable
    {
        private const int schema = 1;

        public SnpWdResult()
        {
            // A new result starts with two zero allele values, Data[0] and Data[1]. The setter is
            // public, so a caller can still assign an array of another length or null.
            Data = new double[2];
        }

        public short WellIndex { get; set; }

        public string DetectorName { get; set; }

        public SnpGenotype Genotype { get; set; }

        /// <summary>
        /// Whether the genotype was set by hand rather than called by the analysis.
        /// </summary>
        public bool IsManual { get; set; }

        public double[] Data { get; set; }

        public SnpWdResult DeepClone()
        {
            var clone = (SnpWdResult)MemberwiseClone();
            // The array is cloned so that editing the copy's allele values leaves the original
            // untouched. A null array stays null.
            clone.Data = Data == null ? null : (double[])Data.Clone();
            return clone;
        }

        #region Serialize
        protected SnpWdResult(SerializationInfo info, StreamingContext context)
        {
            WellIndex = info.GetInt16("WellIndex");
            DetectorName = info.GetString("DetectorName");
            Genotype = (SnpGenotype)info.GetValue("Genotype", typeof(SnpGenotype));
            IsManual = info.GetBoolean("IsManual");
            // Data is read back at whatever length was saved, not at the two-element default.
            Data = (double[])info.GetValue("Data", typeof(double[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellIndex", WellIndex);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("Genotype", Genotype);
            info.AddValue("IsManual", IsManual);
            info.AddValue("Data", Data);
        }
        #endregion
    }
}
