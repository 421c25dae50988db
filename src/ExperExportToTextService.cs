/*
 * Builds tab-separated text exports of an experiment's quantification, relative quantification,
 * SNP, melt and HRM data, and writes them to disk. Export stores the target path, decides whether
 * a sample-name column appears, and then walks a fixed list of export kinds. For each kind the
 * caller selected, a Create method builds one text block. Save then writes that block either to
 * its own .txt file inside a directory or appended to one shared file. Most blocks repeat per used
 * dye: a header row, then one row for each well that has an assay task with that dye. The shared
 * SR helpers supply localized labels and SEP supplies the tab between cells.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 实时分析数据-导出到文本文件
    /// </summary>
    public class ExperExportToTextService
    {
        /// <summary>导出信息目录</summary>
        private string _exportPath;
        /// <summary>保存次数</summary>
        private int _saveCount;
        /// <summary>导出无Smooth的数据</summary>
        private readonly bool _exportNoSmoothData;
        /// <summary>已经导出过sampleName列</summary>
        private bool _isSampleNameExported;

        /// <summary>
        /// 实例化导出文本文件服务
        /// </summary>
        /// <param name="exportNoSmoothData">导出无Smooth的数据</param>
        public ExperExportToTextService(bool exportNoSmoothData)
        {
            // Fixed for the life of the instance; GetIntensity reads it to choose between
            // RawIntensities and Intensities for every raw-data cell this service writes.
            _exportNoSmoothData = exportNoSmoothData;
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="item">分类项</param>
        /// <param name="contents">文本内容</param>
        private void Save(ExperExportSelectItem item, string contents)
        {
            // Incremented before any check, so a save the user declines at the overwrite prompt
            // still counts. In single-file mode this counter is the only signal for whether a
            // separator has to be written before the next block.
            _saveCount++;
            // An existing directory at the path selects per-item files; any other path is treated
            // as one file that every selected block is appended to.
            if (Directory.Exists(_exportPath))
            {
                var fileName = item.FileName + ".txt";
                // The extension check ignores case: "Result.TXT" is used as is, while "Result"
                // becomes "Result.txt". The check runs against the name only, before the directory
                // is joined on.
                if (item.FileName.ToLower().EndsWith(".txt"))
                {
                    fileName = item.FileName;
                }
                fileName = Path.Combine(_exportPath, fileName);
                // Answering anything but Yes returns without writing, so that block is skipped and
                // the remaining blocks are still saved.
                if (File.Exists(fileName))
                {
                    if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("File.ConfirmOverwriteFileA", fileName)) != MsgBoxResult.Yes)
                    {
                        return;
                    }
                }
                
                File.WriteAllText(fileName, contents);
            }
            else
            {
                // Two NewLines go in before every block except the first, leaving one empty line
                // between blocks. For example, the second saved block starts after the first
                // block's text plus "\r\n\r\n" on Windows.
                if (_saveCount > 1)
                {
                    File.AppendAllText(_exportPath, Environment.NewLine + Environment.NewLine);
                }
                File.AppendAllText(_exportPath, contents);
            }
        }
        #region 导出为文本文件
        /// <summary>
        /// 导出为文本文件
        /// </summary>
        /// <param name="exper">实验</param>
        /// <param name="exportItems">导出项目</param>
        /// <param name="exportPath">导出信息目录</param>
        public void Export(Experiment exper, IEnumerable<ExperExportSelectItem> exportItems, string exportPath)
        {
            // Must be set before any Save call, because Save reads this field to decide between
            // directory mode and single-file mode.
            _exportPath = exportPath;
            // An existing file is removed first so that the appends in single-file mode start from
            // empty and do not add to an earlier export.
            if (File.Exists(_exportPath))
            {
                FileHelper.Delete(_exportPath);
            }
            // Computed once per export and read by every header builder and by ExportSampleName.
            // Both places must agree, or the SampleName header and its cells would fall out of
            // line.
            _isSampleNameExported = exper.ColumnSetting.SampleColumnNames().Contains(KnownColumns.SampleName);
            // 定量原始数据
            if (exportItems.Any(x => x.Item == ExperExportItems.QuanRawData))
                Save(exportItems.First(x => x.Item == ExperExportItems.QuanRawData), CreateQuanRawData(exper));
            // 定量扩增曲线数据
            if (exportItems.Any(x => x.Item == ExperExportItems.QuanAmpData))
                Save(exportItems.First(x => x.Item == ExperExportItems.QuanAmpData), CreateAmplifyData(exper));
            // 熔解曲线原始数据
            if (exportItems.Any(x => x.Item == ExperExportItems.MeltRawData))
                Save(exportItems.First(x => x.Item == ExperExportItems.MeltRawData), CreateMeltRawData(exper));
            // 定量结果
            if (exportItems.Any(x => x.Item == ExperExportItems.QuanResult))
                Save(exportItems.First(x => x.Item == ExperExportItems.QuanResult), CreateQuanResult(exper));
            // 相对定量结果
            if (exportItems.Any(x => x.Item == ExperExportItems.RelativeResult))
                Save(exportItems.First(x => x.Item == ExperExportItems.RelativeResult), CreateRelativeResult(exper));
            // SNP分型结果
            if (exportItems.Any(x => x.Item == ExperExportItems.SnpResult))
                Save(exportItems.First(x => x.Item == ExperExportItems.SnpResult), CreateSnpResult(exper));
            // 熔解曲线结果
            if (exportItems.Any(x => x.Item == ExperExportItems.MeltResult))
                Save(exportItems.First(x => x.Item == ExperExportItems.MeltResult), CreateMeltResult(exper));
            // 高分辨原始数据
            if (exportItems.Any(x => x.Item == ExperExportItems.HRMRaw))
                Save(exportItems.First(x => x.Item == ExperExportItems.HRMRaw), CreateHRMRawResult(exper));
            // 高分辨熔解归一化数据
            if (exportItems.Any(x => x.Item == ExperExportItems.HRMAligned))
                Save(exportItems.First(x => x.Item == ExperExportItems.HRMAligned), CreateHRMAlignedResult(exper));
            // 高分辨差值图
            if (exportItems.Any(x => x.Item == ExperExportItems.HRMDifference))
                Save(exportItems.First(x => x.Item == ExperExportItems.HRMDifference), CreateHRMDifferenceResult(exper));
        }
        #region 定量
        /// <summary>
        /// 创建定量原始数据
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>创建定量原始数据</returns>
        private string CreateQuanRawData(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.QuanRawData));
            // 当前实验中使用到的染料
            var usedDyes = exper.GetPlateUsedDyes();
            // Every raw-data item outside a Melt stage counts as one cycle, in the order of
            // exper.RawData. StageIndex is used directly as an index into Program.Stages, so it
            // has to lie inside that list.
            var dataItems = exper.RawData
                .Where(x => exper.RunInfo.Program.Stages[x.StageIndex].StageType != RunStageType.Melt)
                .ToArray();
            // Sets both the number of numbered cycle columns in the header and the number of
            // intensity cells per row, so the two always match in this block.
            var cycleCount = dataItems.Count();

            foreach (var dye in usedDyes)
            {
                sb.AppendLine();
                sb.Append(SR("Well")).Append(SEP);
                sb.Append(SR("Task")).Append(SEP);
                sb.Append(SR("SampleID")).Append(SEP);
                if (_isSampleNameExported)
                {
                    sb.Append(SR("SampleName")).Append(SEP);
                }
                sb.Append(SR("StdConcentration")).Append(SEP);
                sb.Append(SR("Target")).Append(SEP);
                sb.Append(SR("Dye"));
                // Cycle columns are labelled from 1: with 40 amplification readings the header
                // ends in "Dye\t1\t2…\t40".
                for (int i = 0; i < cycleCount; i++)
                {
                    sb.Append(SEP).Append(i + 1);
                }
                sb.AppendLine();
                // Wells with no assay task for this dye produce no row. If a well has several
                // tasks for the dye, FirstOrDefault keeps only the first one.
                foreach (var well in exper.Plate.Wells)
                {
                    var task = well.FindAssayTasks(x => x.Assay.Dye == dye)
                        .FirstOrDefault();
                    if (task != null)
                    {
                        sb.Append(well.Name).Append(SEP);
                        sb.Append(SR(task.TaskType)).Append(SEP);
                        sb.Append(well.SampleId).Append(SEP);
                        // Writes the SampleName cell and its separator only when the header has
                        // that column, so the cells after it stay in line.
                        ExportSampleName(exper, well.SampleId, sb);
                        // The standard concentration cell is blank for tasks that do not need a
                        // known concentration, but its separator is still written to keep the
                        // columns aligned.
                        sb.Append((task.IsNeedKnownConcentration ? ConcentrationHelper.Format(task.KnownConcentration) : string.Empty)).Append(SEP);
                        sb.Append(task.Detector.Name).Append(SEP);
                        sb.Append(dye.Name);
                        for (int i = 0; i < cycleCount; i++)
                        {
                            // Cycle i reads the i-th non-melt raw item at this task's channel and
                            // the well's index; whether raw or smoothed values are used depends on
                            // the constructor flag.
                            sb.Append(SEP).Append(GetIntensity(dataItems[i], task.ChannelIndex, well.WellIndex));
                        }
                        sb.AppendLine();
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建熔解原始数据
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>熔解原始数据</returns>
        private string CreateMeltRawData(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.MeltRawData));
            // The melt stage is taken from the analysis settings, not from the run program, so
            // only raw items whose StageIndex equals it are exported here.
            var meltStageIndex = exper.Analysis.Setting.MeltSetting.UsedStageIndex;
            // 当前实验中使用到的染料
            var usedDyes = exper.GetPlateUsedDyes();
            var dataItems = exper.RawData.Where(x => x.StageIndex == meltStageIndex).ToArray();
            var cycleCount = dataItems.Length;
            int derivativeStep = 0;
            // The derivative sampling step is worked out from the first well result of any melt
            // assay, and the same step is applied to every well and dye.
            var wcResult = exper.Analysis.Result.MeltResult.AssayResults.SelectMany(x => x.WcResults).FirstOrDefault();
            if (wcResult != null)
            {
                // Integer division maps temperature readings onto a denser derivative array. For
                // example, 10 readings and 91 derivatives give (91-1)/(10-1) = 10, so reading i
                // uses derivative 10*i, and reading 9 lands on index 90, the last one.
                derivativeStep = (wcResult.Derivatives.Length - 1) / (cycleCount - 1);
            }

            foreach (var dye in usedDyes)
            {
                sb.AppendLine();
                sb.AppendLine(SR("TemperatureData"));
                // Each dye gets three sections with the same row layout: temperatures, raw
                // fluorescence, and derivatives when melt results exist. Only the value callback
                // differs between them.
                OutMeltRawDataItem(sb, exper, dye, cycleCount, (well, cycleIndex, aTask) =>
                {
                    // The temperature depends only on the reading, so every well row in this
                    // section shows the same temperatures.
                    return dataItems[cycleIndex].Temp;
                });
                sb.AppendLine();
                sb.AppendLine(SR("MeltRawData"));
                OutMeltRawDataItem(sb, exper, dye, cycleCount, (well, cycleIndex, aTask) =>
                {
                    // Dye.Channel minus one is used as the channel index here and in the result
                    // filters below, matching it against ChannelIndex.
                    return GetIntensity(dataItems[cycleIndex], dye.Channel - 1, well.WellIndex);
                });
                var meltAssayResults = exper.Analysis.Result.MeltResult.AssayResults
                    .Where(x => x.ChannelIndex == dye.Channel - 1)
                    .ToArray();
                // The derivative section is left out for a dye whose channel has no melt assay
                // result.
                if (meltAssayResults.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine(SR("DerivativeData"));
                    OutMeltRawDataItem(sb, exper, dye, cycleCount, (well, cycleIndex, aTask) =>
                    {
                        var assayResult = meltAssayResults.FirstOrDefault(x => x.DetectorName == aTask.Detector.Name);
                        if (assayResult == null)
                            return string.Empty;
                        var meltWcResult = assayResult.WcResults.FirstOrDefault(x => x.ChannelIndex == dye.Channel - 1 && x.WellIndex == well.WellIndex);
                        if (meltWcResult == null)
                            return string.Empty;
                        // Cells are blank when the well's detector or well result is missing.
                        // Otherwise the derivative at the scaled index is rounded to 4 decimals,
                        // e.g. 0.123456 becomes 0.1235.
                        return Math.Round(meltWcResult.Derivatives[derivativeStep * cycleIndex], 4);
                    });
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 输出熔解原始数据项
        /// </summary>
        /// <param name="sb">stringbuilder</param>
        /// <param name="exper">实验</param>
        /// <param name="dye">染料</param>
        /// <param name="cycleCount">循环次数</param>
        /// <param name="getValue">获取结果方法</param>
        private void OutMeltRawDataItem(StringBuilder sb, Experiment exper, Dye dye, int cycleCount, Func<Well, int, AssayTask, object> getValue)
        {
            // Same header as the raw quantification block, but without the StdConcentration
            // column.
            sb.Append(SR("Well")).Append(SEP);
            sb.Append(SR("Task")).Append(SEP);
            sb.Append(SR("SampleID")).Append(SEP);
            if (_isSampleNameExported)
            {
                sb.Append(SR("SampleName")).Append(SEP);
            }
            sb.Append(SR("Target")).Append(SEP);
            sb.Append(SR("Dye"));
            for (int i = 0; i < cycleCount; i++)
            {
                sb.Append(SEP).Append(i + 1);
            }
            sb.AppendLine();
            // Rows are written only for wells that have an assay task with this dye, and only that
            // well's first such task is passed to getValue.
            foreach (var well in exper.Plate.Wells)
            {
                var task = well.FindAssayTasks(x => x.Assay.Dye == dye)
                    .FirstOrDefault();
                if (task != null)
                {
                    sb.Append(well.Name).Append(SEP);
                    sb.Append(SR(task.TaskType)).Append(SEP);
                    sb.Append(well.SampleId).Append(SEP);
                    ExportSampleName(exper, well.SampleId, sb);
                    sb.Append(task.Detector.Name).Append(SEP);
                    sb.Append(dye.Name);
                    for (int i = 0; i < cycleCount; i++)
                    {
                        // getValue receives the well, the zero-based reading index and the task.
                        // Its result is appended as an object, so a blank string and a number can
                        // share one column.
                        sb.Append(SEP).Append(getValue(well, i, task));
                    }
                    sb.AppendLine();
                }
            }
        }

        /// <summary>
        /// 定量结果
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>定量结果</returns>
        private string CreateQuanResult(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.QuanResult));
            var usedDyes = exper.GetPlateUsedDyes();
            foreach (var dye in usedDyes)
            {
                sb.AppendLine();
                sb.Append(SR("Well")).Append(SEP);
                sb.Append(SR("Task")).Append(SEP);
                sb.Append(SR("SampleID")).Append(SEP);
                if (_isSampleNameExported)
                {
                    sb.Append(SR("SampleName")).Append(SEP);
                }
                sb.Append(SR("Target")).Append(SEP);
                sb.Append(SR("Dye")).Append(SEP);
                sb.Append(SR("Ct")).Append(SEP);
                sb.Append(SR("CtMean")).Append(SEP);
                sb.Append(SR("CtSD")).Append(SEP);
                sb.Append(SR("Concentration")).Append(SEP);
                sb.Append(SR("ConcentrationMean")).Append(SEP);
                sb.Append(SR("ConcentrationSD"));
                sb.AppendLine();
                foreach (var well in exper.Plate.Wells)
                {
                    var aTask = well.FindAssayTasks(x => x.Assay.Dye == dye)
                        .FirstOrDefault();
                    if (aTask != null)
                    {
                        sb.Append(well.Name).Append(SEP);
                        sb.Append(SR(aTask.TaskType)).Append(SEP);
                        sb.Append(well.SampleId).Append(SEP);
                        ExportSampleName(exper, well.SampleId, sb);
                        sb.Append(aTask.Detector.Name).Append(SEP);
                        sb.Append(dye.Name).Append(SEP);

                        // The per-well result is matched by well index and by the task's channel.
                        // The replicate result is looked up by sample id together with the task.
                        var wcResult = exper.Analysis.Result.WcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex && x.ChannelIndex == aTask.ChannelIndex);
                        var scResult = exper.Analysis.Result.ScResults.Find(well.SampleId, aTask);
                        // An omitted well keeps its identifying cells, but all Ct and
                        // concentration cells are left off, so its line ends after the Dye column.
                        if (!well.Omit)
                        {
                            // Ct, CtMean and CtSD are rounded to 2 decimals, and each is blank
                            // when the matching result is missing.
                            sb.Append(wcResult != null ? Math.Round(wcResult.Ct, 2).ToString() : string.Empty).Append(SEP);
                            sb.Append(scResult != null ? Math.Round(scResult.CtMean, 2).ToString() : string.Empty).Append(SEP);
                            sb.Append(scResult != null ? Math.Round(scResult.CtSD, 2).ToString() : string.Empty).Append(SEP);

                            // Concentration cells are filled only when the well's own
                            // concentration is above zero. Mean and SD also need the replicate
                            // result; otherwise the cells stay blank.
                            var usedConcentration = wcResult != null && wcResult.Concentration > 0d;
                            sb.Append(usedConcentration ? ConcentrationHelper.Format(wcResult.Concentration) : string.Empty).Append(SEP);
                            sb.Append(usedConcentration && scResult != null ? ConcentrationHelper.Format(scResult.ConcentrationMean) : string.Empty).Append(SEP);
                            sb.Append(usedConcentration && scResult != null ? ConcentrationHelper.Format(scResult.ConcentrationSD) : string.Empty).Append(SEP);
                        }
                        sb.AppendLine();
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 相对定量结果
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>相对定量结果</returns>
        private string CreateRelativeResult(Experiment exper)
        {
            // The algorithm setting selects the middle four columns: ΔCt statistics for DDCT, or
            // Ct SD and normalized quantity for any other algorithm. The header and each row use
            // the same branch.
            var isDeltaDeltaCtAlgorithm = exper.Analysis.Setting.RqSetting.Algorithm == RqAnalysisAlgorithm.DDCT;
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.RelativeResult));
            //RqSdResult
            sb.AppendLine();
            sb.Append(SR("Sample")).Append(SEP);
            sb.Append(SR("Target")).Append(SEP);
            if (isDeltaDeltaCtAlgorithm)
            {
                sb.Append(SR("CtMean")).Append(SEP);
                sb.Append(SR("DeltaCtMean")).Append(SEP);
                sb.Append(SR("DeltaCtSD")).Append(SEP);
                sb.Append(SR("DeltaDeltaCt")).Append(SEP);
            }
            else
            {
                sb.Append(SR("CtMean")).Append(SEP);
                sb.Append(SR("CtSD")).Append(SEP);
                sb.Append(SR("NormalizedQuantityMean")).Append(SEP);
                sb.Append(SR("NormalizedQuantityStdDev")).Append(SEP);
            }
            sb.Append(SR("Avg")).Append(SEP);
            sb.Append(SR("Max")).Append(SEP);
            sb.Append(SR("Min"));
            sb.AppendLine();
            // One row per relative-quantification sample/detector result, in the order of
            // SdResults; plate wells are not visited here.
            foreach (var sdResult in exper.Analysis.Result.RqResult.SdResults)
            {
                var taskType = AssayTaskType.Unknown;
                // First needs a detector whose name equals the result's DetectorName, and the
                // detector must have at least one assay, because assays[0] is read next.
                var assays = exper.Detector_Collection.First(d => d.Name == sdResult.DetectorName).Assays;
                // The Ct statistics come from the replicate result for this sample and the
                // detector's first assay, with the task type fixed to Unknown.
                var scItem = exper.Analysis.Result.ScResults.Find(sdResult.SampleId, assays[0], taskType);

                sb.Append(sdResult.SampleId).Append(SEP);
                sb.Append(sdResult.DetectorName).Append(SEP);
                if (isDeltaDeltaCtAlgorithm)
                {
                    // "0.##" prints at most two decimals and drops trailing zeros: 3.14159 becomes
                    // "3.14" and 2.0 becomes "2". Unlike the other blocks, this one reads scItem
                    // without checking it for null.
                    sb.Append(scItem.CtMean.ToString("0.##")).Append(SEP);
                    sb.Append(sdResult.DeltaCtMean.ToString("0.##")).Append(SEP);
                    sb.Append(sdResult.DeltaCtSD.ToString("0.##")).Append(SEP);
                    sb.Append(sdResult.DeltaDeltaCt.ToString("0.##")).Append(SEP);
                }
                else
                {
                    sb.Append(scItem.CtMean.ToString("0.##")).Append(SEP);
                    sb.Append(scItem.CtSD.ToString("0.##")).Append(SEP);
                    sb.Append(ConcentrationHelper.Format(sdResult.NormalizedQuantityMean)).Append(SEP);
                    sb.Append(ConcentrationHelper.Format(sdResult.NormalizedQuantityStdDev)).Append(SEP);
                }
                // Avg, Max and Min close every row, whichever algorithm branch wrote the middle
                // columns.
                sb.Append(sdResult.Avg.ToString("0.##")).Append(SEP);
                sb.Append(sdResult.Max.ToString("0.##")).Append(SEP);
                sb.Append(sdResult.Min.ToString("0.##"));
                sb.AppendLine();
            }
            return sb.ToString();
        }
        #endregion
        #region SNP
        /// <summary>
        /// SNP分型结果
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>SNP分型结果</returns>
        private string CreateSnpResult(Experiment exper)
        {
            var sb = new StringBuilder();
            // Only the first detector setting's DataKind is read, and it selects the value columns
            // for every detector in the block.
            var isFAMFluorescence = exper.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.FamFluorescence;
            // Each detector used on the plate gets its own block, ordered by name, with duplicates
            // from several assays on one detector removed.
            var usedDetectors = exper.GetPlateUsedAssays().Select(x => x.Detector)
                .OrderBy(x => x.Name).Distinct().ToArray();
            sb.AppendLine(SR(ExperExportItems.SnpResult));
            foreach (var detector in usedDetectors)
            {
                sb.AppendLine();
                sb.Append(SR("Well")).Append(SEP);
                sb.Append(SR("Target")).Append(SEP);
                sb.Append(SR("Task")).Append(SEP);
                sb.Append(SR("Allele1-Dye")).Append(SEP);
                sb.Append(SR("Allele2-Dye")).Append(SEP);
                sb.Append(SR("SampleID")).Append(SEP);
                if (_isSampleNameExported)
                {
                    sb.Append(SR("SampleName")).Append(SEP);
                }
                sb.Append(SR("Genotype")).Append(SEP);
                sb.Append(SR("Manual")).Append(SEP);
                // When the data kind is FamFluorescence the value headers read Allele1-Ct and
                // Allele2-Ct; otherwise they read the fluorescence labels.
                if (isFAMFluorescence)
                {
                    sb.Append(SR("Allele1-Ct")).Append(SEP);
                    sb.Append(SR("Allele2-Ct"));
                }
                else
                {
                    sb.Append(SR("Allele1-Fluorescence")).Append(SEP);
                    sb.Append(SR("Allele2-Fluorescence"));
                }
                sb.AppendLine();
                foreach (var well in exper.Plate.Wells)
                {
                    // The well's task for this detector has to contain at least one assay task;
                    // its first assay task supplies the Task column.
                    var dTask = well.Tasks.FirstOrDefault(x => x.Detector == detector);
                    if (dTask != null && dTask.AssayTasks.Count > 0)
                    {
                        var aTask = dTask.AssayTasks.First();
                        // A row is written only when the SNP analysis has a result for this well
                        // and detector name.
                        var wdItem = exper.Analysis.Result.SnpResult.WdResults.FirstOrDefault(x => x.WellIndex == well.WellIndex && x.DetectorName == detector.Name);
                        if (wdItem != null)
                        {
                            sb.Append(well.Name).Append(SEP);
                            sb.Append(detector.Name).Append(SEP);
                            sb.Append(SR(aTask.TaskType)).Append(SEP);
                            // The two allele dye columns read Assays[0] and Assays[1], so each
                            // exported detector needs at least two assays.
                            sb.Append(detector.Assays[0].Dye.Name).Append(SEP);
                            sb.Append(detector.Assays[1].Dye.Name).Append(SEP);
                            sb.Append(well.SampleId).Append(SEP);
                            ExportSampleName(exper, well.SampleId, sb);
                            if (!well.Omit)
                            {
                                sb.Append(SR(wdItem.Genotype)).Append(SEP);
                                sb.Append(wdItem.IsManual ? SR("Manual") : string.Empty).Append(SEP);
                                if (isFAMFluorescence)
                                {
                                    // In the FamFluorescence branch a value of exactly zero prints
                                    // as "-" instead of a number; other values are rounded to 2
                                    // decimals.
                                    if (wdItem.Data[0] == 0)
                                    {
                                        sb.Append("-").Append(SEP);
                                    }
                                    else
                                    {
                                        sb.Append(Math.Round(wdItem.Data[0], 2)).Append(SEP);
                                    }

                                    if (wdItem.Data[1] == 0)
                                    {
                                        sb.Append("-").Append(SEP);
                                    }
                                    else
                                    {
                                        sb.Append(Math.Round(wdItem.Data[1], 2)).Append(SEP);
                                    }
                                }
                                else
                                {
                                    // In the other branch both values are printed rounded to 2
                                    // decimals, zeros included.
                                    sb.Append(Math.Round(wdItem.Data[0], 2)).Append(SEP);
                                    sb.Append(Math.Round(wdItem.Data[1], 2)).Append(SEP);
                                }
                            }
                            sb.AppendLine();
                        }
                    }
                }
            }
            return sb.ToString();
        }
        #endregion
        #region 熔解曲线（Melt）
        /// <summary>
        /// 创建熔解曲线结果
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>熔解曲线结果</returns>
        private string CreateMeltResult(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.MeltResult));
            var usedDyes = exper.GetPlateUsedDyes();
            foreach (var dye in usedDyes)
            {
                // Melt results are matched to the dye through the channel index; a dye with no
                // results for its channel is skipped entirely.
                var meltAssayResults = exper.Analysis.Result.MeltResult.AssayResults
                    .Where(x => x.ChannelIndex == dye.Channel - 1)
                    .ToArray();
                // A skipped dye adds nothing to the output. The next header follows straight on,
                // because this block writes no empty line between dye sections.
                if (meltAssayResults.Count() == 0)
                    continue;
                // The header gets one Temperature/Derivative pair for each peak, up to the largest
                // ValidPeakCount of any well in this channel. For example, wells with 1 and 3
                // peaks give three pairs; the 1-peak well's row then stops after its first pair.
                var peakCount = meltAssayResults.Max(x => x.WcResults.Max(y => y.ValidPeakCount));
                sb.Append(SR("Well")).Append(SEP);
                sb.Append(SR("Task")).Append(SEP);
                sb.Append(SR("SampleID")).Append(SEP);
                if (_isSampleNameExported)
                {
                    sb.Append(SR("SampleName")).Append(SEP);
                }
                sb.Append(SR("Target")).Append(SEP);
                sb.Append(SR("Dye")).Append(SEP);
                sb.Append(SR("PeakCount"));
                for (int i = 0; i < peakCount; i++)
                {
                    sb.Append(SEP).Append(SR("Temperature")).Append(i + 1);
                    sb.Append(SEP).Append(SR("Derivative")).Append(i + 1);
                }
                sb.AppendLine();
                foreach (var well in exper.Plate.Wells)
                {
                    var aTask = well.FindAssayTasks(x => x.Assay.Dye == dye)
                        .FirstOrDefault();
                    if (aTask != null)
                    {
                        var meltAssayResult = meltAssayResults.FirstOrDefault(x => x.DetectorName == aTask.Detector.Name);
                        if (meltAssayResult != null)
                        {
                            // The well result is assumed to exist for every well that gets a row,
                            // because its fields are read below for wells that are not omitted.
                            var wcResult = meltAssayResult.WcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                            sb.Append(well.Name).Append(SEP);
                            sb.Append(SR(aTask.TaskType)).Append(SEP);
                            sb.Append(well.SampleId).Append(SEP);
                            ExportSampleName(exper, well.SampleId, sb);
                            sb.Append(aTask.Detector.Name).Append(SEP);
                            sb.Append(dye.Name).Append(SEP);
                            if (!well.Omit)
                            {
                                // The peak count comes first, then that many pairs: temperature
                                // rounded to 2 decimals and derivative to 4.
                                sb.Append(wcResult.ValidPeakCount);
                                for (int i = 0; i < wcResult.ValidPeakCount; i++)
                                {
                                    sb.Append(SEP).Append(Math.Round(wcResult.Peaks[i].Temp, 2));
                                    sb.Append(SEP).Append(Math.Round(wcResult.Peaks[i].Derivative, 4));
                                }
                            }
                            sb.AppendLine();
                        }
                    }
                }
            }
            return sb.ToString();
        }
        #endregion
        #region 高分辨熔解曲线(HRM)
        /// <summary>
        /// 创建高分辨原始数据
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>高分辨原始数据</returns>
        private string CreateHRMRawResult(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.HRMRaw));
            // Without a Melt stage in the run program, the block is only its title line.
            var stage = exper.RunInfo.Program.Stages.FirstOrDefault(x => x.StageType == RunStageType.Melt);
            if (stage == null)
            {
                return sb.ToString();
            }
            // Each dye section starts with the "Well" label. Its remaining header cells are added
            // only when the first exported well supplies the column count.
            var usedDyes = exper.GetPlateUsedDyes();
            foreach (var dye in usedDyes)
            {
                var meltAssayResults = exper.Analysis.Result.MeltResult.AssayResults
                        .Where(x => x.ChannelIndex == dye.Channel - 1)
                        .ToArray();

                var hrmAssayResults = exper.Analysis.Result.HRMResult.AssayResults
                        .Where(x => x.ChannelIndex == dye.Channel - 1)
                        .ToArray();

                sb.Append(SR("Well"));
                // Counts the rows written for this dye; zero means the header is still open and
                // there is no first well to take the column count from.
                int count = 0;
                foreach (var well in exper.Plate.Wells)
                {
                    var hrmTask = well.FindAssayTasks(x => x.Assay.Dye == dye)
                                        .FirstOrDefault();
                    if (hrmTask != null)
                    {
                        var hrmAssayResult = hrmAssayResults.FirstOrDefault(x => x.DetectorName == hrmTask.Detector.Name);
                        if (hrmAssayResult != null)
                        {
                            var hrmWcResult = hrmAssayResult.HRMWcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                            // Repeats the lookup done for hrmTask, so it finds the same task; a
                            // row needs both an HRM result and a melt result for the detector.
                            var aTask = well.FindAssayTasks(x => x.Assay.Dye == dye)
                                        .FirstOrDefault();
                            if (aTask != null)
                            {
                                var meltAssayResult = meltAssayResults.FirstOrDefault(x => x.DetectorName == aTask.Detector.Name);
                                if (meltAssayResult != null)
                                {
                                    var meltWcResult = meltAssayResult.WcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                                    // The column count comes from the first exported well's
                                    // TempData length. For example, 3 points give T1..T3, then
                                    // fluorescence F1..F3, then derivative D1..D3.
                                    if (count == 0)
                                    {
                                        // TempData length limits all three value groups, so the
                                        // melt Intensities and Derivatives arrays must hold at
                                        // least that many entries.
                                        for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                        {
                                            sb.Append(SEP).Append(SR("HRM.Temperature") + (i + 1));
                                        }
                                        for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                        {
                                            sb.Append(SEP).Append(SR("HRM.Fluorescence") + (i + 1));
                                        }
                                        for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                        {
                                            sb.Append(SEP).Append(SR("HRM.Derivative") + (i + 1));
                                        }
                                        sb.AppendLine();
                                    }

                                    sb.Append(well.Name);
                                    if (!well.Omit)
                                    {
                                        for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                        {
                                            sb.Append(SEP).Append(Math.Round(hrmWcResult.TempData[i], 2));
                                        }
                                        for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                        {
                                            // Fluorescence and derivative values come from the
                                            // ordinary melt result for the same well and are
                                            // indexed position by position against the HRM
                                            // temperatures. Both are rounded to 2 decimals.
                                            sb.Append(SEP).Append(Math.Round(meltWcResult.Intensities[i], 2));
                                        }
                                        for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                        {
                                            sb.Append(SEP).Append(Math.Round(meltWcResult.Derivatives[i], 2));
                                        }
                                    }
                                    sb.AppendLine();
                                    // An omitted well still counts here, because its name line has
                                    // already been written.
                                    count++;
                                }
                            }
                        }
                    }
                }
                // With no well exported, the header label still ends its line.
                if (count == 0)
                {
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 创建高分辨归一化数据
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>高分辨归一化数据</returns>
        private string CreateHRMAlignedResult(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.HRMAligned));
            // Same layout as the raw HRM block: temperatures, then aligned fluorescence from the
            // HRM result only, with no melt results needed.
            var stage = exper.RunInfo.Program.Stages.FirstOrDefault(x => x.StageType == RunStageType.Melt);
            if (stage == null)
            {
                return sb.ToString();
            }
            var usedDyes = exper.GetPlateUsedDyes();
            foreach (var dye in usedDyes)
            {
                var hrmAssayResults = exper.Analysis.Result.HRMResult.AssayResults
                        .Where(x => x.ChannelIndex == dye.Channel - 1)
                        .ToArray();

                sb.Append(SR("Well"));
                int count = 0;
                foreach (var well in exper.Plate.Wells)
                {
                    var aTask = well.FindAssayTasks(x => x.Assay.Dye == dye)
                        .FirstOrDefault();
                    if (aTask != null)
                    {
                        var hrmAssayResult = hrmAssayResults.FirstOrDefault(x => x.DetectorName == aTask.Detector.Name);
                        if (hrmAssayResult != null)
                        {
                            var hrmWcResult = hrmAssayResult.HRMWcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                            // The header's column count is taken from the first exported well, so
                            // later wells are assumed to have the same number of temperature
                            // points.
                            if (count == 0)
                            {
                                for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                {
                                    sb.Append(SEP).Append(SR("HRM.Temperature") + (i + 1));
                                }
                                for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                {
                                    sb.Append(SEP).Append(SR("HRM.AlignedFlu") + (i + 1));
                                }
                                sb.AppendLine();
                            }

                            sb.Append(well.Name);
                            if (!well.Omit)
                            {

                                for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                {
                                    sb.Append(SEP).Append(Math.Round(hrmWcResult.TempData[i], 2));
                                }
                                for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                {
                                    // Aligned values are rounded to 4 decimals, and the
                                    // temperature list sets how many are read.
                                    sb.Append(SEP).Append(Math.Round(hrmWcResult.AlignedData[i], 4));
                                }
                            }
                            sb.AppendLine();
                            count++;
                        }
                    }
                }
                // With no well exported, the header label still ends its line.
                if (count == 0)
                {
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 创建高分辨差值数据
        /// </summary>
        /// <param name="exper">实验</param>
        /// <returns>高分辨差值数据</returns>
        private string CreateHRMDifferenceResult(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.HRMDifference));
            // Same header and row pattern as the aligned block, but the second group holds
            // difference values.
            var stage = exper.RunInfo.Program.Stages.FirstOrDefault(x => x.StageType == RunStageType.Melt);
            if (stage == null)
            {
                return sb.ToString();
            }
            var usedDyes = exper.GetPlateUsedDyes();
            foreach (var dye in usedDyes)
            {
                var hrmAssayResults = exper.Analysis.Result.HRMResult.AssayResults
                        .Where(x => x.ChannelIndex == dye.Channel - 1)
                        .ToArray();

                sb.Append(SR("Well"));
                int count = 0;
                foreach (var well in exper.Plate.Wells)
                {
                    var aTask = well.FindAssayTasks(x => x.Assay.Dye == dye)
                        .FirstOrDefault();
                    if (aTask != null)
                    {
                        var hrmAssayResult = hrmAssayResults.FirstOrDefault(x => x.DetectorName == aTask.Detector.Name);
                        if (hrmAssayResult != null)
                        {
                            var hrmWcResult = hrmAssayResult.HRMWcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                            if (count == 0)
                            {
                                for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                {
                                    sb.Append(SEP).Append(SR("HRM.Temperature") + (i + 1));
                                }
                                // The difference header always lists 11 columns, whatever the well
                                // data holds.
                                for (int i = 0; i < 11; i++)
                                {
                                    sb.Append(SEP).Append(SR("HRM.Difference") + (i + 1));
                                }
                                sb.AppendLine();
                            }

                            sb.Append(well.Name);
                            if (!well.Omit)
                            {

                                for (int i = 0; i < hrmWcResult.TempData.Count(); i++)
                                {
                                    sb.Append(SEP).Append(Math.Round(hrmWcResult.TempData[i], 2));
                                }
                                // The row writes every DifferenceData value, rounded to 4
                                // decimals; its count comes from that array, not from the header
                                // or TempData.
                                for (int i = 0; i < hrmWcResult.DifferenceData.Count(); i++)
                                {
                                    sb.Append(SEP).Append(Math.Round(hrmWcResult.DifferenceData[i], 4));
                                }
                            }
                            sb.AppendLine();
                            count++;
                        }
                    }
                }
                // With no well exported, the header label still ends its line.
                if (count == 0)
                {
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        #endregion


        #endregion
        #region 多语言读取

        /// <summary>
        /// 从语言文件读取
        /// </summary>
        /// <param name="key">关键字</param>
        /// <returns>文本内容</returns>
        private static string SR(string key)
        {
            // Every text key is read under the "ExportToText." prefix, so "Well" is looked up as
            // "ExportToText.Well".
            return I18nHelper.GetMessage("ExportToText." + key);
        }
        /// <summary>
        /// 从语言文件读取
        /// </summary>
        /// <param name="item">导出分析结果文件类型</param>
        /// <returns>文本内容</returns>
        public static String SR(ExperExportItems item)
        {
            // Public so that callers can get the same localized name of an export kind that heads
            // its block; the key uses the enum member name.
            return I18nHelper.GetMessage("ExportToText.ExperExportItems." + item.ToString());
        }
        /// <summary>
        /// 从语言文件读取
        /// </summary>
        /// <param name="item">分型项目</param>
        /// <returns>文本内容</returns>
        private static String SR(AssayTaskType item)
        {
            // Task types are localized by enum member name under the AssayTaskType key group.
            return I18nHelper.GetMessage("ExportToText.AssayTaskType." + item.ToString());
        }
        /// <summary>
        /// 从语言文件读取
        /// </summary>
        /// <param name="item">基因型</param>
        /// <returns>文本内容</returns>
        private static String SR(SnpGenotype item)
        {
            // Genotypes are localized by enum member name under the SnpGenotype key group.
            return I18nHelper.GetMessage("ExportToText.SnpGenotype." + item.ToString());
        }
        #endregion
        #region 其他工具方法
        /// <summary>
        /// Writes nothing when the SampleName column is off. When it is on, this always writes
        /// exactly one cell and its separator, even with a blank id or an unknown sample, so the
        /// later columns stay in line.
        /// </summary>
        private void ExportSampleName(Experiment exper, string sampleId, StringBuilder sb)
        {
            if (_isSampleNameExported)
            {
                if (!string.IsNullOrEmpty(sampleId))
                {
                    var sample = exper.Sample_Collection.FirstOrDefault(x => x.SampleId == sampleId);
                    // The cell is left empty when no sample has this id, or when the stored name
                    // is exactly a single backspace character.
                    if (sample != null && sample.SampleName != "\b")
                    {
                        sb.Append(sample.SampleName);
                    }
                }
                sb.Append(SEP);
            }
        }
        /// <summary>
        /// 获取强度值
        /// </summary>
        /// <param name="flrData">原始数据项</param>
        /// <param name="channelIndex">通道index</param>
        /// <param name="wellIndex">孔位索引</param>
        /// <returns>强度值</returns>
        private double GetIntensity(RawFlrData flrData, int channelIndex, int wellIndex)
        {
            // Both arrays are indexed by channel first and then well; the flag chosen at
            // construction decides which array is used for every raw-data export.
            if (_exportNoSmoothData)
            {
                return flrData.RawIntensities[channelIndex][wellIndex];
            }
            return flrData.Intensities[channelIndex][wellIndex];
        }
        /// <summary>
        /// 创建定量扩增曲线数据
        /// </summary>
        /// <param name="exper">实验</param>
        private string CreateAmplifyData(Experiment exper)
        {
            var sb = new StringBuilder();
            sb.AppendLine(SR(ExperExportItems.QuanAmpData));
            // 当前实验中使用到的染料
            var usedDyes = exper.GetPlateUsedDyes();
            // Only used for the header's numbered cycle columns; the data rows below take their
            // length from the analysis intensities instead.
            var cycleCount = exper.RawData.Where(x => exper.RunInfo.Program.Stages[x.StageIndex].StageType != RunStageType.Melt).ToArray().Count();

            foreach (var dye in usedDyes)
            {
                sb.AppendLine();
                sb.Append(SR("Well")).Append(SEP);
                sb.Append(SR("Task")).Append(SEP);
                sb.Append(SR("SampleID")).Append(SEP);
                if (_isSampleNameExported)
                {
                    sb.Append(SR("SampleName")).Append(SEP);
                }
                sb.Append(SR("StdConcentration")).Append(SEP);
                sb.Append(SR("Target")).Append(SEP);
                sb.Append(SR("Dye"));
                for (int i = 0; i < cycleCount; i++)
                {
                    sb.Append(SEP).Append(i + 1);
                }
                sb.AppendLine();
                foreach (var well in exper.Plate.Wells)
                {
                    var task = well.FindAssayTasks(x => x.Assay.Dye == dye).FirstOrDefault();
                    if (task != null)
                    {
                        // Curve values come from the analysis' CtData for this channel and well,
                        // not from RawData, so the smoothing flag has no effect on this block.
                        var intensities = exper.Analysis.CtData.GetIntensities(task.ChannelIndex, well.WellIndex);
                        // Wells whose channel has no computed curve produce no row, even when they
                        // have a task with this dye.
                        if (intensities != null)
                        {
                            sb.Append(well.Name).Append(SEP);
                            sb.Append(SR(task.TaskType)).Append(SEP);
                            sb.Append(well.SampleId).Append(SEP);
                            ExportSampleName(exper, well.SampleId, sb);
                            sb.Append((task.IsNeedKnownConcentration ? ConcentrationHelper.Format(task.KnownConcentration) : string.Empty)
).Append(SEP);
                            sb.Append(task.Detector.Name).Append(SEP);
                            sb.Append(dye.Name);
                            // The row holds as many values as the intensity array has; it is not
                            // trimmed or padded to the header's cycle count.
                            for (int i = 0; i < intensities.Count(); i++)
                            {
                                sb.Append(SEP).Append(intensities[i]);
                            }
                            sb.AppendLine();
                        }
                    }
                }
            }
            return sb.ToString();
        }
        #endregion
        /// <summary>分隔符</summary>
        const string SEP = "\t";
    }
}
