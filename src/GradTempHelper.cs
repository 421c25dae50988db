/*
 * Spreads gradient temperatures between a minimum and a maximum using fixed relative step weights.
 * Calculate returns 12 values in one rising sequence. Calculate48 returns 24 values from two
 * sequences, one climbing from the minimum and one descending from the maximum.
 */
using System;

namespace PellaRa.LineGene.Services
{
    public static class GradTempHelper
    {
        public static double[] Calculate(double min, double max)
        {
            double[] Step = {0, 0.98, 1.26, 1.38, 1.52, 1, 0.72, 1.19, 1.18, 1.77, 0.96, 0.43};
            // The weights after the first sum to 12.39, so temps[0] is min and temps[11] lands on
            // max. With min 50 and max 62.39, each weight unit is one degree and temps[1] is
            // 50.98.
            double StepSum = 12.39;
            double Range = max - min;
            double[] temps = new double[Step.Length];
            temps[0] = min;
            for (int i = 1; i < Step.Length; i++)
            {
                temps[i] = temps[i - 1] + ((Step[i] * Range) / StepSum);
            }
            return temps;
        }

        public static double[] Calculate48(double min, double max)
        {
            double[][] Step = new double[][]{
                new double[]{0,0.2,0.3,0.6,0.8,1,1.2,1.4,1.7,1.5,1.2,1.4},
                new double[]{0,0.1,0.2,0.6,0.9,1,1.2,1.6,1.8,1.6,1.3,1.4}
            };
            double StepSum = 12.1;
            // Each half-sequence is scaled against half the span, divided by 12.1 per weight unit.
            // With min 40 and max 64.2 the half span is 12.1, so a weight of 1 moves the
            // temperature by one degree.
            double Range1 = (max - min) / 2;
            double Range2 = (max - min) / 2;
            double[] next = new double[2];
            double[] current = new double[2];
            current[0] = min;
            current[1] = max;
            double[] allTemps = new double[24];
            // Index i fills from the front and index 23 - i fills from the back, so all 24 slots
            // are written. Both first weights are 0, so allTemps[0] is min and allTemps[23] is
            // max. In the example above the rising weights total 11.3 and the falling weights
            // 11.7, so allTemps[11] is 51.3 and allTemps[12] is 52.5.
            for (int i = 0; i < 12; i++)
            {
                next[0] = current[0] + ((Step[0][i] * Range1) / StepSum);
                next[1] = current[1] - ((Step[1][i] * Range2) / StepSum);
                allTemps[i] = next[0];
                allTemps[23 - i] = next[1];
                current[0] = next[0];
                current[1] = next[1];
            }
            return allTemps;
        }
    }
}
