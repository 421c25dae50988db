/*
 * Keeps every kind of result from one analysis of an experiment in a single serializable object.
 * The default constructor gives each result an empty object. ClearCtResult empties only the Ct
 * results of wells and samples. The serialization constructor and GetObjectData read and write
 * each result under a fixed string key, and GetObjectData also writes a schema number. The keys
 * must be the same in both methods, or reading a saved experiment back fails.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// All results of an analysis of an experiment.
    /// </summary>
    [Serializable]
    public class AnalysisResult : ISerializable
    {
        /// <summary>
        /// GetObjectData writes this under "schema", but the serialization constructor never reads
        /// it back.
        /// </summary>
        private const int schema = 1;

        /// <summary>
        /// Each result starts empty instead of null, so a new analysis can be filled or cleared
        /// without null checks.
        /// </summary>
        public AnalysisResult()
        {
            WcResults = new CtWcResultCollection();
            ScResults = new CtScResultCollection();
            ExWcResults = new CtWcResultCollection();
            StandardResults = new StandardCurveCollection();
            MeltResult = new MeltResult();
            HRMResult = new HRMResult();
            SnpResult = new SnpResult();
            RqResult = new RqResult();
        }

        /// <summary>
        /// Ct results per well and channel.
        /// </summary>
        public CtWcResultCollection WcResults { get; private set; }

        /// <summary>
        /// Ct results per sample, assay and task type.
        /// </summary>
        public CtScResultCollection ScResults { get; private set; }

        /// <summary>
        /// Ct results of the wells left out of the replicate groups.
        /// </summary>
        public CtWcResultCollection ExWcResults { get; private set; }

        /// <summary>
        /// Standard curves fitted on this experiment's standards.
        /// </summary>
        public StandardCurveCollection StandardResults { get; private set; }

        public MeltResult MeltResult { get; private set; }

        public HRMResult HRMResult { get; private set; }

        public SnpResult SnpResult { get; private set; }

        public RqResult RqResult { get; private set; }

        /// <summary>
        /// Clears the Ct results of wells and samples.
        /// </summary>
        public void ClearCtResult()
        {
            // Only these two are emptied; ExWcResults, the standard curves and the melt, HRM, SNP
            // and RQ results keep their contents.
            WcResults.Clear();
            ScResults.Clear();
        }

        #region Serialize
        protected AnalysisResult(SerializationInfo info, StreamingContext context)
        {
            // The setters are private, so only the two constructors assign results. A result that
            // was saved as null reads back as null here, unlike in a new AnalysisResult.
            WcResults = (CtWcResultCollection)info.GetValue("WcResults", typeof(CtWcResultCollection));
            ScResults = (CtScResultCollection)info.GetValue("ScResults", typeof(CtScResultCollection));
            ExWcResults = (CtWcResultCollection)info.GetValue("ExWcResults", typeof(CtWcResultCollection));
            StandardResults = (StandardCurveCollection)info.GetValue("StandardResults", typeof(StandardCurveCollection));
            MeltResult = (MeltResult)info.GetValue("MeltResult", typeof(MeltResult));
            HRMResult = (HRMResult)info.GetValue("HRMResult", typeof(HRMResult));
            SnpResult = (SnpResult)info.GetValue("SnpResult", typeof(SnpResult));
            RqResult = (RqResult)info.GetValue("RqResult", typeof(RqResult));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WcResults", WcResults);
            info.AddValue("ScResults", ScResults);
            info.AddValue("ExWcResults", ExWcResults);
            info.AddValue("StandardResults", StandardResults);
            info.AddValue("MeltResult", MeltResult);
            info.AddValue("HRMResult", HRMResult);
            info.AddValue("SnpResult", SnpResult);
            info.AddValue("RqResult", RqResult);
        }
        #endregion
    }
}
