using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// What a run of an experiment recorded: the instrument, the times, the program that ran and
    /// the temperature history.
    /// </summary>
    [Serializable]
    public class RunInfo : ISerializable
    {
        private const int schema = 1;

        public RunInfo()
        {
            Temps = new List<RunTemp>();
        }

        #region Properties
        public string SerialNo { get; set; }

        public int InstrumentVersion { get; set; }

        /// <summary>
        /// The program of the run. Before a run it is the experiment's own program.
        /// </summary>
        public RunProgram Program { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Why the run stopped, when it did not complete.
        /// </summary>
        public string Message { get; set; }

        public List<RunTemp> Temps { get; private set; }
        #endregion

        #region Serialize
        protected RunInfo(SerializationInfo info, StreamingContext context)
        {
            SerialNo = info.GetString("SerialNo");
            InstrumentVersion = info.GetInt32("InstrumentVersion");
            Program = (RunProgram)info.GetValue("Program", typeof(RunProgram));
            StartTime = info.GetDateTime("StartTime");
            EndTime = info.GetDateTime("EndTime");
            Message = info.GetString("Message");
            Temps = (List<RunTemp>)info.GetValue("Temps", typeof(List<RunTemp>));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("SerialNo", SerialNo);
            info.AddValue("InstrumentVersion", InstrumentVersion);
            info.AddValue("Program", Program);
            info.AddValue("StartTime", StartTime);
            info.AddValue("EndTime", EndTime);
            info.AddValue("Message", Message);
            info.AddValue("Temps", Temps);
        }
        #endregion
    }
}
