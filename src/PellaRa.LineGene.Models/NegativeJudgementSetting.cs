/*
 * Holds one negative judgement rule: the target to judge, the reference concentration and Ct, and
 * optional report text. It is saved through ISerializable under named keys that the protected
 * constructor reads back.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Negative judgement rule: what is judged, the reference values a result is compared with,
    /// and the reference text to print.
    /// </summary>
    [Serializable]
    public class NegativeJudgementSetting : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// PrintReferenceValue is not set here, so a new rule starts with it null and prints no
        /// reference text.
        /// </summary>
        public NegativeJudgementSetting(double referenceConcentration, double referenceCt, NegativeJudgementTargets judgement)
        {
            ReferenceConcentration = referenceConcentration;
            ReferenceCt = referenceCt;
            Judgement = judgement;
        }

        public NegativeJudgementTargets Judgement { get; set; }

        public double ReferenceConcentration { get; set; }

        public double ReferenceCt { get; set; }

        /// <summary>
        /// Reference text printed on reports; null or empty prints none.
        /// </summary>
        public string PrintReferenceValue { get; set; }

        #region Serialize
        /// <summary>
        /// Reads the keys that GetObjectData writes; if a key is renamed on one side only, the read
        /// throws.
        /// </summary>
        protected NegativeJudgementSetting(SerializationInfo info, StreamingContext context)
        {
            Judgement = (NegativeJudgementTargets)info.GetValue("Judgement", typeof(NegativeJudgementTargets));
            ReferenceConcentration = info.GetDouble("ReferenceConcentration");
            ReferenceCt = info.GetDouble("ReferenceCt");
            PrintReferenceValue = info.GetString("PrintReferenceValue");
        }

        /// <summary>
        /// Writes schema, which the reading constructor does not read, then the four fields; a null
        /// PrintReferenceValue reads back as null.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Judgement", Judgement);
            info.AddValue("ReferenceConcentration", ReferenceConcentration);
            info.AddValue("ReferenceCt", ReferenceCt);
            info.AddValue("PrintReferenceValue", PrintReferenceValue);
        }
        #endregion
    }
}
