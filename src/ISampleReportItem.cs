/*
 * One sample's report entry: string values read and written by column name, plus the underlying
 * report item and the sample's AQ assay results.
 */
using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public interface ISampleReportItem
    {
        String GetValue(String columnName);

        void SetValue(String columnName, String value);

        /// <summary>
        /// 报告
        /// </summary>
        ExperReportItem Report { get; }

        /// <summary>
        /// 保存这个样本的AQ测定的结果
        /// </summary>
        AqReportAssayModel[] AqTestItems { get;  }
    }
}
