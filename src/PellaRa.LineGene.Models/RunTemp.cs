using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The temperatures at one second of a run, in tenths of a degree.
    /// </summary>
    [Serializable]
    public class RunTemp : ISerializable
    {
        private const int schema = 1;

        public RunTemp()
        {
        }

        /// <summary>
        /// Seconds since the run started, cover wait included.
        /// </summary>
        public int Seconds { get; set; }

        public short CoverTemp { get; set; }

        public short TargetTemp { get; set; }

        public short RealTemp { get; set; }

        #region Serialize
        protected RunTemp(SerializationInfo info, StreamingContext context)
        {
            Seconds = info.GetInt32("Seconds");
            CoverTemp = info.GetInt16("CoverTemp");
            TargetTemp = info.GetInt16("TargetTemp");
            RealTemp = info.GetInt16("RealTemp");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Seconds", Seconds);
            info.AddValue("CoverTemp", CoverTemp);
            info.AddValue("TargetTemp", TargetTemp);
            info.AddValue("RealTemp", RealTemp);
        }
        #endregion
    }
}
