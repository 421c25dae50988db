using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// One stage command sent to the instrument: a program stage, or a part of a melt stage.
    /// </summary>
    public interface IRunStageCommand
    {
        /// <summary>
        /// The program stage the command comes from.
        /// </summary>
        RunStage RunStage { get; }

        /// <summary>
        /// Index of that stage in the program.
        /// </summary>
        byte RunStageIndex { get; }

        /// <summary>
        /// Index in the program stage of the command's first step.
        /// </summary>
        byte BeginStepIndex { get; }

        int CycleCount { get; }

        RunMode RunMode { get; }

        /// <summary>
        /// Position of the command in the list sent; the instrument reports it as the stage.
        /// </summary>
        byte StageIndex { get; }

        RunStepCollection Steps { get; }
    }
}
