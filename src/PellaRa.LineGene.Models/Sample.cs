/*
 * Keeps one sample as a bag of text values keyed by column name, plus a render setting. The Color
 * column goes to the render setting's background colour instead of the bag. Get and Set are the
 * column-level entry points, and SampleId and SampleName read fixed keys from the same bag.
 * DeepClone and serialization both handle exactly those two parts. SampleCollection takes its
 * frozen-collection and saving rules from SetupCollection.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A sample: its column values by column name (the sample ID among them) and its colour. The
    /// Color column reads and writes the colour as text.
    /// </summary>
    [Serializable]
    public class Sample : ISerializable
    {
        private const int schema = 1;

        private StringProperties _properties = new StringProperties();

        private RenderSetting _renderSetting = new RenderSetting();

        public Sample(string sampleId)
        {
            // The ID is the only value set at construction. SampleId has no setter, so changing
            // the ID goes through Set or Properties with the same column key.
            _properties.Set(KnownColumns.SampleId, sampleId);
        }

        public string SampleId
        {
            get { return _properties.Get(KnownColumns.SampleId); }
        }

        public string SampleName
        {
            get { return _properties.Get(KnownColumns.SampleName); }
        }

        public StringProperties Properties
        {
            get { return _properties; }
        }

        public RenderSetting RenderSetting
        {
            get { return _renderSetting; }
        }

        public string Get(string columnName)
        {
            // The colour lives in the render setting, not in the bag. Get returns it in
            // ColorTranslator's HTML text form, so text given to Set may come back spelled
            // differently.
            if (columnName == KnownColumns.Color)
            {
                return ColorTranslator.ToHtml(_renderSetting.BackColor);
            }
            return _properties.Get(columnName);
        }

        public void Set(string columnName, string value)
        {
            if (columnName == KnownColumns.Color)
            {
                // A null or empty value becomes Transparent without reaching FromHtml. Other text
                // is parsed as an HTML colour such as "#FF0000".
                _renderSetting.BackColor = string.IsNullOrEmpty(value) ? Color.Transparent : ColorTranslator.FromHtml(value);
                return;
            }
            _properties.Set(columnName, value);
        }

        public Sample DeepClone()
        {
            var clone = (Sample)MemberwiseClone();
            // Both parts are replaced, so the clone and the original share neither the value bag
            // nor the colour setting.
            clone._properties = _properties.DeepClone();
            clone._renderSetting = _renderSetting.DeepClone();
            return clone;
        }

        #region Serialize
        protected Sample(SerializationInfo info, StreamingContext context)
        {
            // Field initializers run before this body, so the empty defaults are created first and
            // then replaced by the saved objects.
            _properties = (StringProperties)info.GetValue("Properties", typeof(StringProperties));
            _renderSetting = (RenderSetting)info.GetValue("RenderSetting", typeof(RenderSetting));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Properties", _properties);
            info.AddValue("RenderSetting", _renderSetting);
        }
        #endregion
    }

    /// <summary>
    /// The samples of an experiment.
    /// </summary>
    [Serializable]
    public class SampleCollection : SetupCollection<Sample>
    {
        public SampleCollection()
        {
        }

        #region Serialize
        protected SampleCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
