/*
 * Estimates an annealing temperature from a forward and a reverse primer sequence. Each non-empty
 * primer gets a melting temperature from TmCalculator and a missing one becomes NaN. The annealing
 * value and the mean are then derived from whichever are present. Invalid sequences throw from
 * TmCalculator, whose messages are looked up through GetErrorMessage.
 */
using PellaRa.LineGene.Models;
using System;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 退火温度（Ta）计算器
    /// </summary>
    public static class TaCalculator
    {
        private const double c_MaxTmSpread = 4.0;     // maximum difference in Tm between Primers
        private const double c_FudgeFactor = 2.0;
       
        public static TaCalculatedTemperature Calculate(string forwardPrimer, string reversePrimer)
        {
            var tmCalculator = new TmCalculator();
            var result = new TaCalculatedTemperature();

            if (!string.IsNullOrEmpty(forwardPrimer))
            {
                result.Forward = tmCalculator.CalculateTm(forwardPrimer);
            }
            else
            {
                result.Forward = double.NaN;
            }

            if (!string.IsNullOrEmpty(reversePrimer))
            {
                result.Reverse = tmCalculator.CalculateTm(reversePrimer);
            }
            else
            {
                result.Reverse = double.NaN;
            }

            // With both Tm values the spread rule applies, with one its Tm is used directly, and
            // with none the value stays NaN.
            if (!double.IsNaN(result.Forward) && !double.IsNaN(result.Reverse))
                CalculateAnnealing(result);
            else if(!double.IsNaN(result.Forward))
            {
                result.Anneling = result.Forward;
            }
            else
            {
                result.Anneling = result.Reverse;
            }

            // The offset is applied on every path, so a forward Tm of 60 and a reverse Tm of 62
            // give a mean of 61 and an annealing value of 57.
            result.Anneling -= 4.0;

            if (double.IsNaN(result.Reverse))
            {
                result.Average = result.Forward;
            }
            else if(double.IsNaN(result.Forward))
            {
                result.Average = result.Reverse;
            }
            else
            {
                result.Average = (result.Forward + result.Reverse) / 2;
            }

            return result;
        }

        private static void CalculateAnnealing(TaCalculatedTemperature result)
        {
            var tmSpread = Math.Abs(result.Forward - result.Reverse);
            var tmAverage = (result.Forward + result.Reverse) / 2.0;

            // Primers more than 4 degrees apart use the lower Tm plus 2: forward 60 and reverse 66
            // give 62 here, which becomes 58 after the offset in Calculate.
            if (tmSpread > c_MaxTmSpread)
            {
                if (result.Forward < result.Reverse)
                {
                    result.Anneling = result.Forward + c_FudgeFactor;
                }
                else
                {
                    result.Anneling = result.Reverse + c_FudgeFactor;
                }
            }
            else
            {
                result.Anneling = tmAverage;
            }
        }

        internal static string GetErrorMessage(string key)
        {
            return I18nHelper.GetMessage("TaCalculator." + key);
        }
    }
}
