namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The sensor a real temperature is read from.
    /// </summary>
    public enum TempSensor
    {
        /// <summary>
        /// The sample temperature.
        /// </summary>
        Sample = 0,
    }
}
