/*
 * Holds the print options of one report plus a StringProperties bag of report-level values. The
 * public constructor gives a new bag and leaves every string null and both flags false; DeepClone
 * copies all scalar fields at once with MemberwiseClone and then replaces the shared bag with its
 * own copy, and the serialization pair round-trips all seven members by name.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// How a report prints: paper ("Template", "A4" or a paper name), printer, template, curve
    /// style, and the report-level column values (hospital name, reference concentration ...).
    /// </summary>
    [Serializable]
    public class ReportPrintSetting : ISerializable
    {
        private const int schema = 1;

        public ReportPrintSetting()
        {
            Properties = new StringProperties();
        }

        public StringProperties Properties { get; private set; }

        public string PaperName { get; set; }

        public string PrinterName { get; set; }

        public bool IsDefaultPrinterUsed { get; set; }

        public string DefaultTemplateName { get; set; }

        /// <summary>
        /// How curves are told apart: "color" or "Style".
        /// </summary>
        public string PcrCurveDiscrimination { get; set; }

        public bool IsPrintOneAssayPerReport { get; set; }

        public ReportPrintSetting DeepClone()
        {
            var clone = (ReportPrintSetting)MemberwiseClone();
            // MemberwiseClone copied only the reference to Properties, so without this line the
            // clone and the original would edit the same bag; the strings need no copy because
            // they are immutable.
            clone.Properties = Properties.DeepClone();
            return clone;
        }

        #region Serialize
        protected ReportPrintSetting(SerializationInfo info, StreamingContext context)
        {
            // Every key read here must exist in the stored data, since SerializationInfo throws on
            // a missing name; adding a member means writing it in GetObjectData under the same
            // key.
            Properties = (StringProperties)info.GetValue("Properties", typeof(StringProperties));
            PaperName = info.GetString("PaperName");
            PrinterName = info.GetString("PrinterName");
            IsDefaultPrinterUsed = info.GetBoolean("IsDefaultPrinterUsed");
            DefaultTemplateName = info.GetString("DefaultTemplateName");
            PcrCurveDiscrimination = info.GetString("PcrCurveDiscrimination");
            IsPrintOneAssayPerReport = info.GetBoolean("IsPrintOneAssayPerReport");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Properties", Properties);
            info.AddValue("PaperName", PaperName);
            info.AddValue("PrinterName", PrinterName);
            info.AddValue("IsDefaultPrinterUsed", IsDefaultPrinterUsed);
            info.AddValue("DefaultTemplateName", DefaultTemplateName);
            info.AddValue("PcrCurveDiscrimination", PcrCurveDiscrimination);
            info.AddValue("IsPrintOneAssayPerReport", IsPrintOneAssayPerReport);
        }
        #endregion
    }
}
