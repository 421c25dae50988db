using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Sends one stage command of a run; one Execute per command, in order.
    /// <para>Request: stage index (the command's position), program stage index, first step index,
    /// run mode, cycle count (2 bytes), flags (1 fast mode, 2 tube mode), previous temperature in
    /// tenths (2 bytes, signed), step count, then per step: target temperature, ramp rate in
    /// hundredths of a degree per second (2 bytes), holding seconds (2 bytes, 0xFFFF = hold until
    /// stopped), flags (1 scan, 2 dissociation, 4 continuous scan), step temperature in hundredths
    /// (2 bytes), start temperature of a melt ramp.</para>
    /// </summary>
    public class SendRunStageProtocol : ProtocolBase
    {
        /// <summary>
        /// Holding seconds sent for a step held until the run is stopped.
        /// </summary>
        public const int HoldForever = ushort.MaxValue;

        protected override ProtocolTypes Command { get { return ProtocolTypes.SendRunStage; } }

        public IRunStageCommand RunStage { get; set; }

        /// <summary>
        /// Last target temperature before a melt command, in tenths of a degree.
        /// </summary>
        public short preTemp { get; set; }

        public bool IsFastMode { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (RunStage == null || RunStage.Steps == null)
            {
                throw new InvalidOperationException("RunStage is not set.");
            }
            body.Byte(RunStage.StageIndex)
                .Byte(RunStage.RunStageIndex)
                .Byte(RunStage.BeginStepIndex)
                .Byte((int)RunStage.RunMode)
                .UInt16(RunStage.CycleCount)
                .Byte(IsFastMode ? 1 : 0)
                .Int16(preTemp)
                .Byte(RunStage.Steps.Count);
            foreach (RunStep step in RunStage.Steps)
            {
                body.Temp(step.TargetTemp)
                    .UInt16((int)Math.Round(step.RampRate * 100))
                    .UInt16(Math.Max(0, Math.Min(HoldForever, step.HoldingSeconds)))
                    .Byte((step.IsScan ? 1 : 0) | (step.IsDissociation ? 2 : 0) | (step.IsContinueScan ? 4 : 0))
                    .UInt16((int)Math.Round(step.StepTemp * 100))
                    .Temp(step.ExtionTargetTemp);
            }
        }
    }
}
