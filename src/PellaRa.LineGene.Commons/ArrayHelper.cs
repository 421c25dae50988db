/*
 * Small array helpers: a copy of a jagged double array, a comparison of two arrays that allows
 * null, and a builder for a jagged array of a fixed size.
 */
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Commons
{
    public static class ArrayHelper
    {
        public static double[][] DeepClone(double[][] array)
        {
            // Each row is cloned into a new array, so changing the copy leaves the source as it
            // was; null rows stay null.
            return array == null ? null : array.Select(row => row == null ? null : (double[])row.Clone()).ToArray();
        }

        public static bool AreEqual<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
            {
                // Two nulls are equal; one null and one array are not.
                return a == b;
            }
            return a.SequenceEqual(b, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// A jagged array of rows by columns, every value at its default.
        /// </summary>
        public static T[][] Initalize<T>(int rows, int columns)
        {
            var array = new T[rows][];
            for (int i = 0; i < rows; i++)
            {
                array[i] = new T[columns];
            }
            return array;
        }
    }
}
