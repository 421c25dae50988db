/*
 * Reports each instrument's calibration status for display. GetSerialNos lists instrument serials
 * from the names of the config directory's subfolders, and GetConfigInfos builds four localized
 * label/value pairs for one serial. Each calibration file is checked the same way: it counts as
 * measured only when it exists, loads without an exception and carries a SerialNo property equal
 * to the requested serial. A value is either a measured or not-measured message, or a comma-joined
 * list of dye names or channels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Impl
{
	/// <summary>
	/// 仪器标定配置服务接口的内部实现（依赖于文件配置服务）。
	/// </summary>
	class InstrumentCalibrationConfigService : IInstrumentCalibrationConfigService
	{
		public string[] GetSerialNos()
		{
			var result = new List<string>();
			// Only immediate subdirectories are listed, and their names are the serial numbers;
			// files are not considered.
			var dirs = Directory.GetDirectories(AppHelper.Config.GetConfigDir());
			foreach (var dir in dirs)
			{
				var dirName = Path.GetFileName(dir);
				// Names of any other length are skipped without further checks.
				if (dirName.Length == 12)//序列号长度为12为荧光检测仪器
				{
					result.Add(dirName);
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Always returns four entries in a fixed order: baseline, reference gain, crosstalk
		/// correction, crosstalk gain; the keys are localized labels.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetConfigInfos(string serialNo)
		{
			string info = null;
			var result = new List<KeyValuePair<string, string>>();
			
			info = GetBaselineInfo(serialNo);
			result.Add(new KeyValuePair<string, string>(I18nHelper.GetMessage("Calibration.Baseline"), info));

			info = GetReferenceGainInfo(serialNo);
			result.Add(new KeyValuePair<string, string>(I18nHelper.GetMessage("Calibration.ReferenceGain"), info));

			// The crosstalk file serves both the correction entry and the gain entry. It is loaded
			// once, and isLoaded is true only if it exists, loads without throwing and its SerialNo
			// property matches, so crosstalk is non-null whenever isLoaded is true.
			var crosstalkFile = AppHelper.ConfigFile.GetCrosstalkFile(serialNo);
			CaliCrosstalk crosstalk = null;
			var isLoaded = crosstalkFile.Exists();
			if (isLoaded)
			{
				try
				{
					var crosstalkData = crosstalkFile.Load();
					isLoaded = crosstalkData.Properties.Get("SerialNo") == serialNo;
					if(isLoaded)
					{
						crosstalk = crosstalkData.Model;
					}
				}
				catch (Exception)
				{
					isLoaded = false;
				}
			}
			if (isLoaded && crosstalk.DyeCoes.Count > 0)
			{
				// Dye names are de-duplicated and sorted, so coefficients for FAM, HEX, FAM give
				// "FAM,HEX".
				info = string.Join(",", crosstalk.DyeCoes.Select(x => x.DyeName).Distinct().OrderBy(x => x));
			}
			else
			{
				info = I18nHelper.GetMessage("Calibration.NotMeasured");
			}
			result.Add(new KeyValuePair<string, string>(I18nHelper.GetMessage("Calibration.CrosstalkCorrection"), info));

			if (isLoaded && crosstalk.Gains.Count > 0)
			{
				// Channels are zero-based and shown as one-based F labels, so channels 2, 0, 0
				// become "F1,F3".
				info = string.Join(",", crosstalk.Gains.OrderBy(x => x.Channel).Select(x => string.Format("F{0}", x.Channel + 1)).Distinct());
			}
			else
			{
				info = I18nHelper.GetMessage("Calibration.NotMeasured");
			}
			result.Add(new KeyValuePair<string, string>(I18nHelper.GetMessage("Calibration.CrosstalkGain"), info));

			return result;
		}

		private static string GetBaselineInfo(string serialNo)
		{
			var baselineFile = AppHelper.ConfigFile.GetBaselineFile(serialNo);
			var isMeasured = baselineFile.Exists();
			if (isMeasured)
			{
				try
				{
					var baselineData = baselineFile.Load();
					// A file that loads but whose SerialNo property differs from the requested
					// serial counts as not measured.
					isMeasured = baselineData.Properties.Get("SerialNo") == serialNo;
				}
				catch (Exception)
				{
					// Any load failure is reported as not measured rather than propagated.
					isMeasured = false;
				}
			}
			if (isMeasured)
			{
				return I18nHelper.GetMessage("Calibration.Measured");
			}
			else
			{
				return I18nHelper.GetMessage("Calibration.NotMeasured");
			}
		}

		private static string GetReferenceGainInfo(string serialNo)
		{
			var referenceGainFile = AppHelper.ConfigFile.GetReferenceGainFile(serialNo);
			var isMeasured = referenceGainFile.Exists();
			MeasuredReferenceGain refGains = null;
			if (isMeasured)
			{
				try
				{
					var referenceGainData = referenceGainFile.Load();
					isMeasured = referenceGainData.Properties.Get("SerialNo") == serialNo;
					if(isMeasured)
					{
						refGains = referenceGainData.Model;
					}
				}
				catch (Exception)
				{
					isMeasured = false;
				}
			}
			if (isMeasured)
			{
				// A matching file with no entries yields an empty string, not the not-measured
				// message.
				return string.Join(",", refGains.Select(x => x.DyeName).OrderBy(x => x).Distinct());
			}
			else
			{
				return I18nHelper.GetMessage("Calibration.NotMeasured");
			}
		}

		private static string GetFlrProportion(string serialNo)
		{
			var flrProportionFile = AppHelper.ConfigFile.GetFlrProportionFile(serialNo);
			// Only existence is checked here; the file is not loaded or matched against the
			// serial.
			if (flrProportionFile.Exists())
			{
				return I18nHelper.GetMessage("Calibration.Measured");
			}
			else
			{
				return I18nHelper.GetMessage("Calibration.NotMeasured");
			}
		}
	}
}
