/*
 * Describes standard curves and where they come from. Each StandardCurve keeps the fitted slope
 * and intercept for one detector and channel, with the threshold and run length used for the fit.
 * ImportedStdCurveSetting keeps the curves read from another experiment file and those of them
 * applied to this experiment. StdCurveSetting owns one imported setting plus the flag that chooses
 * it. Clearing runs from StdCurveSetting.ClearImportedSetting down to
 * ImportedStdCurveSetting.Clear, which empties both lists and the source names. Every type saves
 * through ISerializable under named keys that its protected constructor reads back.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Standard curve of one assay: Ct = Slope * log10(concentration) + Intercept, fitted at
    /// the given threshold over a run of SamplingCycleCount cycles.
    /// </summary>
    [Serializable]
    public class StandardCurve : ISerializable
    {
        private const int schema = 1;

        public StandardCurve()
        {
        }

        public string DetectorName { get; set; }

        /// <summary>
        /// 0-based channel.
        /// </summary>
        public byte ChannelIndex { get; set; }

        /// <summary>
        /// With Slope -3.32 and Intercept 38, a concentration of 1000 gives log10 = 3 and Ct =
        /// -9.96 + 38 = 28.04.
        /// </summary>
        public double Slope { get; set; }

        public double Intercept { get; set; }

        public double Threshold { get; set; }

        public int SamplingCycleCount { get; set; }

        public StandardCurve DeepClone()
        {
            // A memberwise copy is complete here because every member is a string or a number.
            return (StandardCurve)MemberwiseClone();
        }

        public bool AreEqual(StandardCurve other)
        {
            // Doubles are compared exactly. Two curves whose values differ only by rounding, such
            // as 0.1 + 0.2 against 0.3, do not count as equal.
            return other != null
                && DetectorName == other.DetectorName
                && ChannelIndex == other.ChannelIndex
                && Slope == other.Slope
                && Intercept == other.Intercept
                && Threshold == other.Threshold
                && SamplingCycleCount == other.SamplingCycleCount;
        }

        #region Serialize
        protected StandardCurve(SerializationInfo info, StreamingContext context)
        {
            DetectorName = info.GetString("DetectorName");
            ChannelIndex = info.GetByte("ChannelIndex");
            Slope = info.GetDouble("Slope");
            Intercept = info.GetDouble("Intercept");
            Threshold = info.GetDouble("Threshold");
            SamplingCycleCount = info.GetInt32("SamplingCycleCount");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DetectorName", DetectorName);
            info.AddValue("ChannelIndex", ChannelIndex);
            info.AddValue("Slope", Slope);
            info.AddValue("Intercept", Intercept);
            info.AddValue("Threshold", Threshold);
            info.AddValue("SamplingCycleCount", SamplingCycleCount);
        }
        #endregion
    }

    [Serializable]
    public class StandardCurveCollection : ModelList<StandardCurve>
    {
        public StandardCurveCollection()
        {
        }

        protected StandardCurveCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Standard curves imported from another experiment file, and those of them in use.
    /// </summary>
    [Serializable]
    public class ImportedStdCurveSetting : ISerializable
    {
        private const int schema = 1;

        public ImportedStdCurveSetting()
        {
            // Both lists exist from construction and, with private setters, are replaced only by
            // deserialization. Clear empties them in place.
            ImportedAssays = new StandardCurveCollection();
            UsedAssays = new StandardCurveCollection();
        }

        /// <summary>
        /// Name of the experiment the curves come from.
        /// </summary>
        public string ExperimentName { get; set; }

        public string FileName { get; set; }

        public StandardCurveCollection ImportedAssays { get; private set; }

        /// <summary>
        /// The imported curves applied to the assays of this experiment.
        /// </summary>
        public StandardCurveCollection UsedAssays { get; private set; }

        /// <summary>
        /// Cycle count of the run the curves were fitted on, or 0 with no curve.
        /// </summary>
        public int GetSamplingCycleCount()
        {
            // Only the first imported curve is read, and later curves are not consulted. An empty
            // list gives 0.
            var curve = ImportedAssays.FirstOrDefault();
            return curve == null ? 0 : curve.SamplingCycleCount;
        }

        /// <summary>
        /// Resets the source names to null and empties both lists in place. References already held
        /// to the lists stay valid but see no curves.
        /// </summary>
        internal void Clear()
        {
            ExperimentName = null;
            FileName = null;
            ImportedAssays.Clear();
            UsedAssays.Clear();
        }

        #region Serialize
        protected ImportedStdCurveSetting(SerializationInfo info, StreamingContext context)
        {
            ExperimentName = info.GetString("ExperimentName");
            FileName = info.GetString("FileName");
            ImportedAssays = (StandardCurveCollection)info.GetValue("ImportedAssays", typeof(StandardCurveCollection));
            UsedAssays = (StandardCurveCollection)info.GetValue("UsedAssays", typeof(StandardCurveCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("ExperimentName", ExperimentName);
            info.AddValue("FileName", FileName);
            info.AddValue("ImportedAssays", ImportedAssays);
            info.AddValue("UsedAssays", UsedAssays);
        }
        #endregion
    }

    /// <summary>
    /// Standard curve setting: whether imported curves are used instead of this experiment's
    /// own standards.
    /// </summary>
    [Serializable]
    public class StdCurveSetting : ISerializable
    {
        private const int schema = 1;

        public StdCurveSetting()
        {
            // The imported setting exists from construction, so ClearImportedSetting can call into
            // it without a null check.
            ImportedSetting = new ImportedStdCurveSetting();
        }

        public bool IsUsedImportedSetting { get; set; }

        public ImportedStdCurveSetting ImportedSetting { get; private set; }

        /// <summary>
        /// Drops the imported curves and where they came from.
        /// </summary>
        public void ClearImportedSetting()
        {
            // IsUsedImportedSetting is not changed here; it keeps its value after the curves are
            // dropped.
            ImportedSetting.Clear();
        }

        #region Serialize
        protected StdCurveSetting(SerializationInfo info, StreamingContext context)
        {
            IsUsedImportedSetting = info.GetBoolean("IsUsedImportedSetting");
            ImportedSetting = (ImportedStdCurveSetting)info.GetValue("ImportedSetting", typeof(ImportedStdCurveSetting));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("IsUsedImportedSetting", IsUsedImportedSetting);
            info.AddValue("ImportedSetting", ImportedSetting);
        }
        #endregion
    }
}
