using System.Collections.Generic;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// The splitting proportion coefficients of the instrument, one per channel: the ratio k it
    /// reports with readings taken at a higher amplifier gear.
    /// </summary>
    public class ProportionCollection : List<double>
    {
    }
}
