/*
 * Holds an experiment's analysis settings in two serializable types: AnalysisSetting, with one
 * part per kind of analysis (Ct, SNP, relative quantification, melt, HRM and standard curve), and
 * AnalysisSetting2, whose stored thresholds and default negative judgement may be null. Both write
 * their state through ISerializable under fixed string keys, and their protected constructors read
 * the same keys back, so renaming a key on one side only leaves stored settings unreadable.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Analysis setting of an experiment: one part per kind of analysis.
    /// </summary>
    [Serializable]
    public class AnalysisSetting : ISerializable
    {
        /// <summary>
        /// Written under the "schema" key with each serialized object; the deserializing
        /// constructor does not read it.
        /// </summary>
        private const int schema = 1;

        /// <summary>
        /// A new setting starts with a fresh default object for each of the six parts, so callers
        /// can use any part without a null check.
        /// </summary>
        public AnalysisSetting()
        {
            CtSetting = new CtAnalysisSetting();
            SnpSetting = new SnpAnalysisSetting();
            RqSetting = new RqAnalysisSetting();
            MeltSetting = new MeltAnalysisSetting();
            HRMSetting = new HRMAnalysisSetting();
            StdCurveSetting = new StdCurveSetting();
        }

        /// <summary>
        /// The setters are private: only the constructors replace a part, and callers change
        /// settings through the part objects.
        /// </summary>
        public CtAnalysisSetting CtSetting { get; private set; }

        public SnpAnalysisSetting SnpSetting { get; private set; }

        public RqAnalysisSetting RqSetting { get; private set; }

        public MeltAnalysisSetting MeltSetting { get; private set; }

        public HRMAnalysisSetting HRMSetting { get; private set; }

        public StdCurveSetting StdCurveSetting { get; private set; }

        #region Serialize
        /// <summary>
        /// SerializationInfo.GetValue throws when a key is absent, so stored data without any one
        /// of the six keys cannot be read; a part stored as null comes back null.
        /// </summary>
        protected AnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            CtSetting = (CtAnalysisSetting)info.GetValue("CtSetting", typeof(CtAnalysisSetting));
            SnpSetting = (SnpAnalysisSetting)info.GetValue("SnpSetting", typeof(SnpAnalysisSetting));
            RqSetting = (RqAnalysisSetting)info.GetValue("RqSetting", typeof(RqAnalysisSetting));
            MeltSetting = (MeltAnalysisSetting)info.GetValue("MeltSetting", typeof(MeltAnalysisSetting));
            HRMSetting = (HRMAnalysisSetting)info.GetValue("HRMSetting", typeof(HRMAnalysisSetting));
            StdCurveSetting = (StdCurveSetting)info.GetValue("StdCurveSetting", typeof(StdCurveSetting));
        }

        /// <summary>
        /// Each key written here must match the name the deserializing constructor reads.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("CtSetting", CtSetting);
            info.AddValue("SnpSetting", SnpSetting);
            info.AddValue("RqSetting", RqSetting);
            info.AddValue("MeltSetting", MeltSetting);
            info.AddValue("HRMSetting", HRMSetting);
            info.AddValue("StdCurveSetting", StdCurveSetting);
        }
        #endregion
    }

    /// <summary>
    /// Analysis defaults kept with an experiment apart from its analysis: stored thresholds
    /// (e.g. read from an XML file) and the default negative judgement.
    /// </summary>
    [Serializable]
    public class AnalysisSetting2 : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// Unlike AnalysisSetting, a new instance leaves both properties null.
        /// </summary>
        public AnalysisSetting2()
        {
        }

        /// <summary>
        /// Stored thresholds that override the defaults; null when there are none.
        /// </summary>
        public CtAssayAnalysisSettingCollection AssaySettings { get; set; }

        /// <summary>
        /// The default negative judgement; null until one is taken.
        /// </summary>
        public NegativeJudgementSetting DefaultNegativeJudgementSetting { get; set; }

        #region Serialize
        /// <summary>
        /// Null values written by GetObjectData are read back as null, so an object with no
        /// thresholds or judgement keeps them null after a round trip.
        /// </summary>
        protected AnalysisSetting2(SerializationInfo info, StreamingContext context)
        {
            AssaySettings = (CtAssayAnalysisSettingCollection)info.GetValue("AssaySettings", typeof(CtAssayAnalysisSettingCollection));
            DefaultNegativeJudgementSetting = (NegativeJudgementSetting)info.GetValue("DefaultNegativeJudgementSetting", typeof(NegativeJudgementSetting));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("AssaySettings", AssaySettings);
            info.AddValue("DefaultNegativeJudgementSetting", DefaultNegativeJudgementSetting);
        }
        #endregion
    }
}
