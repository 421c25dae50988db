using System.Collections.Generic;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// The LED drive currents of the instrument in mA, one per channel.
    /// </summary>
    public class CurrentCollection : List<int>
    {
    }
}
