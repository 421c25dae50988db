using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 相对定量结果
    /// </summary>
    public class RelativeQuanResult
    {
        /// <summary>
        /// Max, Min and Avg describe this sample's relative quantification for this detector.
        /// </summary>
        public Sample Sample { get; set; }
        public Detector Detector { get; set; }

        /// <summary>
        /// 样本相对定量最大值
        /// </summary>
        public double Max { get; set; }
        /// <summary>
        /// 样本相对定量最小值
        /// </summary>
        public double Min { get; set; }
        /// <summary>
        /// 样本相对定量均值
        /// </summary>
        public double Avg { get; set; }
    }
}
