/*
 * Reads and writes per-view display settings as strings in a ViewState's Settings: the plate
 * sample column name and three minimum plot intensities. When the state is null, or a stored value
 * is missing or unusable, the getters fall back to the values in Default. Getters accept a null
 * ViewState, while setters use viewState directly.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class ViewStateHelper
    {
        /// <summary>
        /// These fields are static and writable, so changing one alters the fallback for every
        /// later getter call.
        /// </summary>
        public struct Default
        {
            public static string PlateSampleColumnName = KnownColumns.SampleName;
            public static int MinIntensityForRunAmplificationPlot = 0;
            public static int MinIntensityForAnalysisAmplificationPlot = 0;
            public static int MinIntensityForAnalysisMeltPlot = 0;
        }

        public static string GetPlateSampleColumnName(this ViewState viewState)
        {
            string value = null;
            if (viewState != null)
            {
                value = viewState.Settings.Get("PlateSampleColumnName");
            }
            // A stored empty name counts as missing and reads back as the default.
            if (string.IsNullOrEmpty(value))
            {
                value = Default.PlateSampleColumnName;
            }
            return value;
        }

        public static void SetPlateSampleColumnName(this ViewState viewState, string columnName)
        {
            viewState.Settings.Set("PlateSampleColumnName", columnName);
        }

        public static int GetMinIntensityForRunAmplificationPlot(this ViewState viewState)
        {
            if (viewState != null)
            {
                return GetAsInt(viewState.Settings, "MinIntensityForRunAmplificationPlot", Default.MinIntensityForRunAmplificationPlot);
            }
            return Default.MinIntensityForRunAmplificationPlot;
        }

        public static void SetMinIntensityForRunAmplificationPlot(this ViewState viewState, int minIntensity)
        {
            // Stored as the integer's decimal text, which GetAsInt parses back.
            viewState.Settings.Set("MinIntensityForRunAmplificationPlot", minIntensity.ToString());
        }

        public static int GetMinIntensityForAnalysisAmplificationPlot(this ViewState viewState)
        {
            if (viewState != null)
            {
                return GetAsInt(viewState.Settings, "MinIntensityForAnalysisAmplificationPlot", Default.MinIntensityForAnalysisAmplificationPlot);
            }
            return Default.MinIntensityForAnalysisAmplificationPlot;
        }
        public static void SetMinIntensityForAnalysisAmplificationPlot(this ViewState viewState, int minIntensity)
        {
            viewState.Settings.Set("MinIntensityForAnalysisAmplificationPlot", minIntensity.ToString());
        }

        public static int GetMinIntensityForAnalysisMeltPlot(this ViewState viewState)
        {
            if (viewState != null)
            {
                return GetAsInt(viewState.Settings, "MinIntensityForAnalysisMeltPlot", Default.MinIntensityForAnalysisMeltPlot);
            }
            return Default.MinIntensityForAnalysisMeltPlot;
        }
        public static void SetMinIntensityForAnalysisMeltPlot(this ViewState viewState, int minIntensity)
        {
            viewState.Settings.Set("MinIntensityForAnalysisMeltPlot", minIntensity.ToString());
        }

        /// <summary>
        /// Returns defaultValue when the key yields null, empty or non-integer text. For example, a
        /// stored 12.5 or abc reads as defaultValue, while 40 reads as 40.
        /// </summary>
        private static int GetAsInt(StringProperties properties, string key, int defaultValue)
        {
            var valueAsString = properties.Get(key);
            int value;
            if (!string.IsNullOrEmpty(valueAsString) && int.TryParse(valueAsString, out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
