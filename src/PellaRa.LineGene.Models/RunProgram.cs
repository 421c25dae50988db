using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The run program of an experiment: its stages and the hot lid and tube settings.
    /// </summary>
    [Serializable]
    public class RunProgram : ISerializable
    {
        private const int schema = 1;

        public RunProgram()
        {
            Stages = new List<RunStage>();
            IsCoverEnabled = true;
            CoverTemp = 105;
            TubeVolume = 25;
        }

        #region Properties
        public List<RunStage> Stages { get; private set; }

        /// <summary>
        /// The sample pool mode sent to the instrument (1 = clinical).
        /// </summary>
        public int RunMode { get; set; }

        /// <summary>
        /// Whether the hot lid is heated.
        /// </summary>
        public bool IsCoverEnabled { get; set; }

        /// <summary>
        /// The hot lid temperature, in degrees.
        /// </summary>
        public double CoverTemp { get; set; }

        /// <summary>
        /// The reaction volume, in microliters.
        /// </summary>
        public double TubeVolume { get; set; }

        public bool IsFastControl { get; set; }

        public bool IsTubeMode { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Copies the program with copies of its stages.
        /// </summary>
        public RunProgram DeepClone()
        {
            var clone = (RunProgram)this.MemberwiseClone();
            clone.Stages = this.Stages.Select(x => x.DeepClone()).ToList();
            return clone;
        }

        /// <summary>
        /// Takes the settings and the stages of another program.
        /// </summary>
        public void UpdateFrom(RunProgram other)
        {
            this.RunMode = other.RunMode;
            this.IsCoverEnabled = other.IsCoverEnabled;
            this.CoverTemp = other.CoverTemp;
            this.TubeVolume = other.TubeVolume;
            this.IsFastControl = other.IsFastControl;
            this.IsTubeMode = other.IsTubeMode;
            this.Stages.Clear();
            this.Stages.AddRange(other.Stages);
        }
        #endregion

        #region Serialize
        protected RunProgram(SerializationInfo info, StreamingContext context)
        {
            Stages = (List<RunStage>)info.GetValue("Stages", typeof(List<RunStage>));
            RunMode = info.GetInt32("RunMode");
            IsCoverEnabled = info.GetBoolean("IsCoverEnabled");
            CoverTemp = info.GetDouble("CoverTemp");
            TubeVolume = info.GetDouble("TubeVolume");
            IsFastControl = info.GetBoolean("IsFastControl");
            IsTubeMode = info.GetBoolean("IsTubeMode");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Stages", Stages);
            info.AddValue("RunMode", RunMode);
            info.AddValue("IsCoverEnabled", IsCoverEnabled);
            info.AddValue("CoverTemp", CoverTemp);
            info.AddValue("TubeVolume", TubeVolume);
            info.AddValue("IsFastControl", IsFastControl);
            info.AddValue("IsTubeMode", IsTubeMode);
        }
        #endregion
    }
}
