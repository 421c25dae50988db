using System.Collections.Generic;

namespace PellaRa.LineGene.Models.JsonModel
{
    /// <summary>
    /// An experiment setup in the JSON format of the tablet program: properties, run program,
    /// detectors with their assays, samples and the plate. Enum values are kept by name, dyes by
    /// name, colors as ARGB numbers.
    /// </summary>
    public class Experiment
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        public string ExperimentType { get; set; }

        public string Purpose { get; set; }

        public string PassiveReferenceDyeName { get; set; }

        public string ConcentrationUnit { get; set; }

        public int ValidChannelCount { get; set; }

        /// <summary>
        /// Well count of the plate: 96, 48, 16 or 1.
        /// </summary>
        public int WellCount { get; set; }

        public Dictionary<string, string> Properties { get; set; }

        public string GainType { get; set; }

        public int[] Gains { get; set; }

        public RunProgram Program { get; set; }

        public List<Detector> Detectors { get; set; }

        public List<Sample> Samples { get; set; }

        /// <summary>
        /// The wells that hold a sample or a task.
        /// </summary>
        public List<Well> Wells { get; set; }
    }

    public class RunProgram
    {
        public int RunMode { get; set; }

        public bool IsCoverEnabled { get; set; }

        public double CoverTemp { get; set; }

        public double TubeVolume { get; set; }

        public List<RunStage> Stages { get; set; }
    }

    public class RunStage
    {
        public string StageType { get; set; }

        public int CycleCount { get; set; }

        public int StepHoldingSeconds { get; set; }

        public List<RunStep> Steps { get; set; }
    }

    public class RunStep
    {
        public double TargetTemp { get; set; }

        public int HoldingSeconds { get; set; }

        public double RampRate { get; set; }

        public bool IsScan { get; set; }

        public bool IsDissociation { get; set; }

        public bool IsContinueScan { get; set; }

        public double StepTemp { get; set; }

        public double ExtionTargetTemp { get; set; }

        public int ExtionBeginCycle { get; set; }

        public double GradTemp { get; set; }
    }

    public class Detector
    {
        public string Name { get; set; }

        public bool IsEndogenousControl { get; set; }

        public bool IsSameTube { get; set; }

        public string TubeArrangement { get; set; }

        public List<Assay> Assays { get; set; }
    }

    public class Assay
    {
        public string Name { get; set; }

        public string DyeName { get; set; }

        public string TubeName { get; set; }

        public int Color { get; set; }

        public string Judgement { get; set; }

        public double? ReferenceCt { get; set; }

        public double? ReferenceConcentration { get; set; }

        public string PrintReferenceValue { get; set; }

        public string QualityTemp { get; set; }

        public string PositiveTemp { get; set; }
    }

    public class Sample
    {
        public string SampleId { get; set; }

        public int Color { get; set; }

        /// <summary>
        /// Sample column values by column name.
        /// </summary>
        public Dictionary<string, string> Values { get; set; }
    }

    public class Well
    {
        /// <summary>
        /// Zero-based well index.
        /// </summary>
        public int Index { get; set; }

        public string SampleId { get; set; }

        public List<DetectorTask> Tasks { get; set; }
    }

    public class DetectorTask
    {
        public string DetectorName { get; set; }

        public List<AssayTask> AssayTasks { get; set; }
    }

    public class AssayTask
    {
        /// <summary>
        /// Index of the assay in its detector.
        /// </summary>
        public int AssayIndex { get; set; }

        public string TaskType { get; set; }

        public double KnownConcentration { get; set; }
    }
}
