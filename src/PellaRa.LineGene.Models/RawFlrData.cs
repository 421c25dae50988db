using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The fluorescence read at one cycle of one stage: per channel, per well.
    /// </summary>
    [Serializable]
    public class RawFlrData : ISerializable
    {
        private const int schema = 1;

        public RawFlrData()
        {
        }

        #region Properties
        /// <summary>
        /// The index of the stage in the program that ran.
        /// </summary>
        public byte StageIndex { get; set; }

        /// <summary>
        /// The cycle within the stage, 0-based.
        /// </summary>
        public int CycleIndex { get; set; }

        /// <summary>
        /// The block temperature of the read, in degrees.
        /// </summary>
        public double Temp { get; set; }

        /// <summary>
        /// The temperature at which each channel was read.
        /// </summary>
        public double[] ChannelTemp { get; set; }

        /// <summary>
        /// The intensities used for analysis, [channel][well].
        /// </summary>
        public double[][] Intensities { get; set; }

        /// <summary>
        /// The intensities before smoothing, [channel][well].
        /// </summary>
        public double[][] RawIntensities { get; set; }

        /// <summary>
        /// The raw intensities of every scanned step of the cycle.
        /// </summary>
        public StepIntensityCollection AllStepIntensities { get; set; }
        #endregion

        /// <summary>
        /// Copies the read with copies of its arrays.
        /// </summary>
        internal RawFlrData DeepClone()
        {
            return new RawFlrData()
            {
                StageIndex = this.StageIndex,
                CycleIndex = this.CycleIndex,
                Temp = this.Temp,
                ChannelTemp = this.ChannelTemp == null ? null : (double[])this.ChannelTemp.Clone(),
                Intensities = StepIntensityCollection.Copy(this.Intensities),
                RawIntensities = StepIntensityCollection.Copy(this.RawIntensities),
                AllStepIntensities = this.AllStepIntensities == null ? null : this.AllStepIntensities.DeepClone(),
            };
        }

        #region Serialize
        protected RawFlrData(SerializationInfo info, StreamingContext context)
        {
            StageIndex = info.GetByte("StageIndex");
            CycleIndex = info.GetInt32("CycleIndex");
            Temp = info.GetDouble("Temp");
            ChannelTemp = (double[])info.GetValue("ChannelTemp", typeof(double[]));
            Intensities = (double[][])info.GetValue("Intensities", typeof(double[][]));
            RawIntensities = (double[][])info.GetValue("RawIntensities", typeof(double[][]));
            AllStepIntensities = (StepIntensityCollection)info.GetValue("AllStepIntensities", typeof(StepIntensityCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("StageIndex", StageIndex);
            info.AddValue("CycleIndex", CycleIndex);
            info.AddValue("Temp", Temp);
            info.AddValue("ChannelTemp", ChannelTemp);
            info.AddValue("Intensities", Intensities);
            info.AddValue("RawIntensities", RawIntensities);
            info.AddValue("AllStepIntensities", AllStepIntensities);
        }
        #endregion
    }

    /// <summary>
    /// Intensities of each scanned step of a cycle, [step][channel][well].
    /// </summary>
    [Serializable]
    public class StepIntensityCollection : ModelList<double[][]>
    {
        public StepIntensityCollection()
        {
        }

        public StepIntensityCollection DeepClone()
        {
            var clone = new StepIntensityCollection();
            clone.AddRange(this.Select(x => Copy(x)));
            return clone;
        }

        internal static double[][] Copy(double[][] source)
        {
            return source == null ? null : source.Select(x => x == null ? null : (double[])x.Clone()).ToArray();
        }

        protected StepIntensityCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
