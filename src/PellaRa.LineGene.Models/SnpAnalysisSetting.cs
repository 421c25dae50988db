/*
 * Holds the SNP analysis options as a list of per-detector, per-tube settings. Each setting names
 * the data kind, the cycle whose fluorescence is read and the thresholds of the two alleles. The
 * outer setting only owns the list. The list deep-copies element by element, and each element
 * copies memberwise because all its members are strings, enums and numbers. All three types save
 * through ISerializable with fixed keys that their protected constructors read back.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// SNP analysis setting: one setting per detector and tube.
    /// </summary>
    [Serializable]
    public class SnpAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        public SnpAnalysisSetting()
        {
            // The list is created here and, because the setter is private, is replaced only by
            // deserialization.
            DetectorSettings = new SnpDetectorAnalysisSettingCollection();
        }

        public SnpDetectorAnalysisSettingCollection DetectorSettings { get; private set; }

        #region Serialize
        protected SnpAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            DetectorSettings = (SnpDetectorAnalysisSettingCollection)info.GetValue("DetectorSettings", typeof(SnpDetectorAnalysisSettingCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorSettings", DetectorSettings);
        }
        #endregion
    }

    /// <summary>
    /// SNP setting of one detector and tube: the data kind, the cycle read for fluorescence and
    /// the thresholds of the two alleles (X first allele, Y second allele).
    /// </summary>
    [Serializable]
    public class SnpDetectorAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        public SnpDetectorAnalysisSetting()
        {
            // New settings start at -1, the last cycle, rather than 0, the first.
            CycleIndex = -1;
        }

        public string DetectorName { get; set; }

        /// <summary>
        /// Tube of the detector's assays this setting is for.
        /// </summary>
        public string tubeName { get; set; }

        public SnpAnalysisDataKind DataKind { get; set; }

        /// <summary>
        /// 0-based cycle whose fluorescence is used, or -1 for the last one.
        /// </summary>
        public int CycleIndex { get; set; }

        public double XCtThreshold { get; set; }

        public double YCtThreshold { get; set; }

        public SnpDetectorAnalysisSetting DeepClone()
        {
            // A memberwise copy is a full copy here: the strings are immutable and the other
            // members are values.
            return (SnpDetectorAnalysisSetting)MemberwiseClone();
        }

        #region Serialize
        protected SnpDetectorAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            DetectorName = info.GetString("DetectorName");
            // The property is tubeName but the saved key is "TubeName". The key, not the property
            // name, must match GetObjectData for saved files to load.
            tubeName = info.GetString("TubeName");
            DataKind = (SnpAnalysisDataKind)info.GetValue("DataKind", typeof(SnpAnalysisDataKind));
            CycleIndex = info.GetInt32("CycleIndex");
            XCtThreshold = info.GetDouble("XCtThreshold");
            YCtThreshold = info.GetDouble("YCtThreshold");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("TubeName", tubeName);
            info.AddValue("DataKind", DataKind);
            info.AddValue("CycleIndex", CycleIndex);
            info.AddValue("XCtThreshold", XCtThreshold);
            info.AddValue("YCtThreshold", YCtThreshold);
        }
        #endregion
    }

    /// <summary>
    /// An ordered list of per-detector settings whose DeepClone copies every element.
    /// </summary>
    [Serializable]
    public class SnpDetectorAnalysisSettingCollection : ModelList<SnpDetectorAnalysisSetting>
    {
        public SnpDetectorAnalysisSettingCollection()
        {
        }

        public SnpDetectorAnalysisSettingCollection DeepClone()
        {
            var clone = new SnpDetectorAnalysisSettingCollection();
            // Each element is cloned in order, so the copy and the original share no setting
            // objects.
            clone.AddRange(this.Select(x => x.DeepClone()));
            return clone;
        }

        protected SnpDetectorAnalysisSettingCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
