/*
 * Loads and saves experiment files in two formats: the native Experiment model, and an Android
 * JSON model that is converted to and from Experiment. Native loads first pass through
 * ExperimentModelFile, which normalizes the run state and runs ExperFileUpgrader from the stored
 * FileVersion. They then go through Load, which may swap in the current column settings and
 * analyze a replayed run. Native saves stamp the current FileVersion, so the next load upgrades
 * from that version.
 */
using System;
using System.IO;
using System.Text;
using PellaRa.LineGene.Models;
using System.Text.RegularExpressions;
using PellaRa.LineGene.Services.ExperFileUpgraders;
using PellaRa.LineGene.Commons;
using JsonModel = PellaRa.LineGene.Models.JsonModel;

namespace PellaRa.LineGene.Services
{
	/// <summary>
	/// 实验模型文件的保存与装载
	/// </summary>
	public static class ExperimentFileHelper
	{
		private class ExperimentModelFile : GenericModelFile<Experiment>
		{
			public override Experiment Load()
			{
				var exper = base.Load();

				int fileVersion = 0;

				// A file without FileVersion gets the compatibility default; a value that fails
				// int.TryParse leaves fileVersion at 0. Either value is then passed to the
				// upgrader.
				int.TryParse(exper.Experiment_Property.Properties.Get("FileVersion") ?? "20110101" /*兼容性默认值*/, out fileVersion);
				// An experiment saved mid-run that already has results is treated as finished
				// before upgrading. A replaying one is left for Load, which analyses it.
				if (exper.RunState != RunStatus.Stopped && exper.RunState != RunStatus.Replaying && exper.HasResult())
				{
					exper.RunState = RunStatus.Stopped;
				}

				//根据业务变化做执行转换
				ExperFileUpgrader.Upgrade(exper, fileVersion);
				return exper;
			}

			public override void Save(Experiment data)
			{
				// Each native save overwrites FileVersion on the object passed in, so the change
				// remains after the call.
				data.Experiment_Property.Properties.Set("FileVersion", "20201031");
				base.Save(data);
			}

            /// <param name="modelFlag">can not be string.empty or null</param>
            public ExperimentModelFile(string filePath, string modelFlag) : base(filePath, modelFlag) { }
          
		}

        private class ExperimentAndroidModelFile : GenericModelFile3<JsonModel.Experiment>
        {
            public override JsonModel.Experiment Load()
            {
                return base.Load();
            }

            public override void Save(JsonModel.Experiment data)
            {
                base.Save(data);
            }

            public ExperimentAndroidModelFile(string filePath, string modelFlag) : base(filePath, modelFlag) { }


        }

        /// <summary>
        /// 根据实验文件的保存路径，返回存储接口
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static IModelFile<Experiment> GetFile(string filePath)
        {
            // Every call returns a new wrapper; nothing is cached between calls.
            return new ExperimentModelFile(filePath, ModelFileHelper.GetModelFlag(typeof(Experiment)));
        }

        /// <summary>
        /// 根据安卓实验文件的保存路径，返回存储接口
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static IModelFile<JsonModel.Experiment> GetAndroidFile(string filePath)
        {
            return new ExperimentAndroidModelFile(filePath, null);
        }

		/// <summary>
		/// 自动根据后缀调用Load或LoadAndroidTemplate，自动记成相应格式的实验数据
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static Experiment AutoLoad(string filePath)
		{
			string fileExt = Path.GetExtension(filePath).ToLower();
			// The extension is lowercased and compared with the two localized Android extensions;
			// any other extension, including none, goes to Load.
			if (I18nHelper.GetMessage("PcrFileExt.Android") == fileExt
				|| I18nHelper.GetMessage("PcrFileExt.AndroidTemplate") == fileExt)
			{
				// Android files are converted directly and skip the column-setting and replay
				// handling done in Load.
				return Models.ExperimentExtension.Convert(LoadAndroid(filePath));
			}
			else
			{
				return Load(filePath);
			}
		}

		/// <summary>
		/// Load peci file
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static Experiment Load(string filePath)
		{
			var mf = GetFile(filePath);
			if (mf.Exists())
			{
				var exper = mf.Load();
				//根据当前存储的文件读取，根据用户参数设置与文件读取顺序，可以决定使用最新的设置还是使用文件中保存的设置
				if (AppHelper.UserConfig.GetValue("use_lastest_column_settings") == "true" || exper.ColumnSetting == null)
				{
					exper.ColumnSetting = ColumnHelper.ColumnSetting;
				}
				//我们认为，当状态为Replaying时，进行此操作说明我们装载的是一个已运行完成，但未分析的实验。
				//此时，自动启动一次分析
				if (exper.RunState == RunStatus.Replaying)
				{
					// Replaying always becomes Stopped here, but AutoAnalyze runs only when the
					// experiment has results.
					exper.RunState = RunStatus.Stopped;
					if (exper.HasResult())
					{
						ServiceHelper.GetAnalysisService().AutoAnalyze(exper);
					}
				}
                

				return exper;
			}
			else
			{
				throw new FileNotFoundException("Cannot found experiment file[" + filePath + "]");
			}
		}

        /// <summary>
        /// 装载安卓实验文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static JsonModel.Experiment LoadAndroid(string filePath)
        {
            var mf = GetAndroidFile(filePath);
            if (mf.Exists())
            {
                return mf.Load();
            }
            else
            {
                throw new FileNotFoundException("Cannot found android experiment file[" + filePath + "]");
            }

        }

        /// <summary>
        /// 保存实验文件到指定的路径中
        /// </summary>
        /// <param name="filePath">实验文件的绝对路径</param>
        /// <param name="exper">试验对象</param>
        public static void Save(string filePath, Experiment exper)
        {
            // IsArchived is set to null on the caller's object before writing, so a file saved
            // here does not carry the flag that ExperimentArchiveService writes.
            exper.Experiment_Property.Properties.Set("IsArchived", null);
            GetFile(filePath).Save(exper);
        }


        /// <summary>
        /// 保存为安卓试验，用于临床本地实验设置自动保存
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="exper"></param>
        public static void SaveAndroidExperiment(string filePath, Experiment exper)
        {
            exper.Experiment_Property.Properties.Set("IsArchived", null);
			GetAndroidFile(filePath).Save(exper.Convert());
        }

		/// <summary>
		/// 自动生成保存文件的文件名（不包含路径）
		/// </summary>
		/// <param name="exper"></param>
		/// <returns></returns>
		public static string GetSaveFileName(Experiment exper)
		{
			string expName = FileHelper.AsFileName(exper.Experiment_Property.Name);
			if (string.IsNullOrEmpty(expName))
			{
				expName = ExperimentEditHelpers.ExperimentEditor.CreateExperimentName();
			}
			//如果没有6位的数字或日期，且是运行过的实验，自动添加运行完成的时间
            //不能做无条件添加，否则，每次打开实验，保存时会不停增加时间后缀
			else if (!Regex.IsMatch(expName, @"\d{6}") 
				&& exper.HasResult() && exper.RunInfo.StartTime > new DateTime(2010, 1, 1))
			{
				expName += "_" + string.Format(ExperimentEditHelpers.ExperimentEditor.ExperimentNameTimeFormat, exper.RunInfo.StartTime);
			}
			return expName;
		}



    }



}
