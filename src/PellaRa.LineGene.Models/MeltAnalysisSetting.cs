using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Melt curve analysis setting: the analysed melt stage and one setting per assay.
    /// </summary>
    [Serializable]
    public class MeltAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        public MeltAnalysisSetting()
        {
            UsedStageIndex = -1;
        }

        /// <summary>
        /// Index of the analysed melt stage, or -1 when none is chosen.
        /// </summary>
        public short UsedStageIndex { get; set; }

        /// <summary>
        /// Settings per assay; null until the melt analysis is set up.
        /// </summary>
        public MeltAssayAnalysisSettingCollection AssaySettings { get; set; }

        #region Serialize
        protected MeltAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            UsedStageIndex = info.GetInt16("UsedStageIndex");
            AssaySettings = (MeltAssayAnalysisSettingCollection)info.GetValue("AssaySettings", typeof(MeltAssayAnalysisSettingCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("UsedStageIndex", UsedStageIndex);
            info.AddValue("AssaySettings", AssaySettings);
        }
        #endregion
    }

    /// <summary>
    /// Melt setting of one assay: the analysed temperature range and the lowest Tm that counts
    /// as a peak.
    /// </summary>
    [Serializable]
    public class MeltAssayAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        public MeltAssayAnalysisSetting()
        {
        }

        public string DetectorName { get; set; }

        public string AssayName { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        public double MinTem { get; set; }

        public double MaxTem { get; set; }

        public double MinTm { get; set; }

        #region Serialize
        protected MeltAssayAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            DetectorName = info.GetString("DetectorName");
            AssayName = info.GetString("AssayName");
            ChannelIndex = info.GetByte("ChannelIndex");
            MinTem = info.GetDouble("MinTem");
            MaxTem = info.GetDouble("MaxTem");
            MinTm = info.GetDouble("MinTm");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("AssayName", AssayName);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("MinTem", MinTem);
            info.AddValue("MaxTem", MaxTem);
            info.AddValue("MinTm", MinTm);
        }
        #endregion
    }

    [Serializable]
    public class MeltAssayAnalysisSettingCollection : ModelList<MeltAssayAnalysisSetting>
    {
        public MeltAssayAnalysisSettingCollection()
        {
        }

        protected MeltAssayAnalysisSettingCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
