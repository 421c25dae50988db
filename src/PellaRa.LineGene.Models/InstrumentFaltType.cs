namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A fault the instrument reports during a run; the values are the instrument's fault codes.
    /// </summary>
    public enum InstrumentFaltType
    {
        None = 0,

        EMERGENCY_STOP = 1,

        HEAD_COVER_OPENED = 2,

        INCORRECT_GEAR = 3,

        INCORRECT_TAPEPOSITION = 4,

        LAST_SCAN_TIMEOUT = 5,

        NO_GEAR_FOUND = 6,

        PREV_SESSION_NOT_COMPLETE = 7,
    }
}
