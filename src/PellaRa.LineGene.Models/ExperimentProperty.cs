using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The general properties of an experiment. Properties holds the named extras (FileVersion,
    /// SoftVersion, isProfessionalVersion, IsArchived, ArchivedTime, TemplateContents,
    /// ReferenceSampleId ...).
    /// </summary>
    [Serializable]
    public class ExperimentProperty : ISerializable
    {
        private const int schema = 1;

        public ExperimentProperty()
        {
            Properties = new StringProperties();
            Purpose = ExperimentPurpose.Normal;
        }

        #region Properties
        public ExperimentType ExperimentType { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// What the experiment is for: one of the ExperimentPurpose names.
        /// </summary>
        public string Purpose { get; set; }

        /// <summary>
        /// The number of channels the experiment may use.
        /// </summary>
        public byte ValidChannelCount { get; set; }

        /// <summary>
        /// The dye that normalizes the others, or null/empty for none.
        /// </summary>
        public string PassiveReferenceDyeName { get; set; }

        public string ConcentrationUnit { get; set; }

        /// <summary>
        /// The id of the experiment in the experiment database, or null.
        /// </summary>
        public string ExperID { get; set; }

        /// <summary>
        /// The language the experiment was created in.
        /// </summary>
        public string LangName { get; set; }

        public StringProperties Properties { get; private set; }
        #endregion

        #region Serialize
        protected ExperimentProperty(SerializationInfo info, StreamingContext context)
        {
            ExperimentType = (ExperimentType)info.GetValue("ExperimentType", typeof(ExperimentType));
            Name = info.GetString("Name");
            Comment = info.GetString("Comment");
            Purpose = info.GetString("Purpose");
            ValidChannelCount = info.GetByte("ValidChannelCount");
            PassiveReferenceDyeName = info.GetString("PassiveReferenceDyeName");
            ConcentrationUnit = info.GetString("ConcentrationUnit");
            ExperID = info.GetString("ExperID");
            LangName = info.GetString("LangName");
            Properties = (StringProperties)info.GetValue("Properties", typeof(StringProperties));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("ExperimentType", ExperimentType);
            info.AddValue("Name", Name);
            info.AddValue("Comment", Comment);
            info.AddValue("Purpose", Purpose);
            info.AddValue("ValidChannelCount", ValidChannelCount);
            info.AddValue("PassiveReferenceDyeName", PassiveReferenceDyeName);
            info.AddValue("ConcentrationUnit", ConcentrationUnit);
            info.AddValue("ExperID", ExperID);
            info.AddValue("LangName", LangName);
            info.AddValue("Properties", Properties);
        }
        #endregion
    }
}
