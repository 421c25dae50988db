using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One row of a sample report: a sample and detector (and well), the results of its assays
    /// and the values typed into the report columns.
    /// </summary>
    [Serializable]
    public class ExperReportItem : ISerializable
    {
        private const int schema = 1;

        public ExperReportItem()
        {
            AqAssays = new AqReportAssayItemCollection();
            Properties = new StringProperties();
        }

        public string SampleId { get; set; }

        public string DetectorName { get; set; }

        public int WellIndex { get; set; }

        /// <summary>
        /// True when all assays are printed, false when none is, null when some are.
        /// </summary>
        public bool? IsPrinted { get; set; }

        public AqReportAssayItemCollection AqAssays { get; private set; }

        /// <summary>
        /// Report column values by column name.
        /// </summary>
        public StringProperties Properties { get; private set; }

        public ExperReportItem DeepClone()
        {
            var clone = new ExperReportItem()
            {
                SampleId = SampleId,
                DetectorName = DetectorName,
                WellIndex = WellIndex,
                IsPrinted = IsPrinted,
                Properties = Properties.DeepClone(),
            };
            clone.AqAssays.AddRange(AqAssays.Select(x => x.DeepClone()));
            return clone;
        }

        #region Serialize
        protected ExperReportItem(SerializationInfo info, StreamingContext context)
        {
            SampleId = info.GetString("SampleId");
            DetectorName = info.GetString("DetectorName");
            WellIndex = info.GetInt32("WellIndex");
            IsPrinted = (bool?)info.GetValue("IsPrinted", typeof(bool?));
            AqAssays = (AqReportAssayItemCollection)info.GetValue("AqAssays", typeof(AqReportAssayItemCollection));
            Properties = (StringProperties)info.GetValue("Properties", typeof(StringProperties));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("SampleId", SampleId);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("WellIndex", WellIndex);
            info.AddValue("IsPrinted", IsPrinted);
            info.AddValue("AqAssays", AqAssays);
            info.AddValue("Properties", Properties);
        }
        #endregion
    }
}
