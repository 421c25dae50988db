using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// High resolution melt analysis setting: the analysed melt stage and one setting per assay.
    /// </summary>
    [Serializable]
    public class HRMAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        public HRMAnalysisSetting()
        {
            HRMUsedStageIndex = -1;
        }

        /// <summary>
        /// Index of the analysed melt stage, or -1 when none is chosen.
        /// </summary>
        public short HRMUsedStageIndex { get; set; }

        /// <summary>
        /// Settings per assay; null until the HRM analysis is set up.
        /// </summary>
        public HRMAssayAnalysisSettingCollection HRMAssaySettings { get; set; }

        #region Serialize
        protected HRMAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            HRMUsedStageIndex = info.GetInt16("HRMUsedStageIndex");
            HRMAssaySettings = (HRMAssayAnalysisSettingCollection)info.GetValue("HRMAssaySettings", typeof(HRMAssayAnalysisSettingCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("HRMUsedStageIndex", HRMUsedStageIndex);
            info.AddValue("HRMAssaySettings", HRMAssaySettings);
        }
        #endregion
    }

    /// <summary>
    /// HRM setting of one assay. It links to the assay of its experiment and keeps the assay's
    /// detector, name and channel, so a copy can be linked again to a live assay.
    /// </summary>
    [Serializable]
    public class HRMAssayAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        private Assay _assay;

        public HRMAssayAnalysisSetting()
        {
        }

        /// <summary>
        /// The assay; setting it also takes its detector name, name and channel.
        /// </summary>
        public Assay Assay
        {
            get { return _assay; }
            set
            {
                _assay = value;
                if (value != null)
                {
                    DetectorName = value.Detector == null ? null : value.Detector.Name;
                    AssayName = value.Name;
                    ChannelIndex = value.ChannelIndex;
                }
            }
        }

        public string DetectorName { get; private set; }

        public string AssayName { get; private set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; private set; }

        /// <summary>
        /// Whether this is the setting of the assay: the same assay, or one with the same
        /// detector, channel and (when kept) name.
        /// </summary>
        internal bool IsSettingOf(Assay assay)
        {
            if (_assay != null && _assay == assay)
            {
                return true;
            }
            return assay != null
                && ChannelIndex == assay.ChannelIndex
                && (AssayName == null || AssayName == assay.Name)
                && DetectorName == (assay.Detector == null ? null : assay.Detector.Name);
        }

        /// <summary>
        /// Copies the values; the copy keeps the link to the same assay.
        /// </summary>
        public HRMAssayAnalysisSetting DeepClone()
        {
            return (HRMAssayAnalysisSetting)MemberwiseClone();
        }

        #region Serialize
        protected HRMAssayAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            _assay = (Assay)info.GetValue("Assay", typeof(Assay));
            DetectorName = info.GetString("DetectorName");
            AssayName = info.GetString("AssayName");
            ChannelIndex = info.GetByte("ChannelIndex");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Assay", _assay);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("AssayName", AssayName);
            info.AddValue("ChannelIndex", ChannelIndex);
        }
        #endregion
    }

    [Serializable]
    public class HRMAssayAnalysisSettingCollection : ModelList<HRMAssayAnalysisSetting>
    {
        public HRMAssayAnalysisSettingCollection()
        {
        }

        /// <summary>
        /// The setting of the assay, or null.
        /// </summary>
        public HRMAssayAnalysisSetting Find(Assay assay)
        {
            return this.FirstOrDefault(x => x.IsSettingOf(assay));
        }

        public HRMAssayAnalysisSettingCollection DeepClone()
        {
            var clone = new HRMAssayAnalysisSettingCollection();
            clone.AddRange(this.Select(x => x.DeepClone()));
            return clone;
        }

        protected HRMAssayAnalysisSettingCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
