/*
 * Holds one stage of a run program (its kind, its ordered steps, how often the steps repeat and
 * the melt hold time) and lets it be deep-copied, compared field by field and saved through
 * ISerializable. DeepClone and AreEqual both go down into the step collection, so a copied stage
 * shares no steps with its source, and two stages match only when every step matches in order.
 * GetObjectData writes the keys that the protected constructor reads back.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One stage of a run program: its steps run CycleCount times.
    /// </summary>
    [Serializable]
    public class RunStage : ISerializable
    {
        private const int schema = 1;

        public RunStage()
        {
            Steps = new RunStepCollection();
            // A new stage runs its steps once. The deserializing constructor does not chain to
            // this one, so a saved stage takes CycleCount and Steps from the stream instead.
            CycleCount = 1;
        }

        public RunStage(RunStageType stageType)
            : this()
        {
            StageType = stageType;
        }

        #region Properties
        public RunStageType StageType { get; set; }

        public RunStepCollection Steps { get; private set; }

        public int CycleCount { get; set; }

        /// <summary>
        /// The holding time of each point of a melt ramp, in seconds.
        /// </summary>
        public int StepHoldingSeconds { get; set; }
        #endregion

        #region Copy and compare
        public RunStage DeepClone()
        {
            var clone = (RunStage)this.MemberwiseClone();
            // MemberwiseClone would share the step list, so it is replaced with a copied list.
            // Without this, editing the clone's steps would change the original.
            clone.Steps = this.Steps.DeepClone();
            return clone;
        }

        /// <summary>
        /// Same type, cycles, melt holding time and steps.
        /// </summary>
        public bool AreEqual(RunStage other)
        {
            // The count check comes first because Zip stops at the shorter list. With 3 steps
            // against 4, only 3 pairs would be compared and the stages would match.
            return other != null
                && this.StageType == other.StageType
                && this.CycleCount == other.CycleCount
                && this.StepHoldingSeconds == other.StepHoldingSeconds
                && this.Steps.Count == other.Steps.Count
                && this.Steps.Zip(other.Steps, (x, y) => x.AreEqual(y)).All(x => x);
        }
        #endregion

        #region Serialize
        protected RunStage(SerializationInfo info, StreamingContext context)
        {
            StageType = (RunStageType)info.GetValue("StageType", typeof(RunStageType));
            Steps = (RunStepCollection)info.GetValue("Steps", typeof(RunStepCollection));
            CycleCount = info.GetInt32("CycleCount");
            StepHoldingSeconds = info.GetInt32("StepHoldingSeconds");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("StageType", StageType);
            info.AddValue("Steps", Steps);
            info.AddValue("CycleCount", CycleCount);
            info.AddValue("StepHoldingSeconds", StepHoldingSeconds);
        }
        #endregion
    }
}
