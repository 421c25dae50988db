/*
 * Serializable model of a study and of the part of each member experiment it keeps. A
 * GeneStudyExperiment is built from the result of the experiment's DeepClone, so the study holds
 * the clone's objects and not the caller's. Both classes implement ISerializable: a protected
 * constructor reads back, by name, the same values that GetObjectData writes. A "schema" number is
 * written but never read back. MergedExperiment is neither written nor read, so it is null after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A gene expression study: relative experiments analyzed together.
    /// </summary>
    [Serializable]
    public class GeneStudyInfo : ISerializable
    {
        /// <summary>
        /// Written under the key "schema"; neither deserialization constructor reads it.
        /// </summary>
        private const int schema = 1;

        /// <summary>
        /// Properties and Experiments start as empty containers and have private setters, so
        /// callers change their contents rather than replacing them.
        /// </summary>
        public GeneStudyInfo()
        {
            Properties = new StringProperties();
            Experiments = new List<GeneStudyExperiment>();
        }

        #region Properties
        public string StudyName { get; set; }

        /// <summary>
        /// Named extras, such as SaveTime.
        /// </summary>
        public StringProperties Properties { get; private set; }

        public List<GeneStudyExperiment> Experiments { get; private set; }

        /// <summary>
        /// The relative quantification setting of the study, or null.
        /// </summary>
        public RqAnalysisSetting RqSetting { get; set; }

        /// <summary>
        /// The result of the study's analysis, or null.
        /// </summary>
        public RqResult RqResult { get; set; }

        /// <summary>
        /// The experiments merged into one; rebuilt from Experiments, not saved.
        /// </summary>
        public MergedStudyExperiment MergedExperiment { get; set; }
        #endregion

        #region Serialize
        /// <summary>
        /// Each GetValue or GetString looks its value up by name and throws a
        /// SerializationException if the name is absent, so a stream missing any of these five
        /// names cannot be loaded.
        /// </summary>
        protected GeneStudyInfo(SerializationInfo info, StreamingContext context)
        {
            StudyName = info.GetString("StudyName");
            Properties = (StringProperties)info.GetValue("Properties", typeof(StringProperties));
            Experiments = (List<GeneStudyExperiment>)info.GetValue("Experiments", typeof(List<GeneStudyExperiment>));
            RqSetting = (RqAnalysisSetting)info.GetValue("RqSetting", typeof(RqAnalysisSetting));
            RqResult = (RqResult)info.GetValue("RqResult", typeof(RqResult));
        }

        /// <summary>
        /// Writes the schema and five values; MergedExperiment is not written.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("StudyName", StudyName);
            info.AddValue("Properties", Properties);
            info.AddValue("Experiments", Experiments);
            info.AddValue("RqSetting", RqSetting);
            info.AddValue("RqResult", RqResult);
        }
        #endregion
    }

    /// <summary>
    /// What a study keeps of one of its experiments: a copy of the setup, program, Ct results and
    /// settings, and the file it came from.
    /// </summary>
    [Serializable]
    public class GeneStudyExperiment : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// Takes a copy of an analyzed relative experiment loaded from filePath.
        /// </summary>
        public GeneStudyExperiment(string filePath, Experiment exper)
        {
            // Every value below is read from the clone, not from exper. The clone must already
            // have its Plate, RunInfo, Analysis.Result and Analysis.Setting, because none of these
            // chained reads checks for null.
            var copy = exper.DeepClone();
            FilePath = filePath;
            // ToList gives the four collections new List instances; WcResults, Program, CtSetting
            // and RqSetting are the clone's own objects.
            Dyes = copy.Dye_Collection.ToList();
            Detectors = copy.Detector_Collection.ToList();
            Samples = copy.Sample_Collection.ToList();
            Wells = copy.Plate.Wells.ToList();
            WcResults = copy.Analysis.Result.WcResults;
            Program = copy.RunInfo.Program;
            CtSetting = copy.Analysis.Setting.CtSetting;
            RqSetting = copy.Analysis.Setting.RqSetting;
        }

        #region Properties
        public string FilePath { get; private set; }

        public List<Dye> Dyes { get; private set; }

        public List<Detector> Detectors { get; private set; }

        public List<Sample> Samples { get; private set; }

        public List<Well> Wells { get; private set; }

        public CtWcResultCollection WcResults { get; private set; }

        /// <summary>
        /// The program that ran.
        /// </summary>
        public RunProgram Program { get; private set; }

        public CtAnalysisSetting CtSetting { get; private set; }

        public RqAnalysisSetting RqSetting { get; private set; }
        #endregion

        #region Serialize
        /// <summary>
        /// Reads the same nine names that GetObjectData writes and ignores "schema"; renaming a key
        /// on only one side breaks loading of saved studies.
        /// </summary>
        protected GeneStudyExperiment(SerializationInfo info, StreamingContext context)
        {
            FilePath = info.GetString("FilePath");
            Dyes = (List<Dye>)info.GetValue("Dyes", typeof(List<Dye>));
            Detectors = (List<Detector>)info.GetValue("Detectors", typeof(List<Detector>));
            Samples = (List<Sample>)info.GetValue("Samples", typeof(List<Sample>));
            Wells = (List<Well>)info.GetValue("Wells", typeof(List<Well>));
            WcResults = (CtWcResultCollection)info.GetValue("WcResults", typeof(CtWcResultCollection));
            Program = (RunProgram)info.GetValue("Program", typeof(RunProgram));
            CtSetting = (CtAnalysisSetting)info.GetValue("CtSetting", typeof(CtAnalysisSetting));
            RqSetting = (RqAnalysisSetting)info.GetValue("RqSetting", typeof(RqAnalysisSetting));
        }

        /// <summary>
        /// Dyes, Detectors, Samples and Wells are written as List instances, which is the type the
        /// constructor above casts them back to.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("FilePath", FilePath);
            info.AddValue("Dyes", Dyes);
            info.AddValue("Detectors", Detectors);
            info.AddValue("Samples", Samples);
            info.AddValue("Wells", Wells);
            info.AddValue("WcResults", WcResults);
            info.AddValue("Program", Program);
            info.AddValue("CtSetting", CtSetting);
            info.AddValue("RqSetting", RqSetting);
        }
        #endregion
    }
}
