namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Relative quantification method. Stored in RqAnalysisSetting.
    /// </summary>
    public enum RqAnalysisAlgorithm
    {
        /// <summary>Delta-delta-Ct.</summary>
        DDCT = 0,

        /// <summary>Quantities from standard curves, normalized to the endogenous controls.</summary>
        StandardCurve = 1,
    }

    /// <summary>
    /// Which data a SNP detector plots and exports. Stored in SnpDetectorAnalysisSetting.
    /// </summary>
    public enum SnpAnalysisDataKind
    {
        /// <summary>Ct values of the two alleles.</summary>
        FamFluorescence = 0,

        /// <summary>Fluorescence of the two alleles at the chosen cycle.</summary>
        WdCT = 1,

        /// <summary>Base data: a SNP template keeps its raw data.</summary>
        Base = 2,
    }

    /// <summary>
    /// SNP genotype of a well. The names are i18n keys.
    /// </summary>
    public enum SnpGenotype
    {
        /// <summary>Not determined.</summary>
        ND = 0,

        /// <summary>Homozygote of the first allele.</summary>
        First = 1,

        /// <summary>Homozygote of the second allele.</summary>
        Second = 2,

        /// <summary>Heterozygote.</summary>
        Both = 3,
    }

    /// <summary>
    /// What a negative judgement is made on. Stored in the default setting file and on assays.
    /// </summary>
    public enum NegativeJudgementTargets
    {
        /// <summary>No rule of its own: follows the default setting.</summary>
        None = 0,

        Ct = 1,

        Concentration = 2,

        /// <summary>The built-in default for all targets.</summary>
        All = 3,
    }
}
