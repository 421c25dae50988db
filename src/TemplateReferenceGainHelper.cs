/*
 * Looks up reference gain bytes for a template in a CSV file chosen by instrument serial number.
 * The header row is skipped. The first row whose first two fields equal the category and name
 * supplies the gains from its remaining fields. A missing file or row returns null and, when debug
 * logging is on, writes a debug message.
 */
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services
{
	public static class TemplateReferenceGainHelper
	{
		public static byte[] GetGain(string serialNo, string category, string name)
		{
			var filePath = AppHelper.Config.GetTemplateReferenceGainFilePath(serialNo);
			
			if (!File.Exists(filePath))
			{
				if (AppHelper.Logger != null && AppHelper.Logger.IsDebugEnabled)
				{
					AppHelper.Logger.Debug("Not found template reference gain file '" + filePath + "'.");
				}
				return null;
			}

			using (var sr = new StreamReader(filePath, EncodingHelper.GetEncoding("GBK", Encoding.ASCII)))
			{
				var csvReader = new CsvReader(sr);

				csvReader.ReadLine();//skip header

				var items = csvReader.ReadLine();
				while (items != null)
				{
					// Rows with fewer than three fields cannot hold a gain and are passed over.
					if (items.Length >= 3 && category == items[0] && name == items[1])
					{
						// Blank fields become 0. Any other field must parse as a byte, 0 to 255,
						// or byte.Parse throws.
						return items.Skip(2).Select(x => { return x == string.Empty ? (byte)0 : byte.Parse(x); }).ToArray();
					}
					items = csvReader.ReadLine();
				}
			}

			if (AppHelper.Logger != null && AppHelper.Logger.IsDebugEnabled)
			{
				AppHelper.Logger.Debug("Not found template reference gain for template 'serialNo={0},category={1},name={2}'", serialNo, category, name);
			}
			return null;
		}
	}
}
