/*
 * Holds the choices for relative quantification: an algorithm, the ID of the reference
 * (calibrator) sample and the names of the endogenous control detectors. The array starts empty,
 * not null; DeepClone copies the values and a new array of the same names, and the serialization
 * pair stores the three members by name.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Relative quantification setting: the method, the reference (calibrator) sample and the
    /// endogenous control detectors.
    /// </summary>
    [Serializable]
    public class RqAnalysisSetting : ISerializable
    {
        private const int schema = 1;

        public RqAnalysisSetting()
        {
            // An empty array rather than null, so the names can be enumerated before any are set;
            // DeepClone and deserialization still pass a stored null through.
            EndogenousControlDetectors = new string[0];
        }

        public RqAnalysisAlgorithm Algorithm { get; set; }

        public string ReferenceSampleId { get; set; }

        /// <summary>
        /// Names of the endogenous control detectors.
        /// </summary>
        public string[] EndogenousControlDetectors { get; set; }

        public RqAnalysisSetting DeepClone()
        {
            // The array is cloned so that changing the clone's list of names leaves this one
            // unchanged; sharing the immutable strings themselves is harmless.
            return new RqAnalysisSetting()
            {
                Algorithm = Algorithm,
                ReferenceSampleId = ReferenceSampleId,
                EndogenousControlDetectors = EndogenousControlDetectors == null ? null : (string[])EndogenousControlDetectors.Clone(),
            };
        }

        #region Serialize
        protected RqAnalysisSetting(SerializationInfo info, StreamingContext context)
        {
            Algorithm = (RqAnalysisAlgorithm)info.GetValue("Algorithm", typeof(RqAnalysisAlgorithm));
            ReferenceSampleId = info.GetString("ReferenceSampleId");
            EndogenousControlDetectors = (string[])info.GetValue("EndogenousControlDetectors", typeof(string[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Algorithm", Algorithm);
            info.AddValue("ReferenceSampleId", ReferenceSampleId);
            info.AddValue("EndogenousControlDetectors", EndogenousControlDetectors);
        }
        #endregion
    }
}
