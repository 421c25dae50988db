using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A well of the plate: its sample and the tasks of the detectors run in it. An omitted well
    /// is left out of the analysis.
    /// </summary>
    [Serializable]
    public class Well : ISerializable
    {
        private const int schema = 1;

        private DetectorTaskCollection _tasks = new DetectorTaskCollection();

        public Well(short wellIndex)
        {
            WellIndex = wellIndex;
        }

        public short WellIndex { get; private set; }

        /// <summary>
        /// Row letter and column number, e.g. "A1"; set by the plate.
        /// </summary>
        public string Name { get; internal set; }

        public string SampleId { get; set; }

        public bool Omit { get; set; }

        public DetectorTaskCollection Tasks
        {
            get { return _tasks; }
        }

        public bool IsOmitted()
        {
            return Omit;
        }

        /// <summary>
        /// The assay tasks of all detector tasks that match.
        /// </summary>
        public IEnumerable<AssayTask> FindAssayTasks(Func<AssayTask, bool> predicate)
        {
            return _tasks.SelectMany(x => x.AssayTasks).Where(predicate);
        }

        /// <summary>
        /// The tasks are copied; they keep their detector and assay objects.
        /// </summary>
        public Well DeepClone()
        {
            var clone = new Well(WellIndex) { Name = this.Name, SampleId = this.SampleId, Omit = this.Omit };
            foreach (var task in _tasks)
            {
                clone._tasks.Add(task.DeepClone());
            }
            return clone;
        }

        public bool AreEqual(Well other)
        {
            return other != null
                && WellIndex == other.WellIndex
                && Name == other.Name
                && SampleId == other.SampleId
                && Omit == other.Omit
                && _tasks.Count == other._tasks.Count
                && _tasks.Zip(other._tasks, (x, y) => x.AreEqual(y)).All(x => x);
        }

        #region Serialize
        protected Well(SerializationInfo info, StreamingContext context)
        {
            WellIndex = info.GetInt16("WellIndex");
            Name = info.GetString("Name");
            SampleId = info.GetString("SampleId");
            Omit = info.GetBoolean("Omit");
            _tasks = (DetectorTaskCollection)info.GetValue("Tasks", typeof(DetectorTaskCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellIndex", WellIndex);
            info.AddValue("Name", Name);
            info.AddValue("SampleId", SampleId);
            info.AddValue("Omit", Omit);
            info.AddValue("Tasks", _tasks);
        }
        #endregion
    }
}
