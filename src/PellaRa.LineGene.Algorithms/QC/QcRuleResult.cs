namespace PellaRa.LineGene.Algorithms.QC
{
    /// <summary>
    /// The outcome of a rule on one thing it checks (a well, a replicate group, a standard
    /// curve): the value checked and whether it passed.
    /// </summary>
    public class QcRuleResult
    {
        public QcRule Rule { get; internal set; }

        /// <summary>
        /// What was checked: a well name, "sample/detector" or a detector name.
        /// </summary>
        public string Target { get; internal set; }

        public double Value { get; internal set; }

        public bool IsPassed { get; internal set; }
    }
}
