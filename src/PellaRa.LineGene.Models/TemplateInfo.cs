using System;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One row of the Template table: a template file with its category.
    /// </summary>
    [Serializable]
    public class TemplateInfo
    {
        public TemplateInfo()
        {
        }

        public int TemplateID { get; set; }

        public string TemplateCategory { get; set; }

        public string TemplateName { get; set; }

        public string TemplateFullPath { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// Well count of the plate; 0 when not recorded.
        /// </summary>
        public int PlateType { get; set; }
    }
}
