/*
 * Moves instrument calibration parameters between the application's per-serial config folders and
 * zip packages or single calibration files. Export serializes the enabled crosstalk and proportion
 * models into entries under a serial-number folder and adds the raw basegain.ini when it exists.
 * Import walks package entries or single files. Gain files are copied straight into the config
 * directory during extraction. Other entries are type-detected and wrapped in info objects that
 * carry the serial number from their properties. ImportInstrumentCalibrationParameters later
 * writes each info object to the per-serial file of its kind.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 校准参数导入导出助手
    /// </summary>
    public static class CalibrationParameterHelper
    {
        #region 导出

        /// <summary>
        /// 导出实验中的校准参数
        /// </summary>
        /// <param name="zipPath">zip文件路径</param>
        /// <param name="exper">实验</param>
        public static void ExportCalibrationParameters(string zipPath, Experiment exper)
        {
            // FileMode.Create overwrites an existing package; the zip stream is disposed before
            // the file stream.
            using (FileStream zipFile = new FileStream(zipPath, FileMode.Create))
            using (var packageZip = new ZipOutputStream(zipFile))
            {
                // The file extension comes from the localized message resources, as it does on
                // import.
                string calExt = I18nHelper.GetMessage("CalibrationFileExt");

                //串扰参数
                if (exper.Calibration.CrosstalkEnabled)
                {
                    // Entries sit under a folder named after the serial number, which the gain
                    // import later uses as a fallback serial.
                    AddEntry(packageZip, exper.Calibration.Crosstalk, exper.RunInfo.SerialNo, exper.RunInfo.SerialNo + "/intercross" + calExt);
                }

                //校正比例系数
                if (exper.Calibration.FlrProportionEnabled)
                {
                    AddEntry(packageZip, exper.Calibration.FlrProportion, exper.RunInfo.SerialNo, exper.RunInfo.SerialNo + "/proportion" + calExt);
                }

                //还原基本增益值
                CopyGainToZip(exper, packageZip);

                // Finish writes the zip central directory; without it the package cannot be read
                // back.
                packageZip.Finish();
            }
        }

        /// <summary>
        /// 讲基本增益值拷贝到压缩包中
        /// </summary>
        /// <param name="exper"></param>
        /// <param name="zip"></param>
        private static void CopyGainToZip(Experiment exper, ZipOutputStream zip)
        {
            //定义增益路径
            string sourceFileName = Path.Combine(Path.Combine(AppHelper.Config.GetConfigDir(), exper.RunInfo.SerialNo), "basegain.ini");
            //将增益值拷贝到压缩路径中
            if (File.Exists(sourceFileName))
            {
                using (FileStream fileStreamIn = File.OpenRead(sourceFileName))
                {
                    //压缩
                    ZipEntry entry = new ZipEntry(exper.RunInfo.SerialNo + "/basegain.ini");
                    // The entry size is set from the source length before PutNextEntry.
                    entry.Size = fileStreamIn.Length;
                    entry.DateTime = DateTime.Now;
                    zip.PutNextEntry(entry);

                    //写文件流
                    byte[] buffer = new byte[4096];
                    StreamUtils.Copy(fileStreamIn, zip, buffer);
                }
            }
        }

        #endregion

        #region 导入

        /// <summary>
        /// 获取仪器校准参数信息
        /// </summary>
        /// <param name="filePaths"></param>
        /// <returns></returns>
        public static IEnumerable<InstrumentCalibrationParameterInfo> ExtractInstrumentCalibrationParameters(string[] filePaths)
        {
            var result = new List<InstrumentCalibrationParameterInfo>();

            foreach (var filePath in filePaths)
            {
                // The path is lowercased before being compared with the resource extension.
                if (filePath.ToLower().EndsWith(I18nHelper.GetMessage("CalibrationZipFileExt")))
                {
                    using (ZipInputStream packageZip = new ZipInputStream(File.OpenRead(filePath)))
                    {
                        ZipEntry entry;
                        while ((entry = packageZip.GetNextEntry()) != null)
                        {
                            // Entries ending in a separator are directory entries and carry no
                            // data.
                            if (!String.IsNullOrEmpty(entry.Name) && !entry.Name.EndsWith("//")
                                && !entry.Name.EndsWith(@"\") && !entry.Name.EndsWith("/"))
                            {
                                // The last segment is the file name; the one before it, if any, is
                                // the folder used as a serial number.
                                List<string> pathList = entry.Name.Split('/').ToList();//取得文件名
                                //拆分导入，获取增益文件
                                if (pathList.Last() == "basegain.ini")
                                {
                                    // The gain entry is written to a uniquely named temp folder,
                                    // because SetGainConfig takes a file path.
                                    string folderFromUnZip = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                                    Directory.CreateDirectory(folderFromUnZip);
                                    string gainFilePath = Path.Combine(folderFromUnZip, "basegain.ini");
                                    using (FileStream gainFile = File.Create(gainFilePath))
                                    {
                                        StreamUtils.Copy(packageZip, gainFile, new byte[4096]);
                                    }
                                    // After this call, the static GainSettingConfig.SerialNo
                                    // decides where the file is copied; the folder name in the
                                    // package is only the fallback.
                                    GainSettingConfig.SetGainConfig(gainFilePath);//设置增益
                                    if (!String.IsNullOrEmpty(GainSettingConfig.SerialNo))
                                    {
                                        // Accepts only a single folder name, so the serial is used
                                        // as one directory level under the config directory.
                                        if (IsFolderName(GainSettingConfig.SerialNo))
                                        {
                                            // File.Exists is false for a directory, so
                                            // CreateDirectory runs each time; it does nothing when
                                            // the folder already exists.
                                            if (!File.Exists(Path.Combine(AppHelper.Config.GetConfigDir(), GainSettingConfig.SerialNo)))
                                            {
                                                Directory.CreateDirectory(Path.Combine(AppHelper.Config.GetConfigDir(), GainSettingConfig.SerialNo));
                                            }
                                            // Overwrites any existing basegain.ini for that
                                            // serial.
                                            File.Copy(gainFilePath, Path.Combine(AppHelper.Config.GetConfigDir(), GainSettingConfig.SerialNo, "basegain.ini"), true);
                                        }
                                    }
                                    else if (pathList.Count > 1 && IsFolderName(pathList[pathList.Count - 2]))
                                    {
                                        //直接取解压增益文件夹的上一级文件夹作为序列号文件夹
                                        string foldertoUnZip = Path.Combine(AppHelper.Config.GetConfigDir(), pathList[pathList.Count - 2]);
                                        if (!File.Exists(foldertoUnZip))
                                        {
                                            Directory.CreateDirectory(foldertoUnZip);
                                        }
                                        File.Copy(gainFilePath, Path.Combine(foldertoUnZip, "basegain.ini"), true);
                                    }
                                    // The temp folder is removed recursively once the gain file
                                    // has been copied.
                                    DirectoryInfo dir = new DirectoryInfo(folderFromUnZip);
                                    dir.Delete(true);//增益解压完成后，把解压的文件夹删除
                                    // Gain entries are not model files, so they skip the parsing
                                    // below.
                                    continue;
                                }

                                //导入剩余参数
                                byte[] buffer = new byte[entry.Size];
                                // Reads exactly entry.Size bytes, the size recorded in the entry
                                // header, before handing them to the type detector.
                                StreamUtils.ReadFully(packageZip, buffer);

                                var info = default(InstrumentCalibrationParameterInfo);
                                using (MemoryStream ms = new MemoryStream(buffer))
                                {
                                    info = CreateInstrumentCalibrationParameterInfo(ms);
                                }

                                // A null result means the model had no SerialNo property, so the
                                // entry is skipped.
                                if (info == null || info.SerialNo == null)
                                {
                                    continue;
                                }

                                result.Add(info);
                            }
                        }
                    }
                }
                else if (filePath.ToLower().EndsWith(I18nHelper.GetMessage("CalibrationFileExt")))
                {
                    // A standalone calibration file is parsed directly from disk.
                    using (FileStream fileStream = File.OpenRead(filePath))
                    {
                        InstrumentCalibrationParameterInfo instrumentCalibrationParameterInfo = CreateInstrumentCalibrationParameterInfo(fileStream);
                        if (instrumentCalibrationParameterInfo != null)
                        {
                            result.Add(instrumentCalibrationParameterInfo);
                        }
                    }
                }
                else
                {
                    // Any other extension aborts the whole extraction, and entries collected so
                    // far are not returned.
                    throw new NotImplementedException(filePath);
                }
            }

            return result;
        }

        /// <summary>
        /// 解压功能(将压缩文件manual.zip解压到指定目录fileToUnZip)
        /// </summary>
        /// <param name="fileFromUnZip">待解压完整路径</param>
        /// <param name="fileToUnZip">解压后的文件存放路径</param>
        public static void UnZip(string fileFromUnZip, string fileToUnZip)
        {
            //创建压缩文件对象 ZipInputStream  如果有密码需指定密码 
            ZipInputStream zipStream = new ZipInputStream(File.OpenRead(fileFromUnZip));
            // Only the file name of each entry is used, so files are written without their archive
            // subfolders.
            ZipEntry entry;
            //遍历压缩文件
            while ((entry = zipStream.GetNextEntry()) != null)
            {
                fileToUnZip = fileToUnZip + "\\";
                string fileName = Path.GetFileName(entry.Name);
                string fileNameUrl = Path.GetDirectoryName(fileToUnZip) + @"\";
                //如果文件名有效，写入文件 
                if (fileName != String.Empty)
                {
                    FileStream streamWriter = File.Create(fileNameUrl + fileName);
                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        // Read returns 0 at the end of the current entry, which ends the copy for
                        // that file.
                        size = zipStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                }
            }
            zipStream.Close();
        }

        #endregion

        /// <summary>
        /// 将校准参数批量导入到仪器校准参数库
        /// </summary>
        /// <param name="parameters">仪器校准参数列表</param>
        public static void ImportInstrumentCalibrationParameters(IEnumerable<InstrumentCalibrationParameterInfo> parameters)
        {
            // A null list imports nothing.
            if (parameters == null)
            {
                return;
            }

            foreach (var param in parameters)
            {
                // Each cast matches the Data type that CreateInstrumentCalibrationParameterInfo2
                // pairs with the same kind.
                if (param.Kind == InstrumentCalibrationParameterKind.Baseline)
                {
                    //基线校正
                    var bgData = (ModelFile2Data<CaliBackground>)param.Data;
                    AppHelper.ConfigFile.GetBaselineFile(param.SerialNo).Save(bgData.Model, bgData.Properties);
                }
                else if (param.Kind == InstrumentCalibrationParameterKind.Crosstalk)
                {
                    //串扰校正
                    var crosstalkData = (ModelFile2Data<CaliCrosstalk>)param.Data;
                    AppHelper.ConfigFile.GetCrosstalkFile(param.SerialNo).Save(crosstalkData.Model, crosstalkData.Properties);
                }
                else if (param.Kind == InstrumentCalibrationParameterKind.FlrProportion)
                {
                    //比例系数校准
                    var flrProData = (ModelFile2Data<CaliFlrProportion>)param.Data;
                    AppHelper.ConfigFile.GetFlrProportionFile(param.SerialNo).Save(flrProData.Model, flrProData.Properties);
                }
                else if (param.Kind == InstrumentCalibrationParameterKind.ReferenceGain)
                {
                    //每个机器都有自己的参考增益文件，不能导出和导入
                }
                else
                {
                    // An unknown kind throws, leaving earlier parameters in the list already
                    // saved.
                    throw new NotImplementedException(param.Kind.ToString());
                }
            }
        }

        #region 私有方法

        /// <summary>
        /// 判断是否为单级文件夹名称
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns></returns>
        private static bool IsFolderName(string name)
        {
            // Rejects empty names, ".", "..", and names with characters invalid in a file name.
            return !String.IsNullOrEmpty(name) && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// 添加校准参数文件到包中
        /// </summary>
        /// <typeparam name="T">校准参数类型</typeparam>
        /// <param name="zip">块类文件</param>
        /// <param name="model">校准参数模型</param>
        /// <param name="serialNo">序列号</param>
        /// <param name="entryName">包中的文件名</param>
        private static void AddEntry<T>(ZipOutputStream zip, T model, string serialNo, string entryName)
            where T : class, System.Runtime.Serialization.ISerializable
        {
            //校准参数转为二进制文件
            IModelFile2<T> modelFile = ModelFileHelper.CreateModelFile2<T>(Path.GetTempFileName());

            // The SerialNo property is what import reads back to identify the instrument.
            StringProperties properties = new StringProperties();
            properties.Add("SerialNo", serialNo);

            // The model is serialized to a temp file, copied into the package, then deleted.
            modelFile.Save(model, properties);

            //将文件拷贝到zip
            using (FileStream fileStreamIn = File.OpenRead(modelFile.FilePath))
            {
                ZipEntry entry = new ZipEntry(entryName);
                entry.Size = fileStreamIn.Length;
                entry.DateTime = DateTime.Now;
                zip.PutNextEntry(entry);

                byte[] buffer = new byte[4096];
                StreamUtils.Copy(fileStreamIn, zip, buffer);
            }

            //删除临时文件
            FileHelper.Delete(modelFile.FilePath);
        }

        /// <summary>
        /// 创建仪器校准参数信息
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <returns>仪器校准参数信息</returns>
        private static InstrumentCalibrationParameterInfo CreateInstrumentCalibrationParameterInfo(Stream stream)
        {
            //识别类型
            var type = ModelFileHelper.DetectModelType(stream);

            // The detected type chooses both the generic serializer and the parameter kind.
            if (type == typeof(CaliBackground))
            {
                return CreateInstrumentCalibrationParameterInfo2<CaliBackground>(stream, InstrumentCalibrationParameterKind.Baseline);
            }
            else if (type == typeof(CaliCrosstalk))
            {
                return CreateInstrumentCalibrationParameterInfo2<CaliCrosstalk>(stream, InstrumentCalibrationParameterKind.Crosstalk);
            }
            else if (type == typeof(CaliFlrProportion))
            {
                return CreateInstrumentCalibrationParameterInfo2<CaliFlrProportion>(stream, InstrumentCalibrationParameterKind.FlrProportion);
            }
            else if (type == typeof(MeasuredReferenceGain))
            {
                return CreateInstrumentCalibrationParameterInfo2<MeasuredReferenceGain>(stream, InstrumentCalibrationParameterKind.ReferenceGain);
            }
            else
            {
                // Unrecognized content throws, which stops ExtractInstrumentCalibrationParameters
                // for all files.
                throw new NotImplementedException(type == null ? "null" : type.FullName);
            }
        }

        /// <summary>
        /// 创建仪器校准参数信息2
        /// </summary>
        /// <typeparam name="T">校准参数类型</typeparam>
        /// <param name="stream">文件流</param>
        /// <param name="kind">仪器校准参数种类</param>
        /// <returns></returns>
        private static InstrumentCalibrationParameterInfo CreateInstrumentCalibrationParameterInfo2<T>(Stream stream,
            InstrumentCalibrationParameterKind kind) where T : class, System.Runtime.Serialization.ISerializable
        {
            //load
            var serializer = new ModelSerializer<T>(ModelFileHelper.GetModelFlag(typeof(T)));

            StringProperties properties = null;
            // Load returns the deserialized model and fills properties from the same stream.
            var model = serializer.Load(stream, out properties);

            // Returns null without a serial number, and callers skip such results.
            if (string.IsNullOrEmpty(properties.Get("SerialNo")))
            {
                return null;
            }

            return new InstrumentCalibrationParameterInfo()
            {
                SerialNo = properties.Get("SerialNo"),
                Kind = kind,
                Data = new ModelFile2Data<T>(model, properties)
            };
        }

        #endregion
    }
}
