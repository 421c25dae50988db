using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The task of one assay in a well: its type and, for a standard, its known concentration.
    /// </summary>
    [Serializable]
    public class AssayTask : ISerializable
    {
        private const int schema = 1;

        internal AssayTask(Assay assay, AssayTaskType taskType, double knownConcentration)
        {
            Assay = assay;
            TaskType = taskType;
            KnownConcentration = knownConcentration;
        }

        /// <summary>
        /// Settable so that copied tasks can be linked to the experiment's own assays.
        /// </summary>
        public Assay Assay { get; set; }

        public AssayTaskType TaskType { get; set; }

        public double KnownConcentration { get; set; }

        /// <summary>
        /// The assay's detector.
        /// </summary>
        public Detector Detector
        {
            get { return Assay != null ? Assay.Detector : null; }
        }

        /// <summary>
        /// The assay's 0-based channel.
        /// </summary>
        public int ChannelIndex
        {
            get { return Assay.ChannelIndex; }
        }

        /// <summary>
        /// Only a standard carries a known concentration.
        /// </summary>
        public bool IsNeedKnownConcentration
        {
            get { return TaskType == AssayTaskType.Standard; }
        }

        /// <summary>
        /// The copy uses the same assay object.
        /// </summary>
        public AssayTask DeepClone()
        {
            return new AssayTask(Assay, TaskType, KnownConcentration);
        }

        public bool AreEqual(AssayTask other)
        {
            return other != null
                && TaskType == other.TaskType
                && KnownConcentration == other.KnownConcentration
                && (Assay == null ? other.Assay == null : Assay.AreEqual(other.Assay));
        }

        /// <summary>
        /// Tasks of the same assay and task type are equal, so that replicate wells' tasks collapse.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AssayTask;
            return other != null && Assay == other.Assay && TaskType == other.TaskType;
        }

        public override int GetHashCode()
        {
            return (Assay == null ? 0 : Assay.GetHashCode()) ^ (int)TaskType;
        }

        #region Serialize
        protected AssayTask(SerializationInfo info, StreamingContext context)
        {
            Assay = (Assay)info.GetValue("Assay", typeof(Assay));
            TaskType = (AssayTaskType)info.GetInt32("TaskType");
            KnownConcentration = info.GetDouble("KnownConcentration");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Assay", Assay);
            info.AddValue("TaskType", (int)TaskType);
            info.AddValue("KnownConcentration", KnownConcentration);
        }
        #endregion
    }

    /// <summary>
    /// The assay tasks of one detector task.
    /// </summary>
    [Serializable]
    public class AssayTaskCollection : SetupCollection<AssayTask>
    {
        public AssayTaskCollection()
        {
        }

        #region Serialize
        protected AssayTaskCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
