using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Ct result of one well in one channel.
    /// </summary>
    [Serializable]
    public class CtWcResult : ISerializable
    {
        private const int schema = 1;

        public CtWcResult()
        {
        }

        public short WellIndex { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        /// <summary>
        /// Ct value; 0 or less when the well did not amplify.
        /// </summary>
        public double Ct { get; set; }

        /// <summary>
        /// Calculated concentration; 0 or less when none was calculated.
        /// </summary>
        public double Concentration { get; set; }

        public CtWcResult DeepClone()
        {
            return (CtWcResult)MemberwiseClone();
        }

        #region Serialize
        protected CtWcResult(SerializationInfo info, StreamingContext context)
        {
            WellIndex = info.GetInt16("WellIndex");
            ChannelIndex = info.GetByte("ChannelIndex");
            Ct = info.GetDouble("Ct");
            Concentration = info.GetDouble("Concentration");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellIndex", WellIndex);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("Ct", Ct);
            info.AddValue("Concentration", Concentration);
        }
        #endregion
    }

    /// <summary>
    /// Ct results of wells.
    /// </summary>
    [Serializable]
    public class CtWcResultCollection : ModelList<CtWcResult>
    {
        public CtWcResultCollection()
        {
        }

        protected CtWcResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Ct result of one sample for one assay and task type: the mean and SD over its replicate
    /// wells.
    /// </summary>
    [Serializable]
    public class CtScResult : ISerializable
    {
        private const int schema = 1;

        public CtScResult(string sampleId, Assay assay, AssayTaskType taskType)
        {
            SampleId = sampleId;
            DetectorName = assay.Detector == null ? null : assay.Detector.Name;
            AssayName = assay.Name;
            ChannelIndex = assay.ChannelIndex;
            TaskType = taskType;
        }

        public string SampleId { get; private set; }

        public string DetectorName { get; private set; }

        public string AssayName { get; private set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; private set; }

        public AssayTaskType TaskType { get; private set; }

        public double CtMean { get; set; }

        public double CtSD { get; set; }

        public double ConcentrationMean { get; set; }

        public double ConcentrationSD { get; set; }

        /// <summary>
        /// Tells whether this is the result of the sample for the assay and task type.
        /// </summary>
        internal bool IsResultOf(string sampleId, Assay assay, AssayTaskType taskType)
        {
            return SampleId == sampleId
                && TaskType == taskType
                && ChannelIndex == assay.ChannelIndex
                && AssayName == assay.Name
                && DetectorName == (assay.Detector == null ? null : assay.Detector.Name);
        }

        #region Serialize
        protected CtScResult(SerializationInfo info, StreamingContext context)
        {
            SampleId = info.GetString("SampleId");
            DetectorName = info.GetString("DetectorName");
            AssayName = info.GetString("AssayName");
            ChannelIndex = info.GetByte("ChannelIndex");
            TaskType = (AssayTaskType)info.GetValue("TaskType", typeof(AssayTaskType));
            CtMean = info.GetDouble("CtMean");
            CtSD = info.GetDouble("CtSD");
            ConcentrationMean = info.GetDouble("ConcentrationMean");
            ConcentrationSD = info.GetDouble("ConcentrationSD");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("SampleId", SampleId);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("AssayName", AssayName);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("TaskType", TaskType);
            info.AddValue("CtMean", CtMean);
            info.AddValue("CtSD", CtSD);
            info.AddValue("ConcentrationMean", ConcentrationMean);
            info.AddValue("ConcentrationSD", ConcentrationSD);
        }
        #endregion
    }

    /// <summary>
    /// Ct results of samples.
    /// </summary>
    [Serializable]
    public class CtScResultCollection : ModelList<CtScResult>
    {
        public CtScResultCollection()
        {
        }

        /// <summary>
        /// The result of the sample for the assay and task type, or null.
        /// </summary>
        public CtScResult Find(string sampleId, Assay assay, AssayTaskType taskType)
        {
            return this.FirstOrDefault(x => x.IsResultOf(sampleId, assay, taskType));
        }

        /// <summary>
        /// The result of the sample for the assay and task type of an assay task, or null.
        /// </summary>
        public CtScResult Find(string sampleId, AssayTask assayTask)
        {
            return Find(sampleId, assayTask.Assay, assayTask.TaskType);
        }

        protected CtScResultCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
