/*
 * Gives one string constant per column the program knows, grouped into sample fields, report
 * settings, report and query columns, and inspection sheet columns. Each value is spelled the same
 * as its constant's name, so one constant serves both in code and as the key; changing a value
 * changes the key under which property bags hold that column and the localized name looked up for
 * it. For example, Ct is held under "Ct" and its label key is "Column.Ct".
 */
namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Names of the sample, report and query columns the program knows. A name is also the key
    /// of the value in property bags and of the localized name ("Column." + name).
    /// </summary>
    public static class KnownColumns
    {
        #region Sample
        public const string SampleId = "SampleId";
        public const string SampleName = "SampleName";
        public const string Color = "Color";
        public const string Name = "Name";
        public const string Sex = "Sex";
        public const string Age = "Age";
        public const string Department = "Department";
        public const string BedNo = "BedNo";
        public const string Doctor = "Doctor";
        #endregion

        #region Report setting
        /// <summary>
        /// These three name report-wide settings rather than per-sample values.
        /// </summary>
        public const string HospitalName = "HospitalName";
        public const string ReportName = "ReportName";
        public const string ReportDate = "ReportDate";
        #endregion

        #region Report and query
        /// <summary>
        /// Columns shared by reports and result queries.
        /// </summary>
        public const string Well = "Well";
        public const string TestItem = "TestItem";
        public const string Assay = "Assay";
        public const string Dye = "Dye";
        public const string Ct = "Ct";
        public const string CalculatedConcentration = "CalculatedConcentration";
        public const string StandardConcentration = "StandardConcentration";
        public const string ReferenceConcentration = "ReferenceConcentration";
        public const string ConcentrationUnit = "ConcentrationUnit";
        public const string ConcentrationConclusion = "ConcentrationConclusion";
        public const string AqConclusion = "AqConclusion";
        public const string Fluorescence = "Fluorescence";
        public const string FileName = "FileName";
        public const string SamplingTime = "SamplingTime";
        public const string Genotype = "Genotype";
        #endregion

        #region Inspection sheet table
        /// <summary>
        /// Columns of the inspection sheet table; several come in pairs whose second name adds Txt
        /// to the first.
        /// </summary>
        public const string AqTestResult = "AqTestResult";
        public const string AqCtResult = "AqCtResult";
        public const string AqReferenceValue = "AqReferenceValue";
        public const string AqReferenceCtValue = "AqReferenceCtValue";
        public const string MeltResult = "MeltResult";
        public const string MeltResultTxt = "MeltResultTxt";
        public const string MeltReference = "MeltReference";
        public const string MeltReferenceTxt = "MeltReferenceTxt";
        public const string MeltConclusion = "MeltConclusion";
        public const string QualityReference = "QualityReference";
        public const string QualityReferenceTxt = "QualityReferenceTxt";
        public const string QualityResult = "QualityResult";
        public const string QualityResultTxt = "QualityResultTxt";
        #endregion
    }
}
