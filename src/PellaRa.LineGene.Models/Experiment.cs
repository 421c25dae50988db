using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The experiment document: setup (dyes, detectors, samples, plate, program), the run
    /// (run info, runtime info, raw data), calibration, analysis, reports and view state.
    /// </summary>
    [Serializable]
    public class Experiment : ISerializable
    {
        private const int schema = 1;

        private const string ReferenceSampleIdKey = "ReferenceSampleId";

        #region Constructors
        public Experiment(ExperimentType experimentType, byte validChannelCount, PlateType plateType)
        {
            Experiment_Property = new ExperimentProperty()
            {
                ExperimentType = experimentType,
                ValidChannelCount = validChannelCount,
            };
            Dye_Collection = new DyeCollection();
            Detector_Collection = new DetectorCollection();
            Sample_Collection = new SampleCollection();
            Plate = new Plate(plateType);
            Run_Program = new RunProgram();
            RunInfo = new RunInfo() { Program = Run_Program };
            RuntimeInfo = new RuntimeInfo();
            RawData = new RawFlrDataCollection();
            Calibration = new Calibration();
            Analysis = new Analysis();
            AnalysisSetting2 = new AnalysisSetting2();
            Report = new Report();
            ViewState = new ViewState();
            RunState = RunStatus.Unknown;
            TempCaches = new Dictionary<string, object>();
        }
        #endregion

        #region Setup
        public ExperimentProperty Experiment_Property { get; private set; }

        public DyeCollection Dye_Collection { get; private set; }

        public DetectorCollection Detector_Collection { get; private set; }

        public SampleCollection Sample_Collection { get; private set; }

        public Plate Plate { get; private set; }

        /// <summary>
        /// The program as set up. The program of a run is RunInfo.Program; before any run the two
        /// are the same object.
        /// </summary>
        public RunProgram Run_Program { get; private set; }

        public ColumnSetting ColumnSetting { get; set; }

        /// <summary>
        /// The template the experiment was opened from, or null.
        /// </summary>
        public ExperTemplateSettingContent TemplateSetting { get; set; }

        public ViewState ViewState { get; private set; }

        /// <summary>
        /// Where the experiment was loaded from, or null. Not saved.
        /// </summary>
        public string FileName { get; set; }
        #endregion

        #region Run
        public RunStatus RunState { get; set; }

        public RunInfo RunInfo { get; private set; }

        public RuntimeInfo RuntimeInfo { get; private set; }

        public RawFlrDataCollection RawData { get; set; }

        /// <summary>
        /// Counts the fluorescence updates of a run, so readers can tell new data.
        /// </summary>
        public int RunFlrIntensityVersion { get; set; }

        /// <summary>
        /// Whether the raw data are used as they are, without calibrating them.
        /// </summary>
        public bool IsUseRawData { get; set; }

        /// <summary>
        /// The calibrated intensities of the run, [read][channel][well], or null.
        /// </summary>
        public double[][][] CaliIntensities { get; set; }

        /// <summary>
        /// The plate lines the run scans.
        /// </summary>
        public ScanMethod ScanMethod { get; set; }

        /// <summary>
        /// The gain parameters of the instrument the run used.
        /// </summary>
        public GainSetting GainSetting { get; set; }

        /// <summary>
        /// The background subtracted from the reads of the run, or null.
        /// </summary>
        public CaliBackground Baseline { get; set; }

        /// <summary>
        /// The default target intensity of each channel for auto gain.
        /// </summary>
        public double[] AutoGainDefaultTargetIntensities { get; set; }

        /// <summary>
        /// The target intensity of each channel for auto gain.
        /// </summary>
        public double[] AutoGainTargetIntensities { get; set; }

        /// <summary>
        /// The well each channel's auto gain looks at, -1 for none.
        /// </summary>
        public short[] AutoGainWellIndexes { get; set; }
        #endregion

        #region Calibration, analysis, report
        public Calibration Calibration { get; private set; }

        public Analysis Analysis { get; private set; }

        public AnalysisSetting2 AnalysisSetting2 { get; private set; }

        public Report Report { get; private set; }

        /// <summary>
        /// The detector of the passive reference dye, kept by ExperimentHelper. Not saved.
        /// </summary>
        public Detector ReferenceDyeDetector { get; set; }

        /// <summary>
        /// Values cached for the life of this instance. Not saved and not cloned.
        /// </summary>
        public IDictionary<string, object> TempCaches { get; private set; }
        #endregion

        #region Queries
        public int GetWellCount()
        {
            return Plate.Wells.Count;
        }

        public int GetValidChannelCount()
        {
            return Experiment_Property.ValidChannelCount;
        }

        public bool IsNormalExperiment()
        {
            return ExperimentPurpose.IsNormalExperiment(this);
        }

        /// <summary>
        /// Whether the run read any fluorescence.
        /// </summary>
        public bool HasResult()
        {
            return RawData != null && RawData.Count > 0;
        }

        /// <summary>
        /// Whether the run read fluorescence in a stage that is not a melt stage.
        /// </summary>
        public bool HasQuanResult()
        {
            return RawData != null && RawData.Any(x => !IsMeltStage(x.StageIndex));
        }

        /// <summary>
        /// Whether the run read fluorescence in a melt stage.
        /// </summary>
        public bool HasMeltResult()
        {
            return RawData != null && RawData.Any(x => IsMeltStage(x.StageIndex));
        }

        /// <summary>
        /// The indexes of the melt stages that have reads, ascending.
        /// </summary>
        public IEnumerable<short> GetCanAnalyzedMeltStageIndexes()
        {
            if (RawData == null)
            {
                return new short[0];
            }
            return RawData.Select(x => (int)x.StageIndex).Distinct().Where(IsMeltStage)
                .OrderBy(x => x).Select(x => (short)x).ToArray();
        }

        /// <summary>
        /// The indexes of the melt stages of the program that scan, ascending; known before any
        /// read.
        /// </summary>
        public IEnumerable<short> GetCanAnalyzedMeltStageIndexesBefore()
        {
            var stages = GetRunProgram().Stages;
            var indexes = new List<short>();
            for (short i = 0; i < stages.Count; i++)
            {
                if (stages[i].StageType == RunStageType.Melt && stages[i].Steps.Any(x => x.IsScan))
                {
                    indexes.Add(i);
                }
            }
            return indexes;
        }

        /// <summary>
        /// The assays used by the wells of the plate.
        /// </summary>
        public Assay[] GetPlateUsedAssays()
        {
            return Plate.GetUsedAssays();
        }

        /// <summary>
        /// The dyes of the assays used on the plate, by channel.
        /// </summary>
        public Dye[] GetPlateUsedDyes()
        {
            return GetPlateUsedAssays().Select(x => x.Dye).Where(x => x != null).Distinct()
                .OrderBy(x => x.Channel).ToArray();
        }

        /// <summary>
        /// The channels (1-based) of the dyes used on the plate, ascending.
        /// </summary>
        public byte[] GetPlateUsedChannels()
        {
            return GetPlateUsedDyes().Select(x => x.Channel).Distinct().OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// The channels (1-based) the run reads, ascending: for a normal experiment the channels
        /// used on the plate and the passive reference dye's channel; for a calibration
        /// measurement every valid channel.
        /// </summary>
        public byte[] GetSamplingChannels()
        {
            if (!IsNormalExperiment())
            {
                return Enumerable.Range(1, GetValidChannelCount()).Select(x => (byte)x).ToArray();
            }
            var channels = GetPlateUsedChannels().ToList();
            var referenceDyeName = Experiment_Property.PassiveReferenceDyeName;
            if (!string.IsNullOrEmpty(referenceDyeName))
            {
                var dye = Dye_Collection.FirstOrDefault(x => x.Name == referenceDyeName);
                if (dye != null)
                {
                    channels.Add(dye.Channel);
                }
            }
            return channels.Distinct().OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// The reference sample of a relative experiment (the "ReferenceSampleId" property).
        /// </summary>
        public string GetReferenceSampleId()
        {
            return Experiment_Property.Properties.Get(ReferenceSampleIdKey);
        }

        public void SetReferenceSampleId(string sampleId)
        {
            Experiment_Property.Properties.Set(ReferenceSampleIdKey, sampleId);
        }

        private RunProgram GetRunProgram()
        {
            return RunInfo.Program ?? Run_Program;
        }

        private bool IsMeltStage(int stageIndex)
        {
            var stages = GetRunProgram().Stages;
            return stageIndex < stages.Count && stages[stageIndex].StageType == RunStageType.Melt;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Forgets the run and its results: the run state, the run records (the instrument's
        /// serial number and version excepted) and raw data, the analysis and the report items.
        /// The setup and what was prepared for a run (gains, baseline, scan method) stay.
        /// </summary>
        public void ClearRunAndResult()
        {
            RunState = RunStatus.Unknown;
            RunInfo.Program = Run_Program;
            RunInfo.StartTime = default(DateTime);
            RunInfo.EndTime = default(DateTime);
            RunInfo.Message = null;
            RunInfo.Temps.Clear();
            RuntimeInfo.UpdateFrom(new RuntimeInfo());
            if (RawData == null)
            {
                RawData = new RawFlrDataCollection();
            }
            lock (RawData.SyncObj)
            {
                RawData.Clear();
            }
            RunFlrIntensityVersion = 0;
            CaliIntensities = null;
            Analysis.Setting = null;
            Analysis.Result = new AnalysisResult();
            Analysis.CtData = null;
            Analysis.IsNeedAnalyzeAgain = false;
            Report.Items?.Clear();
            Report.MeltItems?.Clear();
            Report.Custom1Items?.Clear();
        }

        /// <summary>
        /// Copies the whole experiment; the copy's wells, tasks, detectors and assays refer to
        /// each other as the original's do. TempCaches start empty.
        /// </summary>
        public Experiment DeepClone()
        {
            Experiment clone;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Position = 0;
                clone = (Experiment)formatter.Deserialize(stream);
            }
            clone.FileName = this.FileName;
            return clone;
        }

        /// <summary>
        /// Points the tasks of the plate's wells at the experiment's own detectors and assays
        /// (by detector name and assay position), and the assays at their detectors and at the
        /// experiment's dyes (by name); needed after wells or detectors were copied in from
        /// another experiment.
        /// </summary>
        public static void AssociateRelatedObjects(Experiment exper)
        {
            RelatedObjectsLinker.Link(exper.Plate.Wells, exper.Detector_Collection, exper.Dye_Collection);
        }
        #endregion

        #region Serialize
        protected Experiment(SerializationInfo info, StreamingContext context)
        {
            Experiment_Property = (ExperimentProperty)info.GetValue("Experiment_Property", typeof(ExperimentProperty));
            Dye_Collection = (DyeCollection)info.GetValue("Dye_Collection", typeof(DyeCollection));
            Detector_Collection = (DetectorCollection)info.GetValue("Detector_Collection", typeof(DetectorCollection));
            Sample_Collection = (SampleCollection)info.GetValue("Sample_Collection", typeof(SampleCollection));
            Plate = (Plate)info.GetValue("Plate", typeof(Plate));
            Run_Program = (RunProgram)info.GetValue("Run_Program", typeof(RunProgram));
            ColumnSetting = (ColumnSetting)info.GetValue("ColumnSetting", typeof(ColumnSetting));
            TemplateSetting = (ExperTemplateSettingContent)info.GetValue("TemplateSetting", typeof(ExperTemplateSettingContent));
            ViewState = (ViewState)info.GetValue("ViewState", typeof(ViewState));
            RunState = (RunStatus)info.GetValue("RunState", typeof(RunStatus));
            RunInfo = (RunInfo)info.GetValue("RunInfo", typeof(RunInfo));
            RuntimeInfo = (RuntimeInfo)info.GetValue("RuntimeInfo", typeof(RuntimeInfo));
            RawData = (RawFlrDataCollection)info.GetValue("RawData", typeof(RawFlrDataCollection));
            RunFlrIntensityVersion = info.GetInt32("RunFlrIntensityVersion");
            IsUseRawData = info.GetBoolean("IsUseRawData");
            CaliIntensities = (double[][][])info.GetValue("CaliIntensities", typeof(double[][][]));
            ScanMethod = (ScanMethod)info.GetValue("ScanMethod", typeof(ScanMethod));
            GainSetting = (GainSetting)info.GetValue("GainSetting", typeof(GainSetting));
            Baseline = (CaliBackground)info.GetValue("Baseline", typeof(CaliBackground));
            AutoGainDefaultTargetIntensities = (double[])info.GetValue("AutoGainDefaultTargetIntensities", typeof(double[]));
            AutoGainTargetIntensities = (double[])info.GetValue("AutoGainTargetIntensities", typeof(double[]));
            AutoGainWellIndexes = (short[])info.GetValue("AutoGainWellIndexes", typeof(short[]));
            Calibration = (Calibration)info.GetValue("Calibration", typeof(Calibration));
            Analysis = (Analysis)info.GetValue("Analysis", typeof(Analysis));
            AnalysisSetting2 = (AnalysisSetting2)info.GetValue("AnalysisSetting2", typeof(AnalysisSetting2));
            Report = (Report)info.GetValue("Report", typeof(Report));
            TempCaches = new Dictionary<string, object>();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Experiment_Property", Experiment_Property);
            info.AddValue("Dye_Collection", Dye_Collection);
            info.AddValue("Detector_Collection", Detector_Collection);
            info.AddValue("Sample_Collection", Sample_Collection);
            info.AddValue("Plate", Plate);
            info.AddValue("Run_Program", Run_Program);
            info.AddValue("ColumnSetting", ColumnSetting);
            info.AddValue("TemplateSetting", TemplateSetting);
            info.AddValue("ViewState", ViewState);
            info.AddValue("RunState", RunState);
            info.AddValue("RunInfo", RunInfo);
            info.AddValue("RuntimeInfo", RuntimeInfo);
            info.AddValue("RawData", RawData);
            info.AddValue("RunFlrIntensityVersion", RunFlrIntensityVersion);
            info.AddValue("IsUseRawData", IsUseRawData);
            info.AddValue("CaliIntensities", CaliIntensities);
            info.AddValue("ScanMethod", ScanMethod);
            info.AddValue("GainSetting", GainSetting);
            info.AddValue("Baseline", Baseline);
            info.AddValue("AutoGainDefaultTargetIntensities", AutoGainDefaultTargetIntensities);
            info.AddValue("AutoGainTargetIntensities", AutoGainTargetIntensities);
            info.AddValue("AutoGainWellIndexes", AutoGainWellIndexes);
            info.AddValue("Calibration", Calibration);
            info.AddValue("Analysis", Analysis);
            info.AddValue("AnalysisSetting2", AnalysisSetting2);
            info.AddValue("Report", Report);
        }
        #endregion
    }
}
