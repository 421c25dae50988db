namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// How the channel gains of a run are chosen. Default, Custom and TemplateGain are stored with
    /// an experiment; AUTO and FIX are the gain modes sent to the instrument.
    /// </summary>
    public enum GainType
    {
        /// <summary>
        /// The template or reference gains, else the default gain.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Fixed gains set by the experiment.
        /// </summary>
        Custom = 1,

        /// <summary>
        /// The gains of a reference gain measurement.
        /// </summary>
        TemplateGain = 2,

        /// <summary>
        /// The instrument adjusts the gains itself.
        /// </summary>
        AUTO = 3,

        /// <summary>
        /// The instrument keeps the gains it is sent.
        /// </summary>
        FIX = 4,
    }
}
