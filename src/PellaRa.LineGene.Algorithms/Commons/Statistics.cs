/*
 * Gives the algorithms mean, sample standard deviation, a least-squares line and a linear solver.
 * Mean and standard deviation return 0 for too few values instead of throwing, so callers read 0
 * as "none". FitLine and Solve report failure through false or null, and Solve works on copies, so
 * the caller's matrix and vector are not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// Textbook statistics and linear algebra used by the algorithms.
    /// </summary>
    internal static class Statistics
    {
        public static double Mean(IEnumerable<double> values)
        {
            var array = values.ToArray();
            // Average() throws on an empty sequence; 0 is returned instead.
            return array.Length == 0 ? 0 : array.Average();
        }

        /// <summary>
        /// Sample standard deviation (n - 1); 0 for fewer than two values.
        /// </summary>
        public static double StandardDeviation(IEnumerable<double> values)
        {
            var array = values.ToArray();
            if (array.Length < 2)
            {
                return 0;
            }
            double mean = array.Average();
            // Example: 1, 2, 3 give mean 2, squared deviations summing to 2, 2 / (3 - 1) = 1,
            // square root 1.
            return Math.Sqrt(array.Sum(x => (x - mean) * (x - mean)) / (array.Length - 1));
        }

        /// <summary>
        /// Least-squares line y = slope * x + intercept; false when x does not vary.
        /// </summary>
        public static bool FitLine(IList<double> x, IList<double> y, out double slope, out double intercept)
        {
            slope = 0;
            intercept = 0;
            int n = x.Count;
            // With fewer than two points, slope and intercept stay 0 and false is returned.
            if (n < 2)
            {
                return false;
            }
            double mx = x.Average();
            double my = y.Average();
            double sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sxx += (x[i] - mx) * (x[i] - mx);
                sxy += (x[i] - mx) * (y[i] - my);
            }
            // All x equal gives sxx = 0, a vertical line with no slope.
            if (sxx <= 0)
            {
                return false;
            }
            // Example: x = 1, 2, 3 and y = 2, 4, 6 give mx = 2, my = 4, sxx = 2, sxy = 4, slope 2,
            // intercept 0.
            slope = sxy / sxx;
            intercept = my - slope * mx;
            return true;
        }

        /// <summary>
        /// Solves a * x = b by Gaussian elimination with partial pivoting; null when a is
        /// singular.
        /// </summary>
        public static double[] Solve(double[,] a, double[] b)
        {
            int n = b.Length;
            var m = (double[,])a.Clone();
            var x = (double[])b.Clone();
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                {
                    if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                // If even the largest remaining entry in the column is near zero, the matrix is
                // treated as singular.
                if (Math.Abs(m[pivot, col]) < 1e-12)
                {
                    return null;
                }
                if (pivot != col)
                {
                    for (int k = 0; k < n; k++)
                    {
                        double tmp = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = tmp;
                    }
                    double t = x[col]; x[col] = x[pivot]; x[pivot] = t;
                }
                // Each pivot clears its column in the rows above and below it, so m ends diagonal
                // and no back-substitution is needed.
                for (int row = 0; row < n; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double f = m[row, col] / m[col, col];
                    for (int k = col; k < n; k++)
                    {
                        m[row, k] -= f * m[col, k];
                    }
                    x[row] -= f * x[col];
                }
            }
            for (int i = 0; i < n; i++)
            {
                // Example: a = [[2,1],[1,3]], b = [3,4] reduce to diagonal 2 and 2.5 with x = 2,
                // 2.5, which divide to 1 and 1.
                x[i] /= m[i, i];
            }
            return x;
        }
    }
}
