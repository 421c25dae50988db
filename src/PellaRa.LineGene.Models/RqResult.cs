/*
 * Stores relative quantification results as a list of per-sample, per-detector records. RqResult
 * only wraps the RqSdResultCollection, which its constructor creates and Clear empties in place;
 * RqSdResultCollection adds nothing to ModelList but the two constructors, and each RqSdResult
 * carries its ten values through runtime serialization under one key each.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Relative quantification results, one per sample and detector.
    /// </summary>
    [Serializable]
    public class RqResult : ISerializable
    {
        private const int schema = 1;

        public RqResult()
        {
            SdResults = new RqSdResultCollection();
        }

        public RqSdResultCollection SdResults { get; private set; }

        /// <summary>
        /// Empties the existing collection instead of replacing it, and the private setter keeps it
        /// fixed outside this class, so a caller holding SdResults sees it empty.
        /// </summary>
        public void Clear()
        {
            SdResults.Clear();
        }

        #region Serialize
        protected RqResult(SerializationInfo info, StreamingContext context)
        {
            // The public constructor does not run during deserialization, so SdResults is exactly
            // the stored collection.
            SdResults = (RqSdResultCollection)info.GetValue("SdResults", typeof(RqSdResultCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("SdResults", SdResults);
        }
        #endregion
    }

    [Serializable]
    public class RqSdResultCollection : ModelList<RqSdResult>
    {
        public RqSdResultCollection()
        {
        }

        /// <summary>
        /// Forwards to ModelList so the base class restores the stored items; without this
        /// constructor the runtime could not deserialize the collection.
        /// </summary>
        protected RqSdResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Relative quantity of one sample for one detector. Avg, Max and Min are the relative
    /// quantity and its range.
    /// </summary>
    [Serializable]
    public class RqSdResult : ISerializable
    {
        private const int schema = 1;

        public RqSdResult()
        {
        }

        public string SampleId { get; set; }

        public string DetectorName { get; set; }

        public double DeltaCtMean { get; set; }

        public double DeltaCtSD { get; set; }

        public double DeltaDeltaCt { get; set; }

        public double NormalizedQuantityMean { get; set; }

        public double NormalizedQuantityStdDev { get; set; }

        public double Avg { get; set; }

        public double Max { get; set; }

        public double Min { get; set; }

        #region Serialize
        protected RqSdResult(SerializationInfo info, StreamingContext context)
        {
            // All ten values must be present in the stored data; a missing key makes
            // SerializationInfo throw.
            SampleId = info.GetString("SampleId");
            DetectorName = info.GetString("DetectorName");
            DeltaCtMean = info.GetDouble("DeltaCtMean");
            DeltaCtSD = info.GetDouble("DeltaCtSD");
            DeltaDeltaCt = info.GetDouble("DeltaDeltaCt");
            NormalizedQuantityMean = info.GetDouble("NormalizedQuantityMean");
            NormalizedQuantityStdDev = info.GetDouble("NormalizedQuantityStdDev");
            Avg = info.GetDouble("Avg");
            Max = info.GetDouble("Max");
            Min = info.GetDouble("Min");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Key order does not matter to SerializationInfo, but each name must match the one the
            // serialization constructor reads back.
            info.AddValue("schema", schema);
            info.AddValue("SampleId", SampleId);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("DeltaCtMean", DeltaCtMean);
            info.AddValue("DeltaCtSD", DeltaCtSD);
            info.AddValue("DeltaDeltaCt", DeltaDeltaCt);
            info.AddValue("NormalizedQuantityMean", NormalizedQuantityMean);
            info.AddValue("NormalizedQuantityStdDev", NormalizedQuantityStdDev);
            info.AddValue("Avg", Avg);
            info.AddValue("Max", Max);
            info.AddValue("Min", Min);
        }
        #endregion
    }
}
