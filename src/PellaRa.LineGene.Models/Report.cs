/*
 * Groups an experiment's report items and print settings in three parallel pairs, one each for
 * amplification, melt and Custom1 reports. The public constructor creates three empty item
 * collections but leaves all three settings null; DeepClone fills a new Report from each
 * collection's DeepClone and each non-null setting's DeepClone, and the serialization pair stores
 * each of the six members under its own name.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The sample reports of an experiment: the amplification, melt and Custom1 report items with
    /// their print settings (a null setting is loaded from the defaults when needed).
    /// </summary>
    [Serializable]
    public class Report : ISerializable
    {
        private const int schema = 1;

        public Report()
        {
            Items = new ExperReportItemCollection();
            MeltItems = new ExperReportItemCollection();
            Custom1Items = new ExperReportItemCollection();
        }

        public ExperReportItemCollection Items { get; private set; }

        public ExperReportItemCollection MeltItems { get; private set; }

        public ExperReportItemCollection Custom1Items { get; private set; }

        /// <summary>
        /// Null until a setting is assigned; DeepClone and serialization both carry a null setting
        /// through unchanged.
        /// </summary>
        public ReportPrintSetting Setting { get; set; }

        public ReportPrintSetting MeltSetting { get; set; }

        public ReportPrintSetting Custom1Setting { get; set; }

        public Report DeepClone()
        {
            // The initializer replaces the three empty collections the constructor just made with
            // the results of each collection's DeepClone; a null setting stays null in the clone.
            return new Report()
            {
                Items = Items.DeepClone(),
                MeltItems = MeltItems.DeepClone(),
                Custom1Items = Custom1Items.DeepClone(),
                Setting = Setting == null ? null : Setting.DeepClone(),
                MeltSetting = MeltSetting == null ? null : MeltSetting.DeepClone(),
                Custom1Setting = Custom1Setting == null ? null : Custom1Setting.DeepClone(),
            };
        }

        #region Serialize
        protected Report(SerializationInfo info, StreamingContext context)
        {
            // The public constructor does not run here, so the collections come only from the
            // stored values, read under the same keys GetObjectData writes.
            Items = (ExperReportItemCollection)info.GetValue("Items", typeof(ExperReportItemCollection));
            MeltItems = (ExperReportItemCollection)info.GetValue("MeltItems", typeof(ExperReportItemCollection));
            Custom1Items = (ExperReportItemCollection)info.GetValue("Custom1Items", typeof(ExperReportItemCollection));
            Setting = (ReportPrintSetting)info.GetValue("Setting", typeof(ReportPrintSetting));
            MeltSetting = (ReportPrintSetting)info.GetValue("MeltSetting", typeof(ReportPrintSetting));
            Custom1Setting = (ReportPrintSetting)info.GetValue("Custom1Setting", typeof(ReportPrintSetting));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Items", Items);
            info.AddValue("MeltItems", MeltItems);
            info.AddValue("Custom1Items", Custom1Items);
            info.AddValue("Setting", Setting);
            info.AddValue("MeltSetting", MeltSetting);
            info.AddValue("Custom1Setting", Custom1Setting);
        }
        #endregion
    }
}
