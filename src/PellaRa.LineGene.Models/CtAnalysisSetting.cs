using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Ct analysis setting: the algorithm, the analysed stages, the baseline step and the
    /// threshold of each assay.
    /// </summary>
    [Serializable]
    public class CtAnalysisSetting : ISerializable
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
    public class CtAssayAnalysisSetting : ISerializable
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
    public class CtAssayAnalysisSettingCollection : ModelList<CtAssayAnalysisSetting>
    {
        public CtAssayAnalysisSettingCollection()
        {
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
