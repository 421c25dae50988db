/*
 * Snaps stored minimum-intensity values for the run, quantitative-analysis and melt-analysis plots
 * to the nearest entry in a fixed list of choices. Each getter reads its value from the view state
 * and snaps it. The setters store whatever they are given, so an off-list value is corrected only
 * when it is read back.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class AmplificationPlotMinIntensityHelper
    {
        /// <summary>
        /// 500 is not one of the listed choices, so passing it through GetValidIntensity would
        /// return 1000.
        /// </summary>
        public static int AutoFitMinIntensity = 500;

        /// <summary>
        /// A new array is built on each call, ordered from largest to smallest; GetValidIntensity
        /// depends on this order to break ties.
        /// </summary>
        public static int[] GetAllIntenisties()
        {
            return new int[] { 40000, 20000, 10000, 8000, 6000, 4000, 2000, 1000 };
        }

        public static int GetIntensityForRun(ViewState viewState)
        {
            int minIntensity = ViewStateHelper.GetMinIntensityForRunAmplificationPlot(viewState);
            return GetValidIntensity(minIntensity);
        }

        public static void SetIntensityForRun(ViewState viewState, int minIntensity)
        {
            ViewStateHelper.SetMinIntensityForRunAmplificationPlot(viewState, minIntensity);
        }

        public static int GetIntensityForQuanAnalysis(ViewState viewState)
        {
            int minIntensity = ViewStateHelper.GetMinIntensityForAnalysisAmplificationPlot(viewState);
            return GetValidIntensity(minIntensity);
        }

        public static void SetIntensityForQuanAnalysis(ViewState viewState, int minIntensity)
        {
            ViewStateHelper.SetMinIntensityForAnalysisAmplificationPlot(viewState, minIntensity);
        }

        public static int GetIntensityForMeltAnalysis(ViewState viewState)
        {
            int minIntensity = ViewStateHelper.GetMinIntensityForAnalysisMeltPlot(viewState);
            return GetValidIntensity(minIntensity);
        }

        public static void SetIntensityForMeltAnalysis(ViewState viewState, int minIntensity)
        {
            ViewStateHelper.SetMinIntensityForAnalysisMeltPlot(viewState, minIntensity);
        }

        private static int GetValidIntensity(int minIntensity)
        {
            // Zero is returned unchanged rather than snapped to a listed value.
            if (minIntensity == 0)
            {
                return minIntensity;
            }
            else
            {
                // The nearest value is found by absolute difference. OrderBy is stable, so a tie
                // goes to the larger value, which is listed first: 7000 gives 8000, 300 gives 1000
                // and 50000 gives 40000.
                return GetAllIntenisties().Select(x => new { Intensity = x, Delt = Math.Abs(x - minIntensity) })
                    .OrderBy(x => x.Delt).First().Intensity;
            }
        }
    }
}
