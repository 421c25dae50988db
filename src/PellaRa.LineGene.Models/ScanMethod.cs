using System;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Which plate lines the instrument scans: all of them, or the lines set one by one.
    /// </summary>
    [Serializable]
    public class ScanMethod
    {
        /// <summary>
        /// The most lines a plate has.
        /// </summary>
        public const int MaxLineCount = 16;

        private readonly bool[] _scanLines = new bool[MaxLineCount];

        public bool IsScanAll { get; set; }

        public bool IsScanLine(int line)
        {
            return IsScanAll || (line >= 0 && line < MaxLineCount && _scanLines[line]);
        }

        public void SetScanLine(int line, bool isScan)
        {
            _scanLines[line] = isScan;
        }
    }
}
