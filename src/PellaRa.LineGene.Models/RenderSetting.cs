using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// How an assay or a sample is drawn: its colour. A new setting is transparent (no colour
    /// chosen yet).
    /// </summary>
    [Serializable]
    public class RenderSetting : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// When set, AreEqual asks it instead of comparing the colours; null restores the colour
        /// comparison.
        /// </summary>
        public static Func<RenderSetting, RenderSetting, bool> EqualsComparer { get; set; }

        public Color BackColor { get; set; }

        public RenderSetting()
        {
            BackColor = Color.Transparent;
        }

        public RenderSetting DeepClone()
        {
            return new RenderSetting() { BackColor = this.BackColor };
        }

        public bool AreEqual(RenderSetting other)
        {
            if (other == null)
            {
                return false;
            }
            var comparer = EqualsComparer;
            if (comparer != null)
            {
                return comparer(this, other);
            }
            return BackColor.ToArgb() == other.BackColor.ToArgb();
        }

        #region Serialize
        /// <summary>
        /// A named colour is kept by name, so Transparent reads back as Transparent.
        /// </summary>
        protected RenderSetting(SerializationInfo info, StreamingContext context)
        {
            var name = info.GetString("BackColorName");
            BackColor = name != null ? Color.FromName(name) : Color.FromArgb(info.GetInt32("BackColorArgb"));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("BackColorName", BackColor.IsNamedColor ? BackColor.Name : null);
            info.AddValue("BackColorArgb", BackColor.ToArgb());
        }
        #endregion
    }
}
