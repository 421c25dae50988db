using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The result of one assay (channel) in a report item, with its reference value and
    /// conclusion.
    /// </summary>
    [Serializable]
    public class AqReportAssayItem : ISerializable
    {
        private const int schema = 1;

        public AqReportAssayItem()
        {
        }

        /// <summary>
        /// Zero-based channel of the assay.
        /// </summary>
        public int ChannelIndex { get; set; }

        public string TubeName { get; set; }

        /// <summary>
        /// "detector:dye" title of the Custom1 report.
        /// </summary>
        public string Title { get; set; }

        public bool IsPrinted { get; set; }

        /// <summary>
        /// True when DetectResult and ReferenceValue are Ct values, false when concentrations.
        /// </summary>
        public bool IsJudgeByCt { get; set; }

        public double DetectResult { get; set; }

        public double ReferenceValue { get; set; }

        public string PrintReferenceValue { get; set; }

        public AqResultConclusion Conclusion { get; set; }

        public AqReportAssayItem DeepClone()
        {
            return (AqReportAssayItem)MemberwiseClone();
        }

        #region Serialize
        protected AqReportAssayItem(SerializationInfo info, StreamingContext context)
        {
            ChannelIndex = info.GetInt32("ChannelIndex");
            TubeName = info.GetString("TubeName");
            Title = info.GetString("Title");
            IsPrinted = info.GetBoolean("IsPrinted");
            IsJudgeByCt = info.GetBoolean("IsJudgeByCt");
            DetectResult = info.GetDouble("DetectResult");
            ReferenceValue = info.GetDouble("ReferenceValue");
            PrintReferenceValue = info.GetString("PrintReferenceValue");
            Conclusion = (AqResultConclusion)info.GetValue("Conclusion", typeof(AqResultConclusion));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("TubeName", TubeName);
            info.AddValue("Title", Title);
            info.AddValue("IsPrinted", IsPrinted);
            info.AddValue("IsJudgeByCt", IsJudgeByCt);
            info.AddValue("DetectResult", DetectResult);
            info.AddValue("ReferenceValue", ReferenceValue);
            info.AddValue("PrintReferenceValue", PrintReferenceValue);
            info.AddValue("Conclusion", Conclusion);
        }
        #endregion
    }

    /// <summary>
    /// The assay results of a report item.
    /// </summary>
    [Serializable]
    public class AqReportAssayItemCollection : ModelList<AqReportAssayItem>
    {
        public AqReportAssayItemCollection()
        {
        }

        protected AqReportAssayItemCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The first assay result of the channel, or null.
        /// </summary>
        public AqReportAssayItem Find(int channelIndex)
        {
            return this.FirstOrDefault(x => x.ChannelIndex == channelIndex);
        }
    }
}
