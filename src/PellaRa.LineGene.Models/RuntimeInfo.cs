using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The state of a running instrument as last reported: position in the program, temperatures
    /// and time estimates. Stage and step indexes are 0-based.
    /// </summary>
    [Serializable]
    public class RuntimeInfo : ISerializable
    {
        private const int schema = 1;

        public RuntimeInfo()
        {
        }

        #region Properties
        public int RunStage { get; set; }

        public int RunStep { get; set; }

        /// <summary>
        /// The current cycle of the stage, 0-based.
        /// </summary>
        public int RunCycle { get; set; }

        /// <summary>
        /// The cycle count of the current stage as the instrument runs it.
        /// </summary>
        public int CycleCount { get; set; }

        public double TargetTemp { get; set; }

        public double RealTemp { get; set; }

        public TempSensor RealTempSensor { get; set; }

        public double CoverTemp { get; set; }

        /// <summary>
        /// The hot lid state code reported by the instrument.
        /// </summary>
        public int CoverState { get; set; }

        /// <summary>
        /// Seconds run, the hot lid wait excluded.
        /// </summary>
        public int RunSeconds { get; set; }

        /// <summary>
        /// Seconds left in the current step.
        /// </summary>
        public int RunStepLeaveSeconds { get; set; }

        /// <summary>
        /// Seconds left until the run ends.
        /// </summary>
        public int LeaveRunSeconds { get; set; }

        public bool IsAutoGaining { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Takes every value of another report.
        /// </summary>
        public void UpdateFrom(RuntimeInfo other)
        {
            this.RunStage = other.RunStage;
            this.RunStep = other.RunStep;
            this.RunCycle = other.RunCycle;
            this.CycleCount = other.CycleCount;
            this.TargetTemp = other.TargetTemp;
            this.RealTemp = other.RealTemp;
            this.RealTempSensor = other.RealTempSensor;
            this.CoverTemp = other.CoverTemp;
            this.CoverState = other.CoverState;
            this.RunSeconds = other.RunSeconds;
            this.RunStepLeaveSeconds = other.RunStepLeaveSeconds;
            this.LeaveRunSeconds = other.LeaveRunSeconds;
            this.IsAutoGaining = other.IsAutoGaining;
        }

        public override string ToString()
        {
            return string.Format(
                "Stage={0},Step={1},Cycle={2}/{3},TargetTemp={4},RealTemp={5},CoverTemp={6},CoverState={7},RunSeconds={8},RunStepLeaveSeconds={9},LeaveRunSeconds={10}",
                RunStage, RunStep, RunCycle, CycleCount, TargetTemp, RealTemp, CoverTemp, CoverState,
                RunSeconds, RunStepLeaveSeconds, LeaveRunSeconds);
        }
        #endregion

        #region Serialize
        protected RuntimeInfo(SerializationInfo info, StreamingContext context)
        {
            RunStage = info.GetInt32("RunStage");
            RunStep = info.GetInt32("RunStep");
            RunCycle = info.GetInt32("RunCycle");
            CycleCount = info.GetInt32("CycleCount");
            TargetTemp = info.GetDouble("TargetTemp");
            RealTemp = info.GetDouble("RealTemp");
            RealTempSensor = (TempSensor)info.GetValue("RealTempSensor", typeof(TempSensor));
            CoverTemp = info.GetDouble("CoverTemp");
            CoverState = info.GetInt32("CoverState");
            RunSeconds = info.GetInt32("RunSeconds");
            RunStepLeaveSeconds = info.GetInt32("RunStepLeaveSeconds");
            LeaveRunSeconds = info.GetInt32("LeaveRunSeconds");
            IsAutoGaining = info.GetBoolean("IsAutoGaining");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("RunStage", RunStage);
            info.AddValue("RunStep", RunStep);
            info.AddValue("RunCycle", RunCycle);
            info.AddValue("CycleCount", CycleCount);
            info.AddValue("TargetTemp", TargetTemp);
            info.AddValue("RealTemp", RealTemp);
            info.AddValue("RealTempSensor", RealTempSensor);
            info.AddValue("CoverTemp", CoverTemp);
            info.AddValue("CoverState", CoverState);
            info.AddValue("RunSeconds", RunSeconds);
            info.AddValue("RunStepLeaveSeconds", RunStepLeaveSeconds);
            info.AddValue("LeaveRunSeconds", LeaveRunSeconds);
            info.AddValue("IsAutoGaining", IsAutoGaining);
        }
        #endregion
    }
}
