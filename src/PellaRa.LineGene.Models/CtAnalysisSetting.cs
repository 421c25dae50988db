using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Ct analysis setting: the algorithm, the analysed stages, the baseline step and the
    /// threshold of each assay.
    /// </summary>
    [Serializable]
    public class CtAnalysisSetting : ICesModel<CtAnalysisSetting>, ISerializable
    {
        private const int schema = 1;

        public CtAnalysisSetting()
        {
            UsedStages = new int[0];
            UsedStep = -1;
            AssaySettings = new CtAssayAnalysisSettingCollection();
        }

        public string AlgorithmName { get; set; }

        public bool IsSCurveFittingEnabled { get; set; }

        /// <summary>
        /// Indexes of the program stages whose cycles are analysed together.
        /// </summary>
        public int[] UsedStages { get; set; }

        /// <summary>
        /// Index of the step used as baseline, or -1 for the default.
        /// </summary>
        public int UsedStep { get; set; }

        public CtAssayAnalysisSettingCollection AssaySettings { get; private set; }

        public CtAnalysisSetting DeepClone()
        {
            return new CtAnalysisSetting()
            {
                AlgorithmName = AlgorithmName,
                IsSCurveFittingEnabled = IsSCurveFittingEnabled,
                UsedStages = UsedStages == null ? null : (int[])UsedStages.Clone(),
                UsedStep = UsedStep,
                AssaySettings = AssaySettings.DeepClone(),
            };
        }

        public bool AreEqual(CtAnalysisSetting other)
        {
            return other != null
                && AlgorithmName == other.AlgorithmName
                && IsSCurveFittingEnabled == other.IsSCurveFittingEnabled
                && (UsedStages ?? new int[0]).SequenceEqual(other.UsedStages ?? new int[0])
                && UsedStep == other.UsedStep
                && AssaySettings.AreEqual(other.AssaySettings);
        }

        #region Serialize
        protected CtAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            AlgorithmName = info.GetString("AlgorithmName");
            IsSCurveFittingEnabled = info.GetBoolean("IsSCurveFittingEnabled");
            UsedStages = (int[])info.GetValue("UsedStages", typeof(int[]));
            UsedStep = info.GetInt32("UsedStep");
            AssaySettings = (CtAssayAnalysisSettingCollection)info.GetValue("AssaySettings", typeof(CtAssayAnalysisSettingCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("AlgorithmName", AlgorithmName);
            info.AddValue("IsSCurveFittingEnabled", IsSCurveFittingEnabled);
            info.AddValue("UsedStages", UsedStages);
            info.AddValue("UsedStep", UsedStep);
            info.AddValue("AssaySettings", AssaySettings);
        }
        #endregion
    }

    /// <summary>
    /// Threshold of one assay (detector and channel).
    /// </summary>
    [Serializable]
    public class CtAssayAnalysisSetting : ICesModel<CtAssayAnalysisSetting>, ISerializable
    {
        private const int schema = 1;

        public CtAssayAnalysisSetting()
        {
            AutomaticThreshold = true;
        }

        public string DetectorName { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        public double Threshold { get; set; }

        /// <summary>
        /// Whether the analysis sets the threshold itself.
        /// </summary>
        public bool AutomaticThreshold { get; set; }

        public CtAssayAnalysisSetting DeepClone()
        {
            return (CtAssayAnalysisSetting)MemberwiseClone();
        }

        public bool AreEqual(CtAssayAnalysisSetting other)
        {
            return other != null
                && DetectorName == other.DetectorName
                && ChannelIndex == other.ChannelIndex
                && Threshold == other.Threshold
                && AutomaticThreshold == other.AutomaticThreshold;
        }

        #region Serialize
        protected CtAssayAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            DetectorName = info.GetString("DetectorName");
            ChannelIndex = info.GetByte("ChannelIndex");
            Threshold = info.GetDouble("Threshold");
            AutomaticThreshold = info.GetBoolean("AutomaticThreshold");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("Threshold", Threshold);
            info.AddValue("AutomaticThreshold", AutomaticThreshold);
        }
        #endregion
    }

    [Serializable]
    public class CtAssayAnalysisSettingCollection : ModelList<CtAssayAnalysisSetting>, ICesModel<CtAssayAnalysisSettingCollection>
    {
        public CtAssayAnalysisSettingCollection()
        {
        }

        public CtAssayAnalysisSettingCollection DeepClone()
        {
            var clone = new CtAssayAnalysisSettingCollection();
            clone.AddRange(this.Select(x => x.DeepClone()));
            return clone;
        }

        public bool AreEqual(CtAssayAnalysisSettingCollection other)
        {
            return other != null && other.Count == Count && this.Zip(other, (x, y) => x.AreEqual(y)).All(x => x);
        }

        protected CtAssayAnalysisSettingCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// What a Ct algorithm lets the user edit.
    /// </summary>
    public class CtAnalysisAlgInfo
    {
        public string Name { get; set; }

        public bool CanEditBaseline { get; set; }

        public bool CanEditThreshold { get; set; }
    }
}
