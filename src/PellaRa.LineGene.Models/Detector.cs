using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A target (detector) with its assays. Adding an assay to Assays makes this detector the
    /// assay's Detector.
    /// </summary>
    [Serializable]
    public class Detector : ISerializable
    {
        private const int schema = 1;

        private AssayCollection _assays;

        public Detector()
        {
            _assays = new AssayCollection(this);
        }

        public string Name { get; set; }

        public AssayCollection Assays
        {
            get { return _assays; }
        }

        /// <summary>
        /// The detector is an endogenous control (reference gene) of relative quantification.
        /// </summary>
        public bool IsEndogenousControl { get; set; }

        /// <summary>
        /// All assays run in the same tube.
        /// </summary>
        public bool IsSameTube { get; set; }

        /// <summary>
        /// How the tubes of the detector are laid out on the plate, e.g. "Horizontal".
        /// </summary>
        public string TubeArrangement { get; set; }

        /// <summary>
        /// The assays are copied too; they keep their dye objects.
        /// </summary>
        public Detector DeepClone()
        {
            var clone = new Detector()
            {
                Name = this.Name,
                IsEndogenousControl = this.IsEndogenousControl,
                IsSameTube = this.IsSameTube,
                TubeArrangement = this.TubeArrangement,
            };
            foreach (var assay in _assays)
            {
                clone._assays.Add(assay.DeepClone());
            }
            return clone;
        }

        #region Serialize
        protected Detector(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString("Name");
            IsEndogenousControl = info.GetBoolean("IsEndogenousControl");
            IsSameTube = info.GetBoolean("IsSameTube");
            TubeArrangement = info.GetString("TubeArrangement");
            _assays = (AssayCollection)info.GetValue("Assays", typeof(AssayCollection));
            _assays.Owner = this;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Name", Name);
            info.AddValue("IsEndogenousControl", IsEndogenousControl);
            info.AddValue("IsSameTube", IsSameTube);
            info.AddValue("TubeArrangement", TubeArrangement);
            info.AddValue("Assays", _assays);
        }
        #endregion
    }

    /// <summary>
    /// The assays of one detector. An assay put in becomes the owner's assay; an assay taken out
    /// keeps its Detector, so tasks that use it still find their detector.
    /// </summary>
    [Serializable]
    public class AssayCollection : SetupCollection<Assay>
    {
        internal AssayCollection(Detector owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Not stored: the detector sets it when it is read.
        /// </summary>
        internal Detector Owner { get; set; }

        protected override void InsertItem(int index, Assay item)
        {
            base.InsertItem(index, item);
            SetOwner(item);
        }

        protected override void SetItem(int index, Assay item)
        {
            base.SetItem(index, item);
            SetOwner(item);
        }

        private void SetOwner(Assay item)
        {
            if (item != null && Owner != null)
            {
                item.Detector = Owner;
            }
        }

        #region Serialize
        protected AssayCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
