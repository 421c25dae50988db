/*
 * Builds an Experiment from an XML description in one forward pass of an XmlReader. Load creates
 * an experiment of the type named on the root Experiment element and clears its stages and
 * detectors. It then walks the tree with ExecuteReadSubtree, which hands each child element to a
 * handler for that level; a handler either reads a value or opens a deeper subtree with its own
 * handler. Two fields carry state between handlers: _detectors keeps detector entries for later
 * Task lookups by Id, and _dissociationStepTemp moves a stage's StepTemp onto its dissociation
 * step.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PellaRa.LineGene.Services
{
    public class XmlExperSerializer
    {
        /// <summary>
        /// Holds one Detector element as read, before it becomes an experiment Detector.
        /// ReadDetectors fills in Assay, and Task elements in wells then use it.
        /// </summary>
        class DetectorInfo
        {
            public int Id
            {
                get; set;
            }

            public string DyeName
            {
                get; set;
            }

            public string Name
            {
                get; set;
            }

            public bool IsEndogenousControl
            {
                get; set;
            }

            public Assay Assay
            {
                get; set;
            }
        }
        /// <summary>
        /// -1 means no StepTemp has been read for the current stage; it is reset at each Stage
        /// element.
        /// </summary>
        private double _dissociationStepTemp = -1;
        /// <summary>
        /// Detector entries in file order, rebuilt on each Load and looked up by Id when reading
        /// well tasks.
        /// </summary>
        private List<DetectorInfo> _detectors;

        public Experiment Load(string xmlFilePath, PlateType plateType)
        {
            using (var reader = new XmlTextReader(xmlFilePath))
            {
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched.
                reader.XmlResolver = null;
                return Load(reader, plateType);
            }
        }

        public Experiment Load(XmlReader reader, PlateType plateType)
        {
            _detectors = new List<DetectorInfo>();
            // Returns null when no Experiment element is found. Type must name an ExperimentType
            // member as Enum.Parse expects, or an exception is thrown.
            if (reader.ReadToDescendant("Experiment"))
            {
                var experiment = ExperimentEditor.CreateExperiment(
                    (ExperimentType)Enum.Parse(typeof(ExperimentType), reader.GetAttribute("Type")),
                    plateType);
                // After loading, only the stages and detectors listed in the file remain.
                experiment.Run_Program.Stages.Clear();
                experiment.Detector_Collection.Clear();
                experiment.Experiment_Property.Name = reader.GetAttribute("Name");
                experiment.Experiment_Property.Comment = reader.GetAttribute("Comment");

                ExecuteReadSubtree(reader, experiment, OnReadExperiment);

                // Called once everything is read, so the reset sees the final detectors and
                // samples.
                ExperimentEditor.ResetAssayRenderSetting(experiment);
                ExperimentEditor.ResetSampleRenderSetting(experiment);

                return experiment;
            }
            return null;
        }

        /// <summary>
        /// Dispatches the children of Experiment. Unknown names go to LogUnkonwElement, whose body
        /// is empty, so they are ignored and their own children are then handed to this same
        /// handler.
        /// </summary>
        private void OnReadExperiment(XmlReader reader, Experiment exper)
        {
            if (reader.Name == "ReferenceDye")
            {
                exper.Experiment_Property.PassiveReferenceDyeName = reader.ReadElementContentAsString();
            }
            else if (reader.Name == "ConcentrationUnit")
            {
                exper.Experiment_Property.ConcentrationUnit = reader.ReadElementContentAsString();
            }
            else if (reader.Name == "Protocol")
            {
                ExecuteReadSubtree(reader, exper, OnReadProtocol);
            }
            else if (reader.Name == "Detectors")
            {
                ReadDetectors(reader, exper);
            }
            else if (reader.Name == "Wells")
            {
                ReadWells(reader, exper);
            }
            else if (reader.Name == "Gain")
            {
                ReadGain(reader, exper);
            }
            else if (reader.Name == "Thresholds")
            {
                ReadThreshold(reader, exper);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadProtocol(XmlReader reader, Experiment exper)
        {
            if (reader.Name == "Hotlid")
            {
                exper.Run_Program.CoverTemp = reader.ReadElementContentAsDouble();
                // A cover temperature of 0 or less disables the cover.
                exper.Run_Program.IsCoverEnabled = exper.Run_Program.CoverTemp > 0;
            }
            else if (reader.Name == "LiqQuant")
            {
                exper.Run_Program.TubeVolume = reader.ReadElementContentAsDouble();
            }
            else if (reader.Name == "Stages")
            {
                ExecuteReadSubtree(reader, exper, OnReadRunStages);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadRunStages(XmlReader reader, Experiment exper)
        {
            if (reader.Name == "Stage")
            {
                var stage = new RunStage();
                // Type must match a RunStageType name. The stage is added before its children are
                // read, and _dissociationStepTemp is reset so a StepTemp from an earlier stage
                // does not carry over.
                stage.StageType = (RunStageType)Enum.Parse(typeof(RunStageType), reader.GetAttribute("Type"));
                exper.Run_Program.Stages.Add(stage);
                _dissociationStepTemp = -1;
                ExecuteReadSubtree(reader, stage, OnReadRunStage);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        /// <summary>
        /// StepTemp may appear before or after Steps. If the dissociation step already exists it is
        /// set at once; otherwise the value is held in _dissociationStepTemp and applied once Steps
        /// has been read.
        /// </summary>
        private void OnReadRunStage(XmlReader reader, RunStage stage)
        {
            if (reader.Name == "CycleCount")
            {
                stage.CycleCount = reader.ReadElementContentAsInt();
            }
            else if (reader.Name == "StepTemp")
            {
                _dissociationStepTemp = reader.ReadElementContentAsDouble();
                var dissociationStep = stage.Steps.FirstOrDefault(x => x.IsDissociation);
                if (dissociationStep != null)
                {
                    dissociationStep.StepTemp = _dissociationStepTemp;
                }
            }
            else if (reader.Name == "StepHoldingTime")
            {
                // Holding time is a TimeSpan string; for example 00:01:30 gives 90 seconds, with
                // fractional seconds truncated.
                stage.StepHoldingSeconds = (int)(TimeSpan.Parse(reader.ReadElementContentAsString()).TotalSeconds);
            }
            else if (reader.Name == "Steps")
            {
                ExecuteReadSubtree(reader, stage, OnReadRunSteps);
                // A positive held value requires a step marked as dissociation in this stage,
                // otherwise First throws.
                if (_dissociationStepTemp > 0)
                {
                    stage.Steps.First(x => x.IsDissociation).StepTemp = _dissociationStepTemp;
                }
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadRunSteps(XmlReader reader, RunStage stage)
        {
            if (reader.Name == "Step")
            {
                var step = new RunStep();
                stage.Steps.Add(step);
                // Temp and Rate are parsed with the current culture, and Time is a TimeSpan string
                // such as 00:00:30 for 30 seconds.
                step.TargetTemp = double.Parse(reader.GetAttribute("Temp"));
                if (stage.StageType == RunStageType.End)
                {
                    // Steps of an End stage get int.MaxValue as holding time, and their Time
                    // attribute is not read.
                    step.HoldingSeconds = int.MaxValue;
                }
                else
                {
                    step.HoldingSeconds = (int)TimeSpan.Parse(reader.GetAttribute("Time")).TotalSeconds;
                }
                step.RampRate = double.Parse(reader.GetAttribute("Rate"));
                // A missing Sampling attribute gives false.
                step.IsScan = AsBoolean(reader.GetAttribute("Sampling"));
                ExecuteReadSubtree(reader, step, OnReadRunStep);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadRunStep(XmlReader reader, RunStep step)
        {
            if (reader.Name == "Dissociation")
            {
                step.IsDissociation = AsBoolean(reader.ReadElementContentAsString());
            }
            else if (reader.Name == "SecondTemp")
            {
                step.ExtionTargetTemp = reader.ReadElementContentAsDouble();
            }
            else if (reader.Name == "StepSize")
            {
                // Sets the same StepTemp property that a stage-level StepTemp may later overwrite
                // for a dissociation step.
                step.StepTemp = reader.ReadElementContentAsDouble();
            }
            else if (reader.Name == "StepDelayCycle")
            {
                step.ExtionBeginCycle = reader.ReadElementContentAsInt();
            }
            else if (reader.Name == "GradTemp")
            {
                step.GradTemp = reader.ReadElementContentAsDouble();
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        /// <summary>
        /// Reads all Detector entries, then builds experiment detectors according to the experiment
        /// type. Each entry is paired with a new Assay whose Dye is found by name in
        /// Dye_Collection; First throws when no dye has that name.
        /// </summary>
        private void ReadDetectors(XmlReader reader, Experiment exper)
        {
            ExecuteReadSubtree(reader, _detectors, OnReadDetectors);

            if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
            {
                // Absolute: consecutive entries with the same Name share one Detector. For
                // example, entries A/FAM, A/HEX, B/FAM give detector A with two assays and B with
                // one, while a later non-adjacent A starts a new detector.
                Detector currentDetector = null;
                foreach (var detector in _detectors)
                {
                    detector.Assay = new Assay();
                    detector.Assay.Dye = exper.Dye_Collection.First(x => x.Name == detector.DyeName);
                    if (currentDetector == null || currentDetector.Name != detector.Name)
                    {
                        currentDetector = new Detector()
                        {
                            Name = detector.Name
                        };
                        exper.Detector_Collection.Add(currentDetector);
                    }
                    currentDetector.Assays.Add(detector.Assay);
                }
            }
            else if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
            {
                // SNP: entries must come in adjacent pairs with the same Name, and each pair forms
                // one two-assay Detector. An odd count or a mismatched pair throws.
                if ((_detectors.Count % 2) != 0)
                {
                    throw new Exception("Detectors of SNP is wrong.");
                }
                for (int i = 0; i < _detectors.Count; i += 2)
                {
                    if (_detectors[i].Name != _detectors[i + 1].Name)
                    {
                        throw new Exception("Detectors of SNP is wrong.");
                    }
                    _detectors[i].Assay = new Assay();
                    _detectors[i].Assay.Dye = exper.Dye_Collection.First(x => x.Name == _detectors[i].DyeName);
                    _detectors[i + 1].Assay = new Assay();
                    _detectors[i + 1].Assay.Dye = exper.Dye_Collection.First(x => x.Name == _detectors[i + 1].DyeName);

                    var detector = new Detector()
                    {
                        Name = _detectors[i].Name
                    };
                    detector.Assays.Add(_detectors[i].Assay);
                    detector.Assays.Add(_detectors[i + 1].Assay);
                    exper.Detector_Collection.Add(detector);
                }
            }
            else
            {
                // Other types: one Detector per entry, carrying the entry's endogenous control
                // flag.
                foreach (var detector in _detectors)
                {
                    detector.Assay = new Assay();
                    detector.Assay.Dye = exper.Dye_Collection.First(x => x.Name == detector.DyeName);
                    var experDetector = new Detector()
                    {
                        Name = detector.Name,
                        IsEndogenousControl = detector.IsEndogenousControl
                    };
                    experDetector.Assays.Add(detector.Assay);
                    exper.Detector_Collection.Add(experDetector);
                }
            }
        }

        private void OnReadDetectors(XmlReader reader, List<DetectorInfo> detectors)
        {
            if (reader.Name == "Detector")
            {
                var detector = new DetectorInfo();
                detectors.Add(detector);
                // Id is required and must be an integer; Task elements refer to it through
                // DetectorId.
                detector.Id = int.Parse(reader.GetAttribute("Id"));
                detector.Name = reader.GetAttribute("Name");
                detector.DyeName = reader.GetAttribute("Dye");
                ExecuteReadSubtree(reader, detector, OnReadDetector);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadDetector(XmlReader reader, DetectorInfo detector)
        {
            if (reader.Name == "EndogenousControl")
            {
                detector.IsEndogenousControl = AsBoolean(reader.ReadElementContentAsString());
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void ReadWells(XmlReader reader, Experiment exper)
        {
            ExecuteReadSubtree(reader, exper, OnReadWells);
            // 从wells信息中组装样品列表。
            var sampleIds = (from x in exper.Plate.Wells
                             where !string.IsNullOrEmpty(x.SampleId)
                             select x.SampleId).Distinct().OrderBy(x => x).ToArray();
            // Ids are made distinct and sorted with the default string comparer, so each id gives
            // one Sample even when it appears in several wells.
            if (sampleIds.Length > 0)
            {
                foreach (var sampleId in sampleIds)
                {
                    exper.Sample_Collection.Add(new Sample(sampleId));
                }
            }
        }

        private void OnReadWells(XmlReader reader, Experiment exper)
        {
            if (reader.Name == "Well")
            {
                var wellName = reader.GetAttribute("Name");
                // The well must already exist on the plate under that Name, otherwise First
                // throws. An empty SampleId attribute leaves the well's existing value unchanged.
                var well = exper.Plate.Wells.First(x => x.Name == wellName);
                var wellSampleId = reader.GetAttribute("SampleId");
                if (!string.IsNullOrEmpty(wellSampleId))
                {
                    well.SampleId = wellSampleId;
                }
                ExecuteReadSubtree(reader, well, OnReadWell);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadWell(XmlReader reader, Well well)
        {
            if (reader.Name == "Tasks")
            {
                ExecuteReadSubtree(reader, well, OnReadDetectorTasks);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadDetectorTasks(XmlReader reader, Well well)
        {
            if (reader.Name == "Task")
            {
                // Resolves DetectorId against _detectors, so Detectors must precede Wells for both
                // the lookup and the Assay it supplies. Within a well, the DetectorTask whose
                // DetectorName matches is reused; otherwise a new one is added.
                var detectorID = int.Parse(reader.GetAttribute("DetectorId"));
                var taskType = (AssayTaskType)Enum.Parse(typeof(AssayTaskType), reader.GetAttribute("Type"));
                var detector = _detectors.First(x => x.Id == detectorID);
                var detectorTask = well.Tasks.FirstOrDefault(x => x.DetectorName == detector.Name);
                AssayTask task = null;
                if (detectorTask == null)
                {
                    detectorTask = new DetectorTask();
                    task = detectorTask.AddAssayTask(detector.Assay, taskType);
                    well.Tasks.Add(detectorTask);
                }
                else
                {
                    task = detectorTask.AddAssayTask(detector.Assay, taskType);
                }
                ExecuteReadSubtree(reader, task, OnReadAssayTask);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadAssayTask(XmlReader reader, AssayTask task)
        {
            if (reader.Name == "Concentration")
            {
                task.KnownConcentration = reader.ReadElementContentAsDouble();
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void ReadThreshold(XmlReader reader, Experiment exper)
        {
            ExecuteReadSubtree(reader, exper, OnReadThreshold);
        }

        private void OnReadThreshold(XmlReader reader, Experiment exper)
        {
            if (reader.Name == "Threshold")
            {
                // Attributes are read before ReadElementContentAsString, which moves the reader
                // off the element. A missing AutomaticThreshold or ChannelIndex converts to false
                // or 0; ChannelIndex must fit in a byte, and the content must be a number.
                var autoThreshold = reader.GetAttribute("AutomaticThreshold");
                var channelIndex = reader.GetAttribute("ChannelIndex");
                var detectorName = reader.GetAttribute("DetectorName");
                var thresholdValue = reader.ReadElementContentAsString();

                var thresholdSetting = new CtAssayAnalysisSetting();
                thresholdSetting.AutomaticThreshold = Convert.ToBoolean(autoThreshold);
                thresholdSetting.ChannelIndex = Convert.ToByte(channelIndex);
                thresholdSetting.Threshold = Convert.ToDouble(thresholdValue);
                thresholdSetting.DetectorName = detectorName;
                // The collection is created on first use, and each Threshold is appended to any
                // settings already present.
                if (exper.AnalysisSetting2.AssaySettings == null)
                {
                    exper.AnalysisSetting2.AssaySettings = new CtAssayAnalysisSettingCollection();
                }
                exper.AnalysisSetting2.AssaySettings.Add(thresholdSetting);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void ReadGain(XmlReader reader, Experiment exper)
        {
            // The Type attribute is read from Gain itself before its children are visited.
            exper.Calibration.Gain.GainType = (GainType)Enum.Parse(typeof(GainType), reader.GetAttribute("Type"));
            ExecuteReadSubtree(reader, exper.Calibration.Gain, OnReadGain);
        }

        private void OnReadGain(XmlReader reader, CaliGain gain)
        {
            if (reader.Name == "AutoGainTargetIntensities")
            {
                // Comma-separated values fill channels from index 0, extra values beyond the array
                // length are dropped, and channels without a value keep their earlier contents.
                // For example, 1000,2000 sets only the first two channels.
                var values = reader.ReadElementContentAsString().Trim().Split(',').Select(x => double.Parse(x.Trim())).ToArray();
                if (gain.AutoGainTargetIntensities == null)
                {
                    gain.AutoGainTargetIntensities = new double[
                        AppConsts.ChannelCount];
                }
                for (int i = 0; i < values.Length && i < gain.AutoGainTargetIntensities.Length; i++)
                {
                    gain.AutoGainTargetIntensities[i] = values[i];
                }
            }
            else if (reader.Name == "CustomGains")
            {
                // Same handling for byte gains; a value outside 0 to 255 makes byte.Parse throw.
                var values = reader.ReadElementContentAsString().Trim().Split(',').Select(x => byte.Parse(x.Trim())).ToArray();
                if (gain.Gains == null)
                {
                    gain.Gains = new byte[AppConsts.ChannelCount];
                }
                for (int i = 0; i < values.Length && i < gain.Gains.Length; i++)
                {
                    gain.Gains[i] = values[i];
                }
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        /// <summary>
        /// Calls handler for each descendant element of the current element, skipping the element
        /// itself. Nested elements are reached too, unless the handler consumes them with
        /// ReadElementContent or a nested subtree read. A handler that reads an element's content
        /// leaves the reader on the node after it; when that is already the next element, it is
        /// handled before the next Read, which would skip it.
        /// </summary>
        private static void ExecuteReadSubtree<T>(
            XmlReader reader,
            T arg,
            Action<XmlReader, T> handler)
        {
            // ReadSubtree confines reading to the current element. When the subtree is exhausted,
            // the outer reader is left on that element's end tag, so the caller's own loop
            // continues after it.
            reader = reader.ReadSubtree();
            var lineInfo = (IXmlLineInfo)reader;
            // The first element read is the subtree root itself, which the caller has already
            // handled.
            bool first = true;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        int line, position;
                        // Line and column from IXmlLineInfo show whether the handler moved the
                        // reader. The handler runs again while it leaves the reader on a different
                        // element, which happens when reading content lands directly on the next
                        // sibling. If the reader did not move, the loop exits and Read goes on.
                        do
                        {
                            line = lineInfo.LineNumber;
                            position = lineInfo.LinePosition;
                            handler(reader, arg);
                        }
                        while (reader.NodeType == XmlNodeType.Element && (lineInfo.LineNumber != line || lineInfo.LinePosition != position));
                    }
                }
            }
        }

        private static bool AsBoolean(string booleanString)
        {
            if (booleanString == null)
            {
                return false;
            }
            // Only true in any letter case gives true; 1, yes or null give false.
            return "true".Equals(booleanString.ToLower());
        }

        /// <summary>
        /// Has an empty body, so unknown elements are silently skipped.
        /// </summary>
        private static void LogUnkonwElement(string elementName)
        {
        }
    }
}
