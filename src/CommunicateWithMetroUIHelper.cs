/*
 * Exchanges state with a separate MetroUI process through files in a shared communication
 * directory from CommunicationPathHelper. BackToMetroUI writes the requested page name into a
 * fixed request file and hands that file to Process.Start. The running-experiment file records
 * "processId,experimentName": InstatanceRunningExperStart writes it, GetRunningExperInfo parses
 * it, and InstatanceRunningExperStop uses that parse to delete the file only for the process that
 * wrote it. The three running-experiment methods log exceptions instead of throwing; BackToMetroUI
 * lets them propagate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 与MetroUI进程进行通讯。
    /// </summary>
    public class CommunicateWithMetroUIHelper
    {
        /// <summary>
        /// 从MetroUI传过来的文件后缀名。
        /// </summary>
        public const string FROM_METROUI_EXT = "fqx";
        /// <summary>
        /// 打开metroUI文件名
        /// </summary>
        private const string OPEN_METRO_FILE_NAME = "OpenMetroUI.fqy";
        /// <summary>
        /// 正在运行的实验实例保存文件
        /// </summary>
        private const string RUNNING_EXPER_INSTANCE_FILE_NAME = "RunningExperInstance.txt";
        /// <summary>
        /// 目标界面：主界面
        /// </summary>
        public const string TARGET_PAGE_MAIN = "main";
        /// <summary>
        /// 目标界面：实验模板
        /// </summary>
        public const string TARGET_PAGE_TEMPLATE = "template";

        /// <summary>
        /// Page name for the recently-used-files view, passed to BackToMetroUI like the other
        /// TARGET_PAGE values.
        /// </summary>
        public const string TARGET_PAGE_RECENTLY_FILE = "recently_file";

        /// <summary>
        /// 回到MetroUI界面。
        /// </summary>
        /// <param name="targetPage">目标界面</param>
        public static void BackToMetroUI(string targetPage)
        {

            string filePath = Path.Combine(CommunicationPathHelper.GetCommunicationPath(), OPEN_METRO_FILE_NAME);
            // FileMode.Create truncates any earlier request, so the file holds only the latest
            // page name.
            using (Stream fs = new FileStream(filePath, FileMode.Create))
            {
                // Encoding.UTF8.GetBytes writes no byte-order mark, so the file holds only the
                // page name's bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(targetPage);
                fs.Write(bytes, 0, bytes.Count());
            }
            // Process.Start receives the data file itself rather than an executable.
            Process.Start(filePath);
        }

        /// <summary>
        /// 实例化正在运行的实验开始。
        /// </summary>
        /// <param name="experName"></param>
        public static void InstatanceRunningExperStart(string experName)
        {
            try
            {
                string instanceFilePath = Path.Combine(CommunicationPathHelper.GetCommunicationPath(), RUNNING_EXPER_INSTANCE_FILE_NAME);
                Process curProcess = Process.GetCurrentProcess();
                using (FileStream writer = new FileStream(instanceFilePath, FileMode.Create))
                {
                    // For process 4120 and experiment "A", the file holds "4120,A"; the process id
                    // lets Stop tell which instance owns the record.
                    string content = curProcess.Id.ToString() + "," + experName;
                    byte[] bytes = Encoding.UTF8.GetBytes(content);
                    writer.Write(bytes, 0, bytes.Count());
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
            }
        }
        /// <summary>
        /// 实例化正在运行的实验结束。
        /// </summary>
        public static void InstatanceRunningExperStop()
        {
            try
            {
                string instanceFilePath = Path.Combine(CommunicationPathHelper.GetCommunicationPath(), RUNNING_EXPER_INSTANCE_FILE_NAME);
                if (File.Exists(instanceFilePath))
                {
                    Process curProcess = Process.GetCurrentProcess();
                    string[] infos = GetRunningExperInfo();
                    // infos is null when reading fails, and has one element when the line has no
                    // comma; both cases leave the file in place.
                    if (infos != null && infos.Length == 2)
                    {
                        // Only the process that wrote the record deletes it, so another instance's
                        // record is not erased.
                        if (curProcess.Id.ToString().Equals(infos[0]))
                        {
                            File.Delete(instanceFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
            }
        }
        /// <summary>
        /// 获取正在运行实验信息。
        /// </summary>
        public static string[] GetRunningExperInfo()
        {
            string[] infos = null;
            try
            {
                string instanceFilePath = Path.Combine(CommunicationPathHelper.GetCommunicationPath(), RUNNING_EXPER_INSTANCE_FILE_NAME);
                if (File.Exists(instanceFilePath))
                {
                    using (StreamReader reader = new StreamReader(instanceFilePath))
                    {
                        // Only the first line is read and split at its first comma, so a name
                        // may hold commas. Any failure, including an empty file, is logged and
                        // null is returned.
                        infos = reader.ReadLine().Trim().Split(new[] { ',' }, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
            }
            // Null when the file is absent or could not be read; otherwise one or two elements.
            return infos;
        }
    }
}
