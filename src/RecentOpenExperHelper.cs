/*
 * Keeps the list of recently opened experiments, templates and studies in a UTF-8 config file.
 * Each line holds comma-separated fields: category, name, open date, path and an optional well
 * count. The Open methods load the item and then record it through UpdateRecentOpenExperItems.
 * That method loads every entry, moves the opened one to the end, keeps the newest
 * MaxRecentOpenExperCount and rewrites the file. For display, entries are filtered by the plate
 * well count that GetRecentOpenExperItems stores in the static WellCount before it loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Models.Extensions;
using PellaRa.LineGene.Services.Impl;

namespace PellaRa.LineGene.Services
{
	public static class RecentOpenExperHelper
	{
		public static int MaxRecentOpenExperCount = 20;
	    /// <summary>
	    /// Shared state: set by GetRecentOpenExperItems and read by LoadRecentOpenExperItems when
	    /// it filters by plate. It is not set by any other member.
	    /// </summary>
	    public static int WellCount = 0;
		public static IEnumerable<RecentOpenExperItem> GetRecentOpenExperItems(int wellCount)
		{
		    WellCount = wellCount;
			// Take keeps the first MaxRecentOpenExperCount matching entries in file order.
			return LoadRecentOpenExperItems().Take(MaxRecentOpenExperCount).ToArray();
		}

		public static Experiment Open(string category, string name)
		{
			// 暂支持默认路径
			var filePath = ExperimentTemplateService.GetTemplateFullPath(category, name);

			var exper = ServiceHelper.GetExperimentTemplateService().Open(category, name);

			// The entry is recorded with the plate's well count, so it shows only for plates with
			// the same well count.
			UpdateRecentOpenExperItems(new RecentOpenExperItem(filePath, category, name, exper.Plate.PlateType.WellCount));

			return exper;
		}

		public static Experiment Open(string filePath)
		{
			var exper = ExperimentFileHelper.Load(filePath);

		    if (exper != null)
		    {
		        // Appends any globally defined sample columns that the file's column setting
		        // lacks. Existing names keep their order, and new ones go at the end.
		        var sampleColumns = ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.Sample);

		        var existsSampleColumnNames = exper.ColumnSetting.GetColumnNames(ColumnHelper.Categoies.Sample).ToList();

		        foreach (var column in sampleColumns)
		        {
		            if (!existsSampleColumnNames.Contains(column.Name))
		            {
		                existsSampleColumnNames.Add(column.Name);
		                exper.ColumnSetting.Columns.Add(column);
		            }
		        }

		        exper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.Sample, existsSampleColumnNames.ToArray());
		    }
			// Failures while recording the recent entry are logged and not rethrown, so the loaded
			// experiment is still returned. This includes the case of a null experiment.
			try 
			{
				// Paths ending in .tmp are opened but not added to the recent list.
				if (!filePath.EndsWith(".tmp"))
					UpdateRecentOpenExperItems(new RecentOpenExperItem(filePath, exper.Plate.PlateType.WellCount));
			}
			catch(Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex);
			}

			return exper;
		}

		public static Models.JsonModel.Experiment OpenAndroid(string filePath)
		{
			return ExperimentFileHelper.LoadAndroid(filePath);
		}

		public static GeneStudyInfo OpenStudy(string filePath)
		{
			var study = GeneStudyFileHelper.Load(filePath);
			try
			{
				UpdateRecentOpenExperItems(new RecentOpenExperItem(filePath));
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex);
			}

			return study;
		}

		/// <summary>
		/// Non-template entries ending with the localized study extension open as a GeneStudyInfo.
		/// Other file entries open as experiments, and templates open by category and name. Callers
		/// therefore get an object and must check its type.
		/// </summary>
		public static object Open(RecentOpenExperItem experItem)
		{
			if (!experItem.IsTemplate())
			{
				// 是否为基因分型
				if (experItem.FilePath.EndsWith(I18nHelper.GetMessage("StudyFileExt")))
				{
					return OpenStudy(experItem.FilePath);
				}
				return Open(experItem.FilePath);
			}

			return Open(experItem.TemplateCategory, experItem.TemplateName);
		}

	    /// <summary>
	    /// Removes five-field lines for this well count and every four-field line, which has no
	    /// count. Lines for other plate sizes stay. A line in any other shape also stays.
	    /// </summary>
	    public static void ClearRecentOpenExperItems(int wellCount)
	    {
            var filePath = GetRecentOpenExperConfigFilePath();
            if (File.Exists(filePath))
            {
                var datas = new List<string>();
                var lines = File.ReadAllLines(filePath, Encoding.UTF8);
                var deleteIds = new List<int>();
                for (int i = 0; i < lines.Count(); i++)
                {
                    var items = SplitLine(lines[i]);
                    if (items.Length == 5 && Convert.ToInt32(items.Last()) == wellCount) // 清除当前板型
                        deleteIds.Add(i);
                    else if (items.Length == 4)// 清除兼容的旧数据
                        deleteIds.Add(i);
                }

                for (int i = 0; i < lines.Count(); i++)
                {
                    if (!deleteIds.Contains(i))
                        datas.Add(lines[i]);
                }

                File.WriteAllLines(filePath, datas.ToArray());
            }
	    }

		/// <summary>
		/// Splits a saved line into its fields. Commas inside the path stay in the path (the fourth
		/// field); a last part that is a number is the well count (the fifth).
		/// </summary>
		private static string[] SplitLine(string row)
		{
			var items = row.Split(',');
			int wellCount;
			// For example, ",,D,C:\a,b.exp, 96" splits into six parts. The last part parses as a
			// number, so pathEnd is 5, and the result is "", "", "D", "C:\a,b.exp", " 96". Without
			// a trailing number, the parts after the third all form the path and four fields
			// result.
			int pathEnd = int.TryParse(items.Last(), out wellCount) ? items.Length - 1 : items.Length;
			return pathEnd <= 4 ? items : items.Take(3).Concat(new[] { string.Join(",", items, 3, pathEnd - 3) }).Concat(items.Skip(pathEnd)).ToArray();
		}

		private static string GetRecentOpenExperConfigFilePath()
		{
			return Path.Combine(AppHelper.Config.GetRecentOpenExperDir(), "recently_opened_experiments.cfg");
		}

		/// <summary>
		/// isUpdate true turns off the well-count filter, so a rewrite keeps the entries of every
		/// plate type.
		/// </summary>
		private static IList<RecentOpenExperItem> LoadRecentOpenExperItems(bool isUpdate = false)
		{
			var result = new List<RecentOpenExperItem>();

			var cfgFilePath = GetRecentOpenExperConfigFilePath();

			if (!File.Exists(cfgFilePath))
				return result;

			// Check exists.
			foreach (var row in File.ReadAllLines(cfgFilePath, Encoding.UTF8))
			{
				var items = SplitLine(row);
				if (items.Length == 5 || items.Length == 4)
				{
					var category = items[0].Trim();
					var name = items[1].Trim();

					DateTime openDate;
					// Lines whose date does not parse are dropped.
					if (DateTime.TryParse(items[2].Trim(), out openDate))
					{
						var filePath = items[3].Trim();
					    int wellCount = 0;
					    if (items.Length == 5)
					    {
                            wellCount = Convert.ToInt32(items[4].Trim());
                            // Four-field lines keep wellCount 0 and are never filtered, so they
                            // appear for every plate size.
                            if (!isUpdate && wellCount != WellCount)// not look in can add
                                continue;
                        }

						RecentOpenExperItem item = null;
						// An empty category marks a plain file entry. Otherwise the path is
						// rebuilt from category and name, because template lines are saved with an
						// empty path.
						if (category == string.Empty)
						{
							// 旧数据兼容
							if (!File.Exists(filePath))
								continue;

							item = new RecentOpenExperItem(filePath, wellCount) { OpenDate = openDate };
						}
						else
						{
							filePath = ExperimentTemplateService.GetTemplateFullPath(category, name);

							if (!File.Exists(filePath))
								continue;

							item = new RecentOpenExperItem(filePath, category, name, wellCount) { OpenDate = openDate };
						}

						// A later line for the same path replaces the earlier one, so the last
						// occurrence wins and sits at the end.
						if (result.Any(x => x.FilePath == filePath))
							result.Remove(result.First(x => x.FilePath == filePath));

						result.Add(item);
					}
				}
			}

			return result;
		}

		private static void SaveRecentOpenExperItems(IList<RecentOpenExperItem> items)
		{
			var cfgFilePath = GetRecentOpenExperConfigFilePath();

			// The file is deleted first because File.OpenWrite does not truncate, and a shorter
			// text would leave old bytes behind. An empty list leaves no file at all.
			FileHelper.Delete(cfgFilePath);

			if (items == null || items.Count <= 0)
				return;
			
			// Save to file.
			using (var fs = File.OpenWrite(cfgFilePath))
			{
				using (var sw = new StreamWriter(fs, Encoding.UTF8))
				{
					foreach (var item in items)
					{
						if (string.IsNullOrEmpty(item.TemplateCategory))
						{
						    // A well count of 0 writes the four-field form, which loading treats
						    // as fitting any plate.
						    if (item.WellCount == 0)// 小于等于旧版本不做板型
						        sw.WriteLine(string.Format("{0},{1},{2:yyyy/MM/dd},{3}", string.Empty, string.Empty, item.OpenDate, item.FilePath));
						    else
						        sw.WriteLine(string.Format("{0},{1},{2:yyyy/MM/dd},{3}, {4}", string.Empty, string.Empty, item.OpenDate, item.FilePath, item.WellCount));
						}
						else
						{
                            if (item.WellCount == 0)// 小于等于旧版本不做板型
                                sw.WriteLine(string.Format("{0},{1},{2:yyyy/MM/dd},{3}", item.TemplateCategory, item.TemplateName, item.OpenDate, string.Empty));
                            else
                                sw.WriteLine(string.Format("{0},{1},{2:yyyy/MM/dd},{3}, {4}", item.TemplateCategory, item.TemplateName, item.OpenDate, string.Empty, item.WellCount));
                        }
					}
				}
			}
		}

		private static void UpdateRecentOpenExperItems(RecentOpenExperItem newItem)
		{
			var existItems = LoadRecentOpenExperItems(true);//读取所有的实验，为兼容原值
			// An entry with the same path, compared without case, and the same category and name
			// is removed. Failing that, when the new item's category is not the empty string, the
			// first entry with the same path is removed.
			var existsItemInSameCat =
				existItems.FirstOrDefault(
					x => x.FilePath.ToLower() == newItem.FilePath.ToLower() &&
					     x.TemplateCategory == newItem.TemplateCategory && x.TemplateName == newItem.TemplateName);
			if (existsItemInSameCat != null)
			{
				existItems.Remove(existsItemInSameCat);
			}
			else if (newItem.TemplateCategory != string.Empty)
			{
				existItems.Remove(existItems.FirstOrDefault(x => x.FilePath.ToLower() == newItem.FilePath.ToLower()));
			}
			// The new item is added at the end. At most MaxRecentOpenExperCount items are saved,
			// the newest ones, taken from the end.
			existItems.Add(newItem);

			// Removes earlier duplicates of the path until only the newly added entry at the end
			// remains. The save then keeps the last MaxRecentOpenExperCount entries. With fewer
			// entries, Skip gets a negative count and keeps them all.
			while (existItems.Count(x => x.FilePath.ToLower() == newItem.FilePath.ToLower()) > 1)
			{
				existItems.Remove(existItems.FirstOrDefault(x => x.FilePath.ToLower() == newItem.FilePath.ToLower()));
			}
            //只存储小于等于旧版本的板型,不区分板型
            SaveRecentOpenExperItems(existItems.Skip(existItems.Count - MaxRecentOpenExperCount).ToArray());
		}
	}
}
