using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// What one detector does in a well: the tasks of its assays there. The detector is taken
    /// from the first assay added. TaskType and KnownConcentration are those of the first assay
    /// task.
    /// </summary>
    [Serializable]
    public class DetectorTask : ISerializable
    {
        private const int schema = 1;

        private AssayTaskCollection _assayTasks = new AssayTaskCollection();

        public DetectorTask()
        {
        }

        /// <summary>
        /// Settable so that copied tasks can be linked to the experiment's own detectors.
        /// </summary>
        public Detector Detector { get; set; }

        public string DetectorName
        {
            get { return Detector != null ? Detector.Name : null; }
        }

        public AssayTaskCollection AssayTasks
        {
            get { return _assayTasks; }
        }

        /// <summary>
        /// The assays of the assay tasks, in task order.
        /// </summary>
        public IList<Assay> Assays
        {
            get { return _assayTasks.Select(x => x.Assay).ToArray(); }
        }

        public AssayTaskType TaskType
        {
            get { return _assayTasks.Count > 0 ? _assayTasks[0].TaskType : AssayTaskType.Unknown; }
        }

        public double KnownConcentration
        {
            get { return _assayTasks.Count > 0 ? _assayTasks[0].KnownConcentration : 0; }
        }

        public AssayTask AddAssayTask(Assay assay, AssayTaskType taskType)
        {
            return AddAssayTask(assay, taskType, 0);
        }

        public AssayTask AddAssayTask(Assay assay, AssayTaskType taskType, double knownConcentration)
        {
            if (Detector == null)
            {
                Detector = assay.Detector;
            }
            var task = new AssayTask(assay, taskType, knownConcentration);
            _assayTasks.Add(task);
            return task;
        }

        /// <summary>
        /// The copy uses the same detector and assay objects.
        /// </summary>
        public DetectorTask DeepClone()
        {
            var clone = new DetectorTask() { Detector = this.Detector };
            foreach (var task in _assayTasks)
            {
                clone._assayTasks.Add(task.DeepClone());
            }
            return clone;
        }

        public bool AreEqual(DetectorTask other)
        {
            return other != null
                && DetectorName == other.DetectorName
                && _assayTasks.Count == other._assayTasks.Count
                && _assayTasks.Zip(other._assayTasks, (x, y) => x.AreEqual(y)).All(x => x);
        }

        #region Serialize
        protected DetectorTask(SerializationInfo info, StreamingContext context)
        {
            Detector = (Detector)info.GetValue("Detector", typeof(Detector));
            _assayTasks = (AssayTaskCollection)info.GetValue("AssayTasks", typeof(AssayTaskCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Detector", Detector);
            info.AddValue("AssayTasks", _assayTasks);
        }
        #endregion
    }

    /// <summary>
    /// The detector tasks of one well.
    /// </summary>
    [Serializable]
    public class DetectorTaskCollection : SetupCollection<DetectorTask>
    {
        public DetectorTaskCollection()
        {
        }

        /// <summary>
        /// Adds the assay task to the detector task of the assay's detector, creating that
        /// detector task when the well has none yet.
        /// </summary>
        public AssayTask AddAssayTask(Assay assay, AssayTaskType taskType, double knownConcentration)
        {
            var detectorTask = this.FirstOrDefault(x => x.Detector == assay.Detector);
            if (detectorTask == null)
            {
                detectorTask = new DetectorTask();
                Add(detectorTask);
            }
            return detectorTask.AddAssayTask(assay, taskType, knownConcentration);
        }

        /// <summary>
        /// The first task of the assay in these detector tasks, or null.
        /// </summary>
        public AssayTask FindAssayTask(Assay assay)
        {
            return this.SelectMany(x => x.AssayTasks).FirstOrDefault(x => x.Assay == assay);
        }

        #region Serialize
        protected DetectorTaskCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
