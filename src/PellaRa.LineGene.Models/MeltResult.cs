/*
 * Keeps melt curve results as a tree: a MeltResult holds one MeltAssayResult per assay, each of
 * those holds one MeltWcResult per well, and each well result carries its curve and its peaks as
 * MeltPeak values. Every class saves its members by key in GetObjectData and reads them back under
 * the same keys and types in its protected serialization constructor, so a renamed key or changed
 * member type stops earlier saved results loading. The collection classes hand their data to
 * ModelList, which adds the loaded items only after the whole graph is read, so they are empty
 * while these constructors run.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Melt curve results, one per analysed assay.
    /// </summary>
    [Serializable]
    public class MeltResult : ISerializable
    {
        private const int schema = 1;

        public MeltResult()
        {
            // New results start empty; callers add to AssayResults, since the setter is private
            // and only deserialization replaces the collection.
            AssayResults = new MeltAssayResultCollection();
        }

        public MeltAssayResultCollection AssayResults { get; private set; }

        #region Serialize
        protected MeltResult(SerializationInfo info, StreamingContext context)
        {
            AssayResults = (MeltAssayResultCollection)info.GetValue("AssayResults", typeof(MeltAssayResultCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("AssayResults", AssayResults);
        }
        #endregion
    }

    [Serializable]
    public class MeltAssayResultCollection : ModelList<MeltAssayResult>
    {
        public MeltAssayResultCollection()
        {
        }

        /// <summary>
        /// Needed for deserialization; chaining to the ModelList constructor reads the saved items.
        /// </summary>
        protected MeltAssayResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Melt results of one assay (detector and channel) in every well that runs it.
    /// </summary>
    [Serializable]
    public class MeltAssayResult : ISerializable
    {
        private const int schema = 1;

        public MeltAssayResult()
        {
            WcResults = new MeltWcResultCollection();
        }

        public string DetectorName { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        public MeltWcResultCollection WcResults { get; private set; }

        #region Serialize
        protected MeltAssayResult(SerializationInfo info, StreamingContext context)
        {
            DetectorName = info.GetString("DetectorName");
            // GetByte must match the byte written for ChannelIndex.
            ChannelIndex = info.GetByte("ChannelIndex");
            WcResults = (MeltWcResultCollection)info.GetValue("WcResults", typeof(MeltWcResultCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("WcResults", WcResults);
        }
        #endregion
    }

    [Serializable]
    public class MeltWcResultCollection : ModelList<MeltWcResult>
    {
        public MeltWcResultCollection()
        {
        }

        protected MeltWcResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Melt curve of one well in one channel: intensities and their negative derivative evenly
    /// spaced from StartTemp to EndTemp, and the peaks found on it.
    /// </summary>
    [Serializable]
    public class MeltWcResult : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// The default constructor leaves every array null and ValidPeakCount 0 until they are set.
        /// </summary>
        public MeltWcResult()
        {
        }

        public short WellIndex { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        public double StartTemp { get; set; }

        public double EndTemp { get; set; }

        public double[] Intensities { get; set; }

        public double[] Derivatives { get; set; }

        /// <summary>
        /// Peaks, highest first; only the first ValidPeakCount count.
        /// </summary>
        public MeltPeak[] Peaks { get; set; }

        /// <summary>
        /// Peaks may hold more entries than count; with three peaks stored and ValidPeakCount 1,
        /// only Peaks[0], the highest, is a reported peak.
        /// </summary>
        public int ValidPeakCount { get; set; }

        #region Serialize
        protected MeltWcResult(SerializationInfo info, StreamingContext context)
        {
            WellIndex = info.GetInt16("WellIndex");
            ChannelIndex = info.GetByte("ChannelIndex");
            StartTemp = info.GetDouble("StartTemp");
            EndTemp = info.GetDouble("EndTemp");
            Intensities = (double[])info.GetValue("Intensities", typeof(double[]));
            Derivatives = (double[])info.GetValue("Derivatives", typeof(double[]));
            // MeltPeak is a serializable struct without ISerializable, so the formatter stores its
            // fields directly; renaming its properties changes the stored field names and saved
            // peaks no longer load.
            Peaks = (MeltPeak[])info.GetValue("Peaks", typeof(MeltPeak[]));
            ValidPeakCount = info.GetInt32("ValidPeakCount");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellIndex", WellIndex);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("StartTemp", StartTemp);
            info.AddValue("EndTemp", EndTemp);
            info.AddValue("Intensities", Intensities);
            info.AddValue("Derivatives", Derivatives);
            info.AddValue("Peaks", Peaks);
            info.AddValue("ValidPeakCount", ValidPeakCount);
        }
        #endregion
    }

    /// <summary>
    /// A peak of a melt derivative curve.
    /// </summary>
    [Serializable]
    public struct MeltPeak
    {
        /// <summary>
        /// Both values are set only here; the get-only properties make a peak unchangeable once
        /// built, so a changed peak is a new MeltPeak.
        /// </summary>
        public MeltPeak(double temp, double derivative)
        {
            Temp = temp;
            Derivative = derivative;
        }

        public double Temp { get; }

        public double Derivative { get; }
    }
}
