namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The run state of an experiment; it is stored in experiment and template files.
    /// </summary>
    public enum RunStatus
    {
        /// <summary>
        /// Not run yet.
        /// </summary>
        Unknown = 0,

        Running = 1,

        /// <summary>
        /// The run is over.
        /// </summary>
        Stopped = 2,

        /// <summary>
        /// The run is over but the data are not analyzed yet.
        /// </summary>
        Replaying = 3,
    }
}
