using System;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One query condition: column Name, SQL Operator ("=", "like", ">" ...) and Value (a string,
    /// int, double or DateTime; a DateTime compares by day).
    /// </summary>
    [Serializable]
    public class QueryCond
    {
        public QueryCond()
        {
        }

        public string Name { get; set; }

        public string Operator { get; set; }

        public object Value { get; set; }
    }
}
