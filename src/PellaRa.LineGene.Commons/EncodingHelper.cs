using System;
using System.Text;

namespace PellaRa.LineGene.Commons
{
    public static class EncodingHelper
    {
        /// <summary>
        /// The encoding of that name, or the fallback when this system has none of that name.
        /// </summary>
        public static Encoding GetEncoding(string name, Encoding fallback)
        {
            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return fallback;
            }
            catch (NotSupportedException)
            {
                return fallback;
            }
        }
    }
}
