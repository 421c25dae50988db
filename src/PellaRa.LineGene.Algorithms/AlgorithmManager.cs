namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// Entry point of the algorithms: the analysis of an experiment and the run-time algorithm
    /// that turns the raw reads of a channel into intensities.
    /// </summary>
    public static class AlgorithmManager
    {
        /// <summary>
        /// Name of the Ct algorithm a new analysis setting uses.
        /// </summary>
        public const string DefaultCtAlgorithmName = Cq.CtAlgorithm.Name;

        private static readonly AnalysisAlgorithms _analysis = new AnalysisAlgorithms();
        private static readonly RunAlgorithm _runAlgorithm = new RunAlgorithm();

        public static AnalysisAlgorithms Analysis
        {
            get { return _analysis; }
        }

        public static RunAlgorithm RunAlgorithm
        {
            get { return _runAlgorithm; }
        }
    }
}
