using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Melt curve analysis setting: the analysed melt stage and one setting per assay.
    /// </summary>
    [Serializable]
    public class MeltAnalysisSetting : ICesModel<MeltAnalysisSetting>, ISerializable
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

        public MeltAnalysisSetting DeepClone()
        {
            return new MeltAnalysisSetting()
            {
                UsedStageIndex = UsedStageIndex,
                AssaySettings = AssaySettings == null ? null : AssaySettings.DeepClone(),
            };
        }

        public bool AreEqual(MeltAnalysisSetting other)
        {
            return other != null
                && UsedStageIndex == other.UsedStageIndex
                && (AssaySettings == null ? other.AssaySettings == null : AssaySettings.AreEqual(other.AssaySettings));
        }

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
    public class MeltAssayAnalysisSetting : ICesModel<MeltAssayAnalysisSetting>, ISerializable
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

        public MeltAssayAnalysisSetting DeepClone()
        {
            return (MeltAssayAnalysisSetting)MemberwiseClone();
        }

        public bool AreEqual(MeltAssayAnalysisSetting other)
        {
            return other != null
                && DetectorName == other.DetectorName
                && AssayName == other.AssayName
                && ChannelIndex == other.ChannelIndex
                && MinTem == other.MinTem
                && MaxTem == other.MaxTem
                && MinTm == other.MinTm;
        }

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
    public class MeltAssayAnalysisSettingCollection : ModelList<MeltAssayAnalysisSetting>, ICesModel<MeltAssayAnalysisSettingCollection>
    {
        public MeltAssayAnalysisSettingCollection()
        {
        }

        public MeltAssayAnalysisSettingCollection DeepClone()
        {
            var clone = new MeltAssayAnalysisSettingCollection();
            clone.AddRange(this.Select(x => x.DeepClone()));
            return clone;
        }

        public bool AreEqual(MeltAssayAnalysisSettingCollection other)
        {
            return other != null && other.Count == Count && this.Zip(other, (x, y) => x.AreEqual(y)).All(x => x);
        }

        protected MeltAssayAnalysisSettingCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
