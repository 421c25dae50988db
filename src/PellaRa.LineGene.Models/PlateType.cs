using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The plate layout of an instrument: wells in rows (A, B, ...) of equal length, numbered row
    /// by row from 0. Two plate types are equal when their layouts are.
    /// </summary>
    [Serializable]
    public class PlateType : ISerializable
    {
        private const int schema = 1;

        /// <summary>96 wells: 8 rows of 12.</summary>
        public static readonly PlateType Pt96 = new PlateType(96, 8);

        /// <summary>48 wells: 6 rows of 8.</summary>
        public static readonly PlateType Pt48 = new PlateType(48, 6);

        /// <summary>16 wells: 2 rows of 8.</summary>
        public static readonly PlateType Pt16 = new PlateType(16, 2);

        /// <summary>A single tube.</summary>
        public static readonly PlateType Pt01 = new PlateType(1, 1);

        private PlateType(int wellCount, int rowCount)
        {
            WellCount = wellCount;
            RowCount = rowCount;
        }

        public int WellCount { get; private set; }

        public int RowCount { get; private set; }

        internal int ColumnCount
        {
            get { return WellCount / RowCount; }
        }

        public bool AreEqual(PlateType other)
        {
            return other != null && WellCount == other.WellCount && RowCount == other.RowCount;
        }

        #region Serialize
        protected PlateType(SerializationInfo info, StreamingContext context)
        {
            WellCount = info.GetInt32("WellCount");
            RowCount = info.GetInt32("RowCount");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellCount", WellCount);
            info.AddValue("RowCount", RowCount);
        }
        #endregion
    }
}
