/*
 * Generates sequential sample IDs and moves an experiment's sample table to and from CSV. Export
 * writes the localized column names as a header, then one row per sample. Import reads rows
 * through GetSamplesFromCsv, which maps headers back to columns by localized name, and merges the
 * resulting samples into the experiment by SampleId. Every CSV method uses GBK when the UI
 * language is Chinese and the system default encoding otherwise, so a file should be read back
 * under the same language setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
	public static class SampleHelper
	{
		public static string[] GenerateSampleId(string startSampleId, int sampleCount)
		{
			if (string.IsNullOrEmpty(startSampleId))
			{
				throw new ArgumentNullException("startSampleId");
			}
			if (sampleCount < 1 || sampleCount > 1000)
			{
				throw new ArgumentOutOfRangeException("sampleCount");
			}
			var data = new List<string>();
			// The lazy prefix and the greedy trailing digits split "S009" into "S" and "009"; an
			// ID with no trailing digits counts from 1.
			var m = Regex.Match(startSampleId, @"^(.*?)(\d*)$");
			string prefix = m.Groups[1].Value;
			string digits = m.Groups[2].Value;
			BigInteger start = BigInteger.Parse(digits == string.Empty ? "1" : digits);
			// The width fits both the given digits and the last number: "S009" with 3 gives S009,
			// S010, S011; "S99" with 2 gives S099, S100; "A" with 2 gives A1, A2. BigInteger keeps
			// long digit runs from overflowing.
			int idLen = Math.Max(digits.Length, (start + sampleCount - 1).ToString().Length);
			for (int i = 0; i < sampleCount; i++)
			{
				data.Add(prefix + (start + i).ToString().PadLeft(idLen, '0'));
			}
			return data.ToArray();
		}

		/// <summary>
		/// 导出样本表为Csv格式
		/// </summary>
		/// <param name="exper"></param>
		/// <param name="csvPath"></param>
		public static void ExportSampleToCsv(Experiment exper, string csvPath)
		{
			var columns = exper.ColumnSetting.GetSampleColumns();

			var encoding = System.Text.Encoding.Default;
			if (I18nHelper.IsChinese())
			{
				encoding = System.Text.Encoding.GetEncoding("gbk");
			}
			using (var fs = File.Create(csvPath))
			using (var sw = new StreamWriter(fs, encoding))
			{
				var csvWriter = new CsvWriter(sw);
				csvWriter.WriteLine(columns.Select(x => x.GetLocalizedName()).ToArray());
				List<string> items = new List<string>();
				foreach (var sample in exper.Sample_Collection)
				{
					items.Clear();
					foreach (var column in columns)
					{
						items.Add(sample.Get(column.Name));
					}
					csvWriter.WriteLine(items);
				}
			}
		}

		public static void ImportSampleFromCsv(Experiment exper, string csvPath)
		{
			foreach (var sample in GetSamplesFromCsv(exper.ColumnSetting.GetSampleColumns(), csvPath))
			{
				// A matching SampleId replaces the existing sample at the same index; samples with
				// no match are appended.
				var existSample = exper.Sample_Collection.Where(x => x.SampleId == sample.SampleId).FirstOrDefault();
				if (existSample != null)
				{
					int index = exper.Sample_Collection.IndexOf(existSample);
					// A replacing sample whose color is still Transparent takes the color of a
					// freshly created sample instead.
					if (sample.RenderSetting.BackColor == System.Drawing.Color.Transparent)
					{
						sample.RenderSetting.BackColor = ExperimentEditHelpers.ExperimentEditor.CreateSample(exper, "test").RenderSetting.BackColor;
					}
					exper.Sample_Collection[index] = sample;
				}
				else
				{
					exper.Sample_Collection.Add(sample);
				}
			}


		}

		public static IEnumerable<Sample> GetSamplesFromCsv(IEnumerable<ColumnDef> columns, string csvPath)
		{
			var encoding = System.Text.Encoding.Default;
			if (I18nHelper.IsChinese())
			{
				encoding = System.Text.Encoding.GetEncoding("gbk");
			}
			using (var fs = File.OpenRead(csvPath))
			using (var sr = new StreamReader(fs, encoding))
			{
				var csvReader = new CsvReader(sr);
				var titleArray = csvReader.ReadLine();
				if (titleArray == null || titleArray.Length == 0)
				{
					throw new ApplicationException(I18nHelper.GetMessage("Setup.ImportSampleFromCsv.InvalidFile"));
				}
				// Empty header cells are rejected before mapping, so every header cell must have
				// text.
				if (titleArray.Any(x => string.IsNullOrEmpty(x)))
				{
					throw new ApplicationException(I18nHelper.GetMessage("Setup.ImportSampleFromCsv.TitleCannotBeEmpty"));
				}
				// Headers are matched by localized name; an unknown header keeps its place as null,
				// so its cells are skipped and the other cells stay in their columns.
				var cols = titleArray.Select(x => columns.FirstOrDefault(y => y.GetLocalizedName() == x)).ToArray();
				var sampleIdCol = cols.FirstOrDefault(x => x != null && x.Name == KnownColumns.SampleId);
				if (sampleIdCol == null)
				{
					throw new ApplicationException(I18nHelper.GetMessage("Setup.ImportSampleFromCsv.NoSampleId"));
				}
				int sampleIdIndex = Array.IndexOf(cols, sampleIdCol);
				var listSamples = new List<Sample>();
				string[] values = null;
				while ((values = csvReader.ReadLine()) != null)
				{
					string sampleId = values[sampleIdIndex];
					// Rows that repeat a SampleId merge into one sample, with later non-empty
					// cells overwriting earlier values.
					var sample = listSamples.FirstOrDefault(x => x.SampleId == sampleId);
					bool isExist = sample != null;
					if (sample == null)
					{
						sample = new Sample(sampleId);
					}
					// Cells past the last header are ignored, and empty cells are skipped so they
					// never clear a value.
					for (int i = 0; i < values.Length && i < cols.Length; i++)
					{
						if (values[i] != string.Empty && cols[i] != null)
						{
							if (cols[i].Name != KnownColumns.SampleId)
							{
								if (cols[i].Name == KnownColumns.Color)
								{
									// Color is parsed through its column definition and applied to
									// the render setting rather than stored as a sample value.
									sample.RenderSetting.BackColor = (System.Drawing.Color)cols[i].Parse(values[i]);
								}
								else
								{
									sample.Set(cols[i].Name, values[i]);
								}
							}

						}
					}
					if (!isExist)
					{
						listSamples.Add(sample);
					}

				}

				// The list is fully built before it is returned, so the stream is closed once
				// reading ends.
				return listSamples;
			}
		}

		public static string[] GetSexSelectItems()
		{
			string[] items = I18nHelper.GetMessage("Sample.SexSelectItems").Split(',');
			// A localized list that does not split into exactly three items falls back to blank, M
			// and F.
			if (items.Length != 3)
			{
				items = new string[] { "", "M", "F" };
			}
			return items;
		}

		public static void ExportQueryToCsv(System.Collections.IEnumerable list, string csvPath, List<string> columns)
		{
			// A null list returns without creating the file.
			if (list == null)
				return;

			var encoding = System.Text.Encoding.Default;
			if (I18nHelper.IsChinese())
			{
				encoding = System.Text.Encoding.GetEncoding("gbk");
			}
			using (var fs = File.Create(csvPath))
			using (var sw = new StreamWriter(fs, encoding))
			{
				var csvWriter = new CsvWriter(sw);
				csvWriter.WriteLine(columns);
				List<string> items = new List<string>();
				// Every item is cast to DataRowView, and each row writes all its ItemArray values
				// through Convert.ToString, so DBNull becomes an empty string. The header comes
				// from columns and is not checked against the row width.
				foreach (System.Data.DataRowView rv in list)
				{
					items.Clear();
					foreach (var value in rv.Row.ItemArray)
					{
						items.Add(Convert.ToString(value));
					}
					csvWriter.WriteLine(items);
				}
			}
		}
	}

}
