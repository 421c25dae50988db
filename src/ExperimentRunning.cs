/*
 * Describes the contract for running an experiment on an instrument. The context reports the
 * experiment, instrument, fault, run state and stop reason, while the controller drives the run
 * and points back to its context.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public interface IExperimentRunContext
    {
        Experiment Experiment { get; }

        IInstrument Instrument { get; }

        IExperimentRunController Controller { get; }

        InstrumentFaltType Falt { get; }

        bool IsRunning { get; }

        bool IsCoverTempControling { get; }

        ExperimentStopReason StopReason { get; }
    }

    public interface IExperimentRunController
    {
        IExperimentRunContext Context { get; }

        void Run();

        void PlusCycle();

        void MinusCycle();

        void SendRemTime();

        void SkipCurrentRunStage();

        /// <summary>
        /// Callers that omit isWaitUntilStop pass true.
        /// </summary>
        void Stop(ExperimentStopReason reason, bool isWaitUntilStop = true);

        void SendExperiment(string path);

        UpperLoginResult LoginUser();
    }

    public enum ExperimentStopReason
    {
        Unknown = 0,
        Completed = 1,
        UserStop = 2,
        InstrumentFalt = 3,
        Communication = 4,
        StartRunException = 5,
        UserCloseDocument = 6,
    }
}
