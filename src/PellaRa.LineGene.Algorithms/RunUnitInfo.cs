namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// One unit of a run: a step of a stage in one cycle, or one temperature increment of a
    /// dissociation step; with the ramp from the unit before it.
    /// </summary>
    public class RunUnitInfo
    {
        public int Stage { get; internal set; }

        public int Step { get; internal set; }

        /// <summary>
        /// The cycle of the stage, or the increment of a dissociation step (0-based).
        /// </summary>
        public int Cycle { get; internal set; }

        /// <summary>
        /// Target temperature of the unit before this one (room temperature for the first).
        /// </summary>
        public double StartTemp { get; internal set; }

        public double TargetTemp { get; internal set; }

        /// <summary>
        /// Degrees per second.
        /// </summary>
        public double RampRate { get; internal set; }

        public double RampSeconds { get; internal set; }

        public int HoldingSeconds { get; internal set; }

        /// <summary>
        /// Whether the unit holds until the run is stopped.
        /// </summary>
        public bool IsInfinite
        {
            get { return HoldingSeconds == int.MaxValue; }
        }

        internal bool IsScan { get; set; }
    }
}
