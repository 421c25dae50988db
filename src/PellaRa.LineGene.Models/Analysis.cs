using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The analysis part of an experiment: its setting, its results and the analysed
    /// amplification curves.
    /// </summary>
    [Serializable]
    public class Analysis : ISerializable
    {
        private const int schema = 1;

        public Analysis()
        {
            Result = new AnalysisResult();
            CtData = new CtData();
        }

        /// <summary>
        /// The setting; null until one is made for the experiment.
        /// </summary>
        public AnalysisSetting Setting { get; set; }

        /// <summary>
        /// The results; null when they were dropped (e.g. in a template).
        /// </summary>
        public AnalysisResult Result { get; set; }

        /// <summary>
        /// The analysed amplification curves; null when dropped.
        /// </summary>
        public CtData CtData { get; set; }

        /// <summary>
        /// Whether the results are out of date and the experiment must be analysed again.
        /// </summary>
        public bool IsNeedAnalyzeAgain { get; set; }

        /// <summary>
        /// The quality control setting of the experiment; null until one is chosen.
        /// </summary>
        public QcSetting QcSetting { get; set; }

        #region Serialize
        protected Analysis(SerializationInfo info, StreamingContext context)
        {
            Setting = (AnalysisSetting)info.GetValue("Setting", typeof(AnalysisSetting));
            Result = (AnalysisResult)info.GetValue("Result", typeof(AnalysisResult));
            CtData = (CtData)info.GetValue("CtData", typeof(CtData));
            IsNeedAnalyzeAgain = info.GetBoolean("IsNeedAnalyzeAgain");
            QcSetting = (QcSetting)info.GetValue("QcSetting", typeof(QcSetting));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Setting", Setting);
            info.AddValue("Result", Result);
            info.AddValue("CtData", CtData);
            info.AddValue("IsNeedAnalyzeAgain", IsNeedAnalyzeAgain);
            info.AddValue("QcSetting", QcSetting);
        }
        #endregion
    }

    /// <summary>
    /// Analysed amplification curves (one value per sampled cycle) by channel and well.
    /// </summary>
    [Serializable]
    public class CtData : ISerializable
    {
        private const int schema = 1;

        private double[][][] _intensities = new double[0][][];

        public CtData()
        {
        }

        /// <summary>
        /// The curve of a well in a 0-based channel, or null when there is none.
        /// </summary>
        public double[] GetIntensities(int channelIndex, int wellIndex)
        {
            if (channelIndex < 0 || channelIndex >= _intensities.Length)
            {
                return null;
            }
            var wells = _intensities[channelIndex];
            if (wells == null || wellIndex < 0 || wellIndex >= wells.Length)
            {
                return null;
            }
            return wells[wellIndex];
        }

        /// <summary>
        /// Sets the curve of a well in a 0-based channel.
        /// </summary>
        public void SetIntensities(int channelIndex, int wellIndex, double[] intensities)
        {
            if (channelIndex >= _intensities.Length)
            {
                Array.Resize(ref _intensities, channelIndex + 1);
            }
            var wells = _intensities[channelIndex] ?? new double[0][];
            if (wellIndex >= wells.Length)
            {
                Array.Resize(ref wells, wellIndex + 1);
            }
            wells[wellIndex] = intensities;
            _intensities[channelIndex] = wells;
        }

        #region Serialize
        protected CtData(SerializationInfo info, StreamingContext context)
        {
            _intensities = (double[][][])info.GetValue("Intensities", typeof(double[][][]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Intensities", _intensities);
        }
        #endregion
    }
}
