using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Sets up the optics of a run. Request: gain mode (GainType value, AUTO or FIX), plate code,
    /// mask of the channels to scan (bit i = channel i), gain count and one gain per channel, the
    /// highest auto-gain step.
    /// </summary>
    public class SendLightProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SendLight; } }

        public PlateType PlateType { get; set; }

        public GainSetting GainSetting { get; set; }

        /// <summary>
        /// The experiment run: its sampling channels and calibration gains are sent.
        /// </summary>
        public Experiment Experiment { get; set; }

        /// <summary>
        /// The gain mode of the instrument: AUTO or FIX.
        /// </summary>
        public GainType RealGainType { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (Experiment == null)
            {
                throw new InvalidOperationException("Experiment is not set.");
            }
            int mask = 0;
            foreach (var channel in Experiment.GetSamplingChannels())
            {
                if (channel >= 1 && channel <= AppConsts.ChannelCount)
                {
                    mask |= 1 << (channel - 1);
                }
            }
            byte[] caliGains = Experiment.Calibration != null && Experiment.Calibration.Gain != null
                ? Experiment.Calibration.Gain.Gains : null;
            var gains = new byte[AppConsts.ChannelCount];
            for (int i = 0; i < gains.Length; i++)
            {
                gains[i] = caliGains != null && i < caliGains.Length ? caliGains[i] : AppConsts.DefaultGain;
            }
            int maxGainNum = GainSetting != null ? Math.Max(0, Math.Min(byte.MaxValue, GainSetting.MaxGainNum)) : 0;

            body.Byte((int)RealGainType)
                .Byte(PlateTypeCodes.ToCode(PlateType))
                .Byte(mask)
                .Byte(gains.Length).Bytes(gains)
                .Byte(maxGainNum);
        }
    }
}
