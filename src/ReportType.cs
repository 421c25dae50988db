namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Report kinds, with explicit values so existing numbers keep their meaning.
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// 未确定
        /// </summary>
        Unsetted = 0,
        /// <summary>
        /// 绝对定量
        /// </summary>
        Absolute = 1,
        /// <summary>
        /// SNP基因型
        /// </summary>
        Snp = 2,
        /// <summary>
        /// 熔解曲线分型
        /// </summary>
        Melt = 3,
        /// <summary>
        /// 自定义分析报告1
        /// </summary>
        Custom1 = 4,
    }
}
