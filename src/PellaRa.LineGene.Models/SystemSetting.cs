using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The settings of an installation, read from default.conf beside the program.
    /// </summary>
    [Serializable]
    public class SystemSetting : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// The settings written when default.conf is missing.
        /// </summary>
        public SystemSetting()
        {
            Channel = new ChannelSetting() { ValidChannelCount = 4 };
            Properties = new StringProperties();
            Properties.Set("MaintenancePassword", "maintenance");
            Properties.Set("LisInterfaceEnabled", false.ToString());
        }

        public ChannelSetting Channel { get; private set; }

        public StringProperties Properties { get; private set; }

        #region Serialize
        protected SystemSetting(SerializationInfo info, StreamingContext context)
        {
            Channel = (ChannelSetting)info.GetValue("Channel", typeof(ChannelSetting));
            Properties = (StringProperties)info.GetValue("Properties", typeof(StringProperties));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Channel", Channel);
            info.AddValue("Properties", Properties);
        }
        #endregion
    }

    /// <summary>
    /// The channel settings of an installation.
    /// </summary>
    [Serializable]
    public class ChannelSetting
    {
        /// <summary>
        /// How many fluorescence channels the instruments have.
        /// </summary>
        public byte ValidChannelCount { get; set; }
    }
}
