using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The plate of an experiment: one well per position of its plate type, named "A1", "A2",
    /// ... row by row. The well list is frozen; it is unfrozen only to replace all wells.
    /// </summary>
    [Serializable]
    public class Plate : ISerializable
    {
        private const int schema = 1;

        private WellCollection _wells = new WellCollection();

        public Plate(PlateType plateType)
        {
            PlateType = plateType;
            for (int i = 0; i < plateType.WellCount; i++)
            {
                _wells.Add(new Well((short)i) { Name = GetWellName(i) });
            }
            _wells.Freeze();
        }

        public PlateType PlateType { get; private set; }

        public WellCollection Wells
        {
            get { return _wells; }
        }

        public string GetWellName(int wellIndex)
        {
            int columnCount = PlateType.ColumnCount;
            return ((char)('A' + wellIndex / columnCount)).ToString() + (wellIndex % columnCount + 1);
        }

        /// <summary>
        /// The wells of a row (0-based).
        /// </summary>
        public IEnumerable<Well> GetRowWells(int rowIndex)
        {
            int columnCount = PlateType.ColumnCount;
            return _wells.Where(x => x.WellIndex / columnCount == rowIndex).ToArray();
        }

        /// <summary>
        /// The assays that have a task in some well, each once, in well order.
        /// </summary>
        public Assay[] GetUsedAssays()
        {
            return _wells.SelectMany(x => x.Tasks).SelectMany(x => x.Assays).Where(x => x != null).Distinct().ToArray();
        }

        /// <summary>
        /// The detectors that have a task in some well, each once, in well order.
        /// </summary>
        public IEnumerable<Detector> GetUsedDetectors()
        {
            return _wells.SelectMany(x => x.Tasks).Select(x => x.Detector).Where(x => x != null).Distinct().ToArray();
        }

        /// <summary>
        /// Same plate type and equal wells (sample, omission and tasks, with the assays compared
        /// by value).
        /// </summary>
        public bool AreEqual(Plate other)
        {
            return other != null
                && PlateType.AreEqual(other.PlateType)
                && _wells.Count == other._wells.Count
                && _wells.Zip(other._wells, (x, y) => x.AreEqual(y)).All(x => x);
        }

        #region Serialize
        protected Plate(SerializationInfo info, StreamingContext context)
        {
            PlateType = (PlateType)info.GetValue("PlateType", typeof(PlateType));
            _wells = (WellCollection)info.GetValue("Wells", typeof(WellCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("PlateType", PlateType);
            info.AddValue("Wells", _wells);
        }
        #endregion
    }

    /// <summary>
    /// The wells of a plate.
    /// </summary>
    [Serializable]
    public class WellCollection : SetupCollection<Well>
    {
        public WellCollection()
        {
        }

        public void Freeze()
        {
            IsFrozen = true;
        }

        public void Unfreeze()
        {
            IsFrozen = false;
        }

        #region Serialize
        protected WellCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
