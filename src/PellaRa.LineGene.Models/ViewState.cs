/*
 * Keeps an experiment's view settings in one StringProperties bag. It serializes that bag under
 * "Settings" with a schema number, and the deserializing constructor reads back only the bag.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The display settings of an experiment's views, saved with the experiment.
    /// </summary>
    [Serializable]
    public class ViewState : ISerializable
    {
        private const int schema = 1;

        public ViewState()
        {
            // Starts with an empty bag, so Settings is never null after plain construction.
            Settings = new StringProperties();
        }

        public StringProperties Settings { get; private set; }

        #region Serialize
        protected ViewState(SerializationInfo info, StreamingContext context)
        {
            Settings = (StringProperties)info.GetValue("Settings", typeof(StringProperties));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Settings", Settings);
        }
        #endregion
    }
}
