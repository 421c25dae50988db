namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 模板荧光增益参考值
    /// </summary>
    public class TemplateReferenceGain
    {
        /// <summary>
        /// 模板的分类
        /// </summary>
        public string TemplateCategory { get; set; }
        /// <summary>
        /// 模板的名称
        /// </summary>
        public string TemplateName { get; set; }
        /// <summary>
        /// 荧光增益参考值
        /// </summary>
        public byte[] Gains { get; set; }
    }
}
