using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The steps of a run stage, in run order.
    /// </summary>
    [Serializable]
    public class RunStepCollection : ModelList<RunStep>
    {
        public RunStepCollection()
        {
        }

        /// <summary>
        /// Copies every step.
        /// </summary>
        public RunStepCollection DeepClone()
        {
            var clone = new RunStepCollection();
            foreach (var step in this)
            {
                clone.Add(step.DeepClone());
            }
            return clone;
        }

        protected RunStepCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
