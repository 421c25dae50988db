/*
 * Links a report template file name pattern to the names of the kits it covers.
 */
using System.Collections.Generic;

namespace PellaRa.LineGene.Services.CustomReport201604
{
    public class CrTemplate
    {
        public string FileName { get; set; }

        public List<string> KitNames { get; set; }
    }
}
