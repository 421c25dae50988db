using System;
using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// An experiment or template query: all conditions must hold; isDeleted selects the hidden
    /// rows instead of the visible ones.
    /// </summary>
    [Serializable]
    public class UpperExperQueryCond
    {
        public UpperExperQueryCond()
        {
            queryConds = new List<QueryCond>();
        }

        public List<QueryCond> queryConds { get; set; }

        public bool isDeleted { get; set; }
    }
}
