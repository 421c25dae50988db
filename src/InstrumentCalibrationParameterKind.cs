/*
 * Names four calibration parameter kinds; each has a matching per-serial-number file accessor in
 * IConfigFile.
 */
namespace PellaRa.LineGene.Services
{
    public enum InstrumentCalibrationParameterKind
    {
        Baseline,
        ReferenceGain,
        Crosstalk,
        FlrProportion
    }
}
