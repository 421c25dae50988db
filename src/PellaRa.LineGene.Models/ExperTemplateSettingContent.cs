using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// What an experiment opened from a template takes from it: the template's name and the
    /// thresholds, gains and judgement settings the template carries.
    /// </summary>
    [Serializable]
    public class ExperTemplateSettingContent : ISerializable
    {
        private const int schema = 1;

        public ExperTemplateSettingContent()
        {
        }

        #region Properties
        public string TemplateCategory { get; set; }

        public string TemplateName { get; set; }

        /// <summary>
        /// The Ct thresholds of the template, or null.
        /// </summary>
        public CtAssayAnalysisSettingCollection AssaySettings { get; set; }

        /// <summary>
        /// The SNP X threshold of the template.
        /// </summary>
        public double XCtThreshold { get; set; }

        /// <summary>
        /// The SNP Y threshold of the template.
        /// </summary>
        public double YCtThreshold { get; set; }

        /// <summary>
        /// Whether the run uses the gains measured for the template.
        /// </summary>
        public bool IsUseTemplateGain { get; set; }

        /// <summary>
        /// Whether the template's positive and negative settings are used.
        /// </summary>
        public bool IsUseYinAndYangParam { get; set; }
        #endregion

        #region Serialize
        protected ExperTemplateSettingContent(SerializationInfo info, StreamingContext context)
        {
            TemplateCategory = info.GetString("TemplateCategory");
            TemplateName = info.GetString("TemplateName");
            AssaySettings = (CtAssayAnalysisSettingCollection)info.GetValue("AssaySettings", typeof(CtAssayAnalysisSettingCollection));
            XCtThreshold = info.GetDouble("XCtThreshold");
            YCtThreshold = info.GetDouble("YCtThreshold");
            IsUseTemplateGain = info.GetBoolean("IsUseTemplateGain");
            IsUseYinAndYangParam = info.GetBoolean("IsUseYinAndYangParam");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("TemplateCategory", TemplateCategory);
            info.AddValue("TemplateName", TemplateName);
            info.AddValue("AssaySettings", AssaySettings);
            info.AddValue("XCtThreshold", XCtThreshold);
            info.AddValue("YCtThreshold", YCtThreshold);
            info.AddValue("IsUseTemplateGain", IsUseTemplateGain);
            info.AddValue("IsUseYinAndYangParam", IsUseYinAndYangParam);
        }
        #endregion
    }
}
