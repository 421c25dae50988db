/*
 * Data source behind inspection-sheet reports, supplying field values by name,
 * absolute-quantification result tables, amplification, melt and SNP typing curves, and plot Y
 * minimums. Tables, curves and minimums are picked by a tag string. SetCurrentInspectionSheet
 * picks one of InspectionSheetCount sheets, since each sheet can differ.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using System.Collections.Generic;
using System.Data;

namespace PellaRa.LineGene.Services.Reports
{
    /// <summary>
    /// 养检报告数据的获取提供者,作为报告单与数据源的中间层，来隔望具体类型数据源对报告的影响。
    /// </summary>
    interface IInspectionSheetValueProvider
    {
        string GetDataFieldValue(string name);

        /// <summary>
        /// 暂时是选择显示一个Well的，后续可能是选择显示1-4个Well。
        /// </summary>
        int OffsetHeight { get; set; }

        /// <summary>
        /// 暂时是选择显示一个Well的，后续可能是选择显示1-4个Well。
        /// </summary>
        int OffsetWidth { get; set; }

        /// <summary>
        /// Takes the wanted column names along with the tag and returns the result as a DataTable.
        /// </summary>
        DataTable GetAbsoluteTestResult(string tag, string[] columnNames);

        IEnumerable<LineCurveData> GetAmplificationCurve(string tag);

        IEnumerable<LineCurveData> GetMeltAmplificationCurve(string tag);

        IEnumerable<LineCurveData> GetSnpTypingCurve(string tag);

        /// <summary>
        /// Lower Y bound for the plot identified by the tag.
        /// </summary>
        double GetPlotYMin(string tag);


        /// <summary>
        /// 实验类型
        /// </summary>
        ExperimentType ExperType { get; }

        /// <summary>
        /// 每一个inspection sheet都可以不一样，所以需要选择
        /// </summary>
        /// <param name="index"></param>
        void SetCurrentInspectionSheet(int index);

        int InspectionSheetCount { get; }
    }
}
