using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The rows of a sample report.
    /// </summary>
    [Serializable]
    public class ExperReportItemCollection : ModelList<ExperReportItem>
    {
        public ExperReportItemCollection()
        {
        }

        protected ExperReportItemCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The item of the sample, detector and well, or null.
        /// </summary>
        public ExperReportItem Find(string sampleId, string detectorName, int wellIndex)
        {
            return this.FirstOrDefault(x => x.SampleId == sampleId && x.DetectorName == detectorName && x.WellIndex == wellIndex);
        }

        public ExperReportItemCollection DeepClone()
        {
            var clone = new ExperReportItemCollection();
            clone.AddRange(this.Select(x => x.DeepClone()));
            return clone;
        }
    }
}
