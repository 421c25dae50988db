/*
 * Static, application-wide state for X-axis adjustment: a running flag and a callback that
 * receives the result as a two-dimensional int array.
 */
using System;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services
{
    public static class InstrumentControlHelper
    {
        /// <summary>
        /// 调整X轴正在运行标志
        /// </summary>
        public static bool AdjustingXAxis {get;set;}
        /// <summary>
        /// 当调整X轴完成时的回调。
        /// </summary>
        public static Action<int[,]> AdjustXAxisResultCallback = null;
    }
}
