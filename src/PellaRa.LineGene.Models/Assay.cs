using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One target of a detector, read through one dye. Detector is the detector whose Assays hold
    /// it. DyeName stays known when the dye object is missing (a target library file read
    /// before its dyes are bound to an experiment's dyes).
    /// </summary>
    [Serializable]
    public class Assay : ISerializable
    {
        private const int schema = 1;

        private Dye _dye;

        private string _dyeName;

        private RenderSetting _renderSetting = new RenderSetting();

        public Assay()
        {
        }

        public string Name { get; set; }

        public string TubeName { get; set; }

        public Detector Detector { get; set; }

        public Dye Dye
        {
            get { return _dye; }
            set
            {
                _dye = value;
                if (value != null)
                {
                    _dyeName = value.Name;
                }
            }
        }

        public string DyeName
        {
            get { return _dye != null ? _dye.Name : _dyeName; }
        }

        /// <summary>
        /// The 0-based channel of the dye; an assay without a dye has none.
        /// </summary>
        public byte ChannelIndex
        {
            get
            {
                if (_dye == null)
                {
                    throw new InvalidOperationException("The assay has no dye.");
                }
                return (byte)(_dye.Channel - 1);
            }
        }

        public RenderSetting RenderSetting
        {
            get { return _renderSetting; }
        }

        #region Negative judgement
        /// <summary>
        /// None means the assay follows the experiment's default setting.
        /// </summary>
        public NegativeJudgementTargets Judgement { get; set; }

        public double? ReferenceCt { get; set; }

        public double? ReferenceConcentration { get; set; }

        public string PrintReferenceValue { get; set; }

        /// <summary>
        /// Melt quality range "start,end".
        /// </summary>
        public string QualityTemp { get; set; }

        /// <summary>
        /// Positive melt ranges "alias-start,end;alias-start,end".
        /// </summary>
        public string PositiveTemp { get; set; }
        #endregion

        /// <summary>
        /// The copy shares the dye object and belongs to no detector until it is added to one.
        /// </summary>
        public Assay DeepClone()
        {
            var clone = (Assay)MemberwiseClone();
            clone.Detector = null;
            clone._renderSetting = _renderSetting.DeepClone();
            return clone;
        }

        public bool AreEqual(Assay other)
        {
            return other != null
                && Name == other.Name
                && TubeName == other.TubeName
                && DyeName == other.DyeName
                && (_dye == null ? other._dye == null : _dye.AreEqual(other._dye))
                && Judgement == other.Judgement
                && ReferenceCt == other.ReferenceCt
                && ReferenceConcentration == other.ReferenceConcentration
                && PrintReferenceValue == other.PrintReferenceValue
                && QualityTemp == other.QualityTemp
                && PositiveTemp == other.PositiveTemp
                && RenderSetting.AreEqual(other.RenderSetting);
        }

        #region Serialize
        /// <summary>
        /// Detector is not stored: the detector that holds the assay sets it when it is read.
        /// </summary>
        protected Assay(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString("Name");
            TubeName = info.GetString("TubeName");
            _dye = (Dye)info.GetValue("Dye", typeof(Dye));
            _dyeName = info.GetString("DyeName");
            _renderSetting = (RenderSetting)info.GetValue("RenderSetting", typeof(RenderSetting));
            Judgement = (NegativeJudgementTargets)info.GetInt32("Judgement");
            ReferenceCt = GetNullableDouble(info, "ReferenceCt");
            ReferenceConcentration = GetNullableDouble(info, "ReferenceConcentration");
            PrintReferenceValue = info.GetString("PrintReferenceValue");
            QualityTemp = info.GetString("QualityTemp");
            PositiveTemp = info.GetString("PositiveTemp");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Name", Name);
            info.AddValue("TubeName", TubeName);
            info.AddValue("Dye", _dye);
            info.AddValue("DyeName", DyeName);
            info.AddValue("RenderSetting", _renderSetting);
            info.AddValue("Judgement", (int)Judgement);
            info.AddValue("ReferenceCt", ReferenceCt);
            info.AddValue("ReferenceConcentration", ReferenceConcentration);
            info.AddValue("PrintReferenceValue", PrintReferenceValue);
            info.AddValue("QualityTemp", QualityTemp);
            info.AddValue("PositiveTemp", PositiveTemp);
        }
        private static double? GetNullableDouble(SerializationInfo info, string name)
        {
            var value = info.GetValue(name, typeof(object));
            return value == null ? (double?)null : Convert.ToDouble(value);
        }
        #endregion
    }
}
