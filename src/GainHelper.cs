/*
 * Supplies per-channel gain bytes, filling any gaps with AppConsts.DefaultGain.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
	public static class GainHelper
	{
		/// <summary>
		/// 默认增益值
		/// </summary>
		/// <returns></returns>
		public static byte[] GetDefaultCustomGains()
		{
			return new byte[]
			{
				AppConsts.DefaultGain,
				AppConsts.DefaultGain,
				AppConsts.DefaultGain,
				AppConsts.DefaultGain,
				AppConsts.DefaultGain,
				AppConsts.DefaultGain,
				AppConsts.DefaultGain,
				AppConsts.DefaultGain
			};
		}

		/// <summary>
		/// 获取校正品增益值
		/// </summary>
		public static byte[] GetReferenceGains(Experiment exper, string serialNo)
		{
			IEnumerable<string> errorMsgDetails;
			var gains = ReferenceGainHelper.GetReferenceGains(exper, serialNo, out errorMsgDetails);
			// A null or empty lookup becomes a zero array sized by GetValidChannelCount, which the
			// loop below fills entirely with defaults. errorMsgDetails is not used.
			if (gains == null || gains.Length == 0)
			{
				gains = new byte[exper.GetValidChannelCount()];
			}
			for (int i = 0; i < gains.Length; i++)
			{
				// Only zero entries are replaced: [0, 30, 0] becomes [DefaultGain, 30,
				// DefaultGain].
				if (gains[i] == 0)
				{
					gains[i] = AppConsts.DefaultGain;
				}
			}
			return gains;
		}
	}
}
