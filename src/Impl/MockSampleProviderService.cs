/*
 * Fabricates one sample row per call, keyed by column name, with each value being the column's
 * localized name plus a call counter.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Impl
{
	class MockSampleProviderService : ISampleProviderService
	{
		private int _sampleIndex = 0;

		public Dictionary<string, string> GetSample(string sampleId)
		{
			var dic = new Dictionary<string, string>();
			dic.Add(KnownColumns.SampleId, sampleId);

			_sampleIndex++;
			foreach (var column in ColumnHelper.ColumnSetting.GetSampleColumns())
			{
				if (column.Name != KnownColumns.SampleId && column.Name != KnownColumns.Color)
				{
					// The counter persists across calls, so the second call's values end in 2.
					dic.Add(column.Name, string.Format("{0}{1}", column.GetLocalizedName(), _sampleIndex));
				}
			}
			return dic;
		}
	}
}
