using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One step of a run stage: ramp to a temperature, hold it, and maybe scan.
    /// </summary>
    [Serializable]
    public class RunStep : ISerializable
    {
        private const int schema = 1;

        public RunStep()
        {
        }

        /// <summary>
        /// Makes a step for the given stage; the step does not keep the stage.
        /// </summary>
        public RunStep(RunStage stage)
            : this()
        {
        }

        #region Properties
        /// <summary>
        /// The temperature to reach, in degrees.
        /// </summary>
        public double TargetTemp { get; set; }

        /// <summary>
        /// Degrees per second.
        /// </summary>
        public double RampRate { get; set; }

        public int HoldingSeconds { get; set; }

        /// <summary>
        /// Whether the fluorescence is read in this step.
        /// </summary>
        public bool IsScan { get; set; }

        /// <summary>
        /// Whether this step is a melt ramp read in steps of StepTemp.
        /// </summary>
        public bool IsDissociation { get; set; }

        /// <summary>
        /// The temperature step of a melt ramp, in degrees.
        /// </summary>
        public double StepTemp { get; set; }

        public bool IsContinueScan { get; set; }

        /// <summary>
        /// The second temperature of the step: where a melt ramp starts.
        /// </summary>
        public double ExtionTargetTemp { get; set; }

        /// <summary>
        /// The cycle from which the step is extended.
        /// </summary>
        public int ExtionBeginCycle { get; set; }

        /// <summary>
        /// The temperature gradient across the block, in degrees.
        /// </summary>
        public double GradTemp { get; set; }
        #endregion

        #region Copy and compare
        public RunStep DeepClone()
        {
            return (RunStep)this.MemberwiseClone();
        }

        public bool AreEqual(RunStep other)
        {
            return other != null
                && this.TargetTemp == other.TargetTemp
                && this.RampRate == other.RampRate
                && this.HoldingSeconds == other.HoldingSeconds
                && this.IsScan == other.IsScan
                && this.IsDissociation == other.IsDissociation
                && this.StepTemp == other.StepTemp
                && this.IsContinueScan == other.IsContinueScan
                && this.ExtionTargetTemp == other.ExtionTargetTemp
                && this.ExtionBeginCycle == other.ExtionBeginCycle
                && this.GradTemp == other.GradTemp;
        }
        #endregion

        #region Serialize
        protected RunStep(SerializationInfo info, StreamingContext context)
        {
            TargetTemp = info.GetDouble("TargetTemp");
            RampRate = info.GetDouble("RampRate");
            HoldingSeconds = info.GetInt32("HoldingSeconds");
            IsScan = info.GetBoolean("IsScan");
            IsDissociation = info.GetBoolean("IsDissociation");
            StepTemp = info.GetDouble("StepTemp");
            IsContinueScan = info.GetBoolean("IsContinueScan");
            ExtionTargetTemp = info.GetDouble("ExtionTargetTemp");
            ExtionBeginCycle = info.GetInt32("ExtionBeginCycle");
            GradTemp = info.GetDouble("GradTemp");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("TargetTemp", TargetTemp);
            info.AddValue("RampRate", RampRate);
            info.AddValue("HoldingSeconds", HoldingSeconds);
            info.AddValue("IsScan", IsScan);
            info.AddValue("IsDissociation", IsDissociation);
            info.AddValue("StepTemp", StepTemp);
            info.AddValue("IsContinueScan", IsContinueScan);
            info.AddValue("ExtionTargetTemp", ExtionTargetTemp);
            info.AddValue("ExtionBeginCycle", ExtionBeginCycle);
            info.AddValue("GradTemp", GradTemp);
        }
        #endregion
    }
}
