/*
 * Keeps high resolution melt results as a three-level tree: an HRMResult holds one HRMAssayResult
 * per assay, and each of those holds one HRMWcResult per well with that well's curve arrays. Every
 * class writes its members by key in GetObjectData and reads them back under the same keys and
 * types in its protected serialization constructor, so renaming a key or changing a member type
 * makes results saved earlier fail to load. The two collection classes pass their data straight to
 * ModelList, which adds the loaded items only once the whole graph has been read, so the
 * collections are still empty while these constructors run.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// High resolution melt results, one per analysed assay.
    /// </summary>
    [Serializable]
    public class HRMResult : ISerializable
    {
        private const int schema = 1;

        public HRMResult()
        {
            // A new result starts with an empty collection; the private setter leaves callers
            // adding to it, and only the serialization constructor swaps in a loaded one.
            AssayResults = new HRMAssayResultCollection();
        }

        public HRMAssayResultCollection AssayResults { get; private set; }

        #region Serialize
        protected HRMResult(SerializationInfo info, StreamingContext context)
        {
            AssayResults = (HRMAssayResultCollection)info.GetValue("AssayResults", typeof(HRMAssayResultCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("AssayResults", AssayResults);
        }
        #endregion
    }

    [Serializable]
    public class HRMAssayResultCollection : ModelList<HRMAssayResult>
    {
        public HRMAssayResultCollection()
        {
        }

        /// <summary>
        /// Chaining to the ModelList constructor is what reads the saved items; without this
        /// constructor the formatter could not rebuild the collection.
        /// </summary>
        protected HRMAssayResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// HRM results of one assay (detector and channel) in every well that runs it.
    /// </summary>
    [Serializable]
    public class HRMAssayResult : ISerializable
    {
        private const int schema = 1;

        public HRMAssayResult()
        {
            HRMWcResults = new HRMWcResultCollection();
        }

        public string DetectorName { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        public HRMWcResultCollection HRMWcResults { get; private set; }

        #region Serialize
        protected HRMAssayResult(SerializationInfo info, StreamingContext context)
        {
            DetectorName = info.GetString("DetectorName");
            // GetByte matches the byte written for ChannelIndex; a type change needs GetObjectData
            // and this line changed together.
            ChannelIndex = info.GetByte("ChannelIndex");
            HRMWcResults = (HRMWcResultCollection)info.GetValue("HRMWcResults", typeof(HRMWcResultCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("HRMWcResults", HRMWcResults);
        }
        #endregion
    }

    [Serializable]
    public class HRMWcResultCollection : ModelList<HRMWcResult>
    {
        public HRMWcResultCollection()
        {
        }

        protected HRMWcResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// HRM curves of one well: temperatures, aligned (normalized) fluorescence and its difference
    /// from the reference curve, point by point.
    /// </summary>
    [Serializable]
    public class HRMWcResult : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// The default constructor leaves WellIndex 0 and all three arrays null until a caller sets
        /// them.
        /// </summary>
        public HRMWcResult()
        {
        }

        public short WellIndex { get; set; }

        public double[] TempData { get; set; }

        public double[] AlignedData { get; set; }

        public double[] DifferenceData { get; set; }

        #region Serialize
        protected HRMWcResult(SerializationInfo info, StreamingContext context)
        {
            WellIndex = info.GetInt16("WellIndex");
            TempData = (double[])info.GetValue("TempData", typeof(double[]));
            AlignedData = (double[])info.GetValue("AlignedData", typeof(double[]));
            DifferenceData = (double[])info.GetValue("DifferenceData", typeof(double[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellIndex", WellIndex);
            info.AddValue("TempData", TempData);
            info.AddValue("AlignedData", AlignedData);
            info.AddValue("DifferenceData", DifferenceData);
        }
        #endregion
    }
}
