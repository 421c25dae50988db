/*
 * Reads a one-line, comma-separated command written by MetroUI and turns it into a MetroCommand
 * holding a command, a parameter and an optional plate type. A missing file, an empty first line,
 * fewer than two fields or an IOException all give null. MetroCommand lists the constant values
 * those fields are compared against.
 */
using PellaRa.LineGene.Commons.Log;
using System.IO;
using System.Text;

namespace PellaRa.LineGene.Services
{
    public class MetroCommandHelper
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 解析MetroUI生成的命令，只有一行文本，由逗号分隔。
        /// </summary>
        /// <param name="filePath">MetroUI输出的命令的文件。</param>
        /// <returns></returns>
        public static MetroCommand ParseMetroCommand(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                // FileShare.Read still lets other processes read the file; the stream is closed
                // when the StreamReader is disposed.
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                string content = string.Empty;
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                    // Only the first line is read; any further lines are ignored.
                    content = sr.ReadLine();
                }
                if (string.IsNullOrEmpty(content))
                {
                    return null;
                }
                return GetMetroCommandByString(content);
            }
            catch (IOException ex)
            {
                logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// 从文件文本行中得到Metro命令
        /// </summary>
        /// <param name="fileContent">文件中的文本行。</param>
        /// <returns></returns>
        private static MetroCommand GetMetroCommandByString(string fileContent)
        {
            // "OPEN,RELATIVE,9600" gives Command "OPEN", Parameter "RELATIVE" and PlateType
            // "9600"; fields beyond the third are ignored, and each field is trimmed but its case
            // is left unchanged.
            string[] infos = fileContent.Split(',');
            if (infos.Length < 2)
            {
                return null;
            }
            MetroCommand cmd = new MetroCommand();
            cmd.Command = infos[0].Trim();
            cmd.Parameter = infos[1].Trim();
            if (infos.Length > 2)
            {
                cmd.PlateType = infos[2].Trim();
            }
            return cmd;
        }
    }

    public class MetroCommand
    {
        public const string OPEN_COMMAND = "OPEN";
        public const string NEW_COMMAND = "NEW";
        public const string SEE_COMMAND = "SEE";
        public const string UPGRADE_COMMAND = "UPGRADE";

        public const string EXPERIMENT_ABSOLUTE = "ABSOLUTE";
        public const string EXPERIMENT_RELATIVE = "RELATIVE";
        public const string EXPERIMENT_SNP = "SNP";
        public const string EXPERIMENT_HRM = "HRM";
        public const string EXPERIMENT_CROSSTALKTEST = "CROSSTALK_TEST";
        public const string EXPERIMENT_GENE_STUDY = "GENE_STUDY";
        public const string RUNNING_EXPERIMENT = "RUNNING_EXPERIMENT";
        public const string FIRMWARE_UPGRADE = "FIRMWARE";
        /// <summary>
        /// 种板类型:4800
        /// </summary>
        public const string PLATE_TYPE_4800 = "4800";
        /// <summary>
        /// 种板类型:9600
        /// </summary>
        public const string PLATE_TYPE_9600 = "9600";
        /// <summary>
        /// 种板类型:1600孔
        /// </summary>
        public const string PLATE_TYPE_1600 = "1600";
        /// <summary>
        /// 命令。
        /// </summary>
        public string Command;
        /// <summary>
        /// 参数。不同命令，含义不同。
        /// </summary>
        public string Parameter;
        /// <summary>
        /// 板类型
        /// </summary>
        public string PlateType;

        public MetroCommand()
        {

        }
    }
}
