using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The gain parameters of an instrument (basegain.ini) as a run used them.
    /// </summary>
    [Serializable]
    public class GainSetting : ISerializable
    {
        private const int schema = 1;

        public GainSetting()
        {
        }

        #region Properties
        /// <summary>
        /// The number of gain levels; gains run from 1 to it.
        /// </summary>
        public int MaxGainNum { get; set; }

        /// <summary>
        /// The factor between two gain levels.
        /// </summary>
        public double GainZoom { get; set; }

        public int CrosstalkFlag { get; set; }

        /// <summary>
        /// The gain added every three cycles of a gain measurement.
        /// </summary>
        public int AddGainValuePer3Cycle { get; set; }

        /// <summary>
        /// The first gain of a crosstalk gain measurement.
        /// </summary>
        public int CrosstalkStartCycleGain { get; set; }

        /// <summary>
        /// The first gain of a baseline measurement.
        /// </summary>
        public int BaselineStartCycleGain { get; set; }

        /// <summary>
        /// The PMT voltage of each of the eight channels.
        /// </summary>
        public int PMTVoltageGain1 { get; set; }

        public int PMTVoltageGain2 { get; set; }

        public int PMTVoltageGain3 { get; set; }

        public int PMTVoltageGain4 { get; set; }

        public int PMTVoltageGain5 { get; set; }

        public int PMTVoltageGain6 { get; set; }

        public int PMTVoltageGain7 { get; set; }

        public int PMTVoltageGain8 { get; set; }
        #endregion

        #region Serialize
        protected GainSetting(SerializationInfo info, StreamingContext context)
        {
            MaxGainNum = info.GetInt32("MaxGainNum");
            GainZoom = info.GetDouble("GainZoom");
            CrosstalkFlag = info.GetInt32("CrosstalkFlag");
            AddGainValuePer3Cycle = info.GetInt32("AddGainValuePer3Cycle");
            CrosstalkStartCycleGain = info.GetInt32("CrosstalkStartCycleGain");
            BaselineStartCycleGain = info.GetInt32("BaselineStartCycleGain");
            PMTVoltageGain1 = info.GetInt32("PMTVoltageGain1");
            PMTVoltageGain2 = info.GetInt32("PMTVoltageGain2");
            PMTVoltageGain3 = info.GetInt32("PMTVoltageGain3");
            PMTVoltageGain4 = info.GetInt32("PMTVoltageGain4");
            PMTVoltageGain5 = info.GetInt32("PMTVoltageGain5");
            PMTVoltageGain6 = info.GetInt32("PMTVoltageGain6");
            PMTVoltageGain7 = info.GetInt32("PMTVoltageGain7");
            PMTVoltageGain8 = info.GetInt32("PMTVoltageGain8");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("MaxGainNum", MaxGainNum);
            info.AddValue("GainZoom", GainZoom);
            info.AddValue("CrosstalkFlag", CrosstalkFlag);
            info.AddValue("AddGainValuePer3Cycle", AddGainValuePer3Cycle);
            info.AddValue("CrosstalkStartCycleGain", CrosstalkStartCycleGain);
            info.AddValue("BaselineStartCycleGain", BaselineStartCycleGain);
            info.AddValue("PMTVoltageGain1", PMTVoltageGain1);
            info.AddValue("PMTVoltageGain2", PMTVoltageGain2);
            info.AddValue("PMTVoltageGain3", PMTVoltageGain3);
            info.AddValue("PMTVoltageGain4", PMTVoltageGain4);
            info.AddValue("PMTVoltageGain5", PMTVoltageGain5);
            info.AddValue("PMTVoltageGain6", PMTVoltageGain6);
            info.AddValue("PMTVoltageGain7", PMTVoltageGain7);
            info.AddValue("PMTVoltageGain8", PMTVoltageGain8);
        }
        #endregion
    }
}
