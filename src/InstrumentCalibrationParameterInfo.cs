using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 定量结果校准参数信息
    /// </summary>
    public class InstrumentCalibrationParameterInfo
    {
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNo
        {
            get;
            set;
        }

        /// <summary>
        /// 定量相关校准参数类型
        /// </summary>
        public InstrumentCalibrationParameterKind Kind
        {
            get;
            set;
        }

        /// <summary>
        /// 参数类型对应的数据
        /// </summary>
        public object Data
        {
            get;
            set;
        }
    }
}
