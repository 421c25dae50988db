/*
 * Archives a finished experiment into a dated folder tree under the user's archive directory.
 * Archive checks the run state and the configuration, then passes the result of DeepClone to
 * _Archive. _Archive builds the path with GetArchivedPath, refuses to overwrite an existing file,
 * marks the experiment as archived and saves it.
 */
using System;
using System.IO;
using PellaRa.LineGene.Models;
namespace PellaRa.LineGene.Services
{
	/// <summary>
	/// 试验结束存档的帮助类
	/// </summary>
	public static class ExperimentArchiveService
	{
		/// <summary>
		/// 按照用户设置的存档目录，及默认的存档命名设定，对实验进行存档。
		/// 一般而言，存档时同时记录当前配置列属性值到实验中。以免当配置列被脚本修改后，
		/// 打开存档过少发生丢失列值
		/// </summary>
		/// <param name="exper"></param>
		/// <returns>自动生成的存档文件路径</returns>
		public static string Archive(Experiment exper)
		{
			if (exper.RunState != RunStatus.Stopped || !exper.HasResult())
			{
				throw new Exception("invalid experiment.");
			}
			if (string.IsNullOrEmpty(AppHelper.UserConfig.ExperimentArchivedDirectory))
			{
				throw new Exception("Experiment archived directory is empty.");
			}

			// The archive flags are set on what DeepClone returns, not on exper itself.
			return _Archive(exper.DeepClone(), AppHelper.UserConfig.ExperimentArchivedDirectory);
		}

		private static string _Archive(Experiment exper, string archivedDirectory)
		{
            string filePath = GetArchivedPath(exper, archivedDirectory);
            var mf = ModelFileHelper.CreateModelFile<Experiment>(filePath);
            // An existing file at the computed path aborts the archive instead of overwriting it.
            if (mf.Exists() )
            {
                throw new ApplicationException(I18nHelper.GetMessage("FailedToArchivedBecauseOfExperimentHasArchivedA", filePath));
            }
			exper.Experiment_Property.Properties.Set("IsArchived", bool.TrueString);
			exper.Experiment_Property.Properties.Set("ArchivedTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            mf.Save(exper);

            return mf.FilePath;
		}
		private static string GetArchivedPath(Experiment exper, string archivedDirectory)
		{
            // The layout is archiveDir/yyyy/yyyyMM/yyyyMMddHHmmss-SerialNo, with every time part
            // taken from EndTime. When the experiment has a name, -Name is appended, followed by
            // the localized archive extension.
            string baseDir = Path.Combine(archivedDirectory,
                exper.RunInfo.EndTime.ToString("yyyy"));
            baseDir = Path.Combine(baseDir, exper.RunInfo.EndTime.ToString("yyyyMM"));
			
			string path = Path.Combine(baseDir,
				string.Format("{0:yyyyMMddHHmmss}-{1}",  exper.RunInfo.EndTime, exper.RunInfo.SerialNo));
			if (!string.IsNullOrEmpty(exper.Experiment_Property.Name))
			{
				path += "-" + FileHelper.AsFileName(exper.Experiment_Property.Name);
			}
			path += I18nHelper.GetMessage("PcrFileExt.Archived");
            return path;
		}

	}



}
