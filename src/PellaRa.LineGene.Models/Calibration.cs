using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The calibration data an experiment runs and is analysed with: the channel gains, and the
    /// crosstalk and fluorescence proportion calibrations when the instrument has them.
    /// </summary>
    [Serializable]
    public class Calibration : ISerializable
    {
        private const int schema = 1;

        public Calibration()
        {
            Gain = new CaliGain();
        }

        public CaliGain Gain { get; set; }

        /// <summary>
        /// Null when no crosstalk calibration is applied.
        /// </summary>
        public CaliCrosstalk Crosstalk { get; set; }

        public bool CrosstalkEnabled
        {
            get { return Crosstalk != null; }
        }

        /// <summary>
        /// Null when no fluorescence proportion calibration is applied.
        /// </summary>
        public CaliFlrProportion FlrProportion { get; set; }

        public bool FlrProportionEnabled
        {
            get { return FlrProportion != null; }
        }

        /// <summary>
        /// The passive reference dye the run was made with (taken from the experiment at start).
        /// </summary>
        public string PassiveReferenceDyeName { get; set; }

        #region Serialize
        protected Calibration(SerializationInfo info, StreamingContext context)
        {
            Gain = (CaliGain)info.GetValue("Gain", typeof(CaliGain));
            Crosstalk = (CaliCrosstalk)info.GetValue("Crosstalk", typeof(CaliCrosstalk));
            FlrProportion = (CaliFlrProportion)info.GetValue("FlrProportion", typeof(CaliFlrProportion));
            PassiveReferenceDyeName = info.GetString("PassiveReferenceDyeName");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Gain", Gain);
            info.AddValue("Crosstalk", Crosstalk);
            info.AddValue("FlrProportion", FlrProportion);
            info.AddValue("PassiveReferenceDyeName", PassiveReferenceDyeName);
        }
        #endregion
    }
}
