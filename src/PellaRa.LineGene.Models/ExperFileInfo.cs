using System;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One row of the Experiment table of the data query database: an experiment file and its
    /// summary. Deleted rows are hidden, not removed.
    /// </summary>
    [Serializable]
    public class ExperFileInfo
    {
        public ExperFileInfo()
        {
        }

        public int ExperID { get; set; }

        public string ExperType { get; set; }

        public string ExperName { get; set; }

        public string ExperFullPath { get; set; }

        public string Notes { get; set; }

        public string SerialNo { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Purpose { get; set; }

        public bool Deleted { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// Well count of the plate (96, 48, 16 or 1).
        /// </summary>
        public int PlateType { get; set; }
    }
}
