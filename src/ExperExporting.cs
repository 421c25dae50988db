/*
 * Defines the flag sets that choose which parts of an experiment are exported or saved into a
 * template, and the well ordering used in exports.
 */
using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Backed by long because the highest flags use bits 32 to 44, beyond a 32-bit int; gaps are
    /// left between the groups of bits. Items combine with '|', for example Detector | Sample = 3.
    /// </summary>
    [Flags]
    public enum ExperExportItems : long
    {
        None = 0,
        Detector = 1L << 0,
        Sample = 1L << 1,
        Plate = 1L << 2,
        RunProgram = 1L << 3,
        QuanRawData = 1L << 4,
        MeltRawData = 1L << 5,
        QuanResult = 1L << 12,
        SnpResult = 1L << 13,
        RelativeResult = 1L << 14,
        MeltResult = 1L << 20,
        MeltDetailResult = 1L << 21,

        HRMRaw = 1L << 28,
        HRMAligned = 1L << 29,
        HRMDifference = 1L << 30,

        EndPointResults = 1L << 32,
        MeltAmpResults = 1L << 33,
        MeltDerResults = 1L << 34,
        MeltPeakResults = 1L << 35,
        MeltPlateResults = 1L << 36,
        MeltSummary = 1L << 37,
        QuanAmpResults = 1L << 38,
        QuanCtResults = 1L << 39,
        QuantPlateResults = 1L << 40,
        QuanSummary = 1L << 41,
        AllelicDisResults = 1L << 42,
        GeneExpressionResults = 1L << 43,

        QuanAmpData = 1L << 44,
    }

    public enum ExperExportWellArrangeMethod
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>
    /// Int-based flags with no zero member; Sample | Plate equals 6.
    /// </summary>
    [Flags]
    public enum ExperTemplateContents
    {
        Target = 1 << 0,
        Sample = 1 << 1,
        Plate = 1 << 2,
        Program = 1 << 3,
        Gain = 1 << 4,
        ThresholdAndBaseline = 1 << 5,
        YinAndYangParam = 1 << 6,
    }
}
