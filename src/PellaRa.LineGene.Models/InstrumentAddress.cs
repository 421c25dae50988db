using System;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Where an instrument is reached: a serial port.
    /// </summary>
    [Serializable]
    public class InstrumentAddress
    {
        private InstrumentAddress(string portName)
        {
            this.PortName = portName;
        }

        /// <summary>
        /// The serial port name, e.g. "COM3" or "/dev/ttyUSB0".
        /// </summary>
        public string PortName { get; private set; }

        public static InstrumentAddress CreateSerialAddress(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException("portName");
            }
            return new InstrumentAddress(portName);
        }

        public override string ToString()
        {
            return PortName;
        }
    }
}
