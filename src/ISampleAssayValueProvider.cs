/*
 * SetSampleAssay selects the sample and assay pair whose value for a given column definition
 * GetColumnValue then returns as a string.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 获取样本的样本或测定列信息提供者。
    /// </summary>
    public interface ISampleAssayValueProvider
    {
        void SetSampleAssay(Sample sample, Assay assay);

        string GetColumnValue(ColumnDef column);
    }
}
