using System.Drawing;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The colours given to new assays and samples, and the colours of the SNP genotypes.
    /// </summary>
    public static class ColorTables
    {
        private static readonly Color[] assayColors =
        {
            Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.DeepSkyBlue,
            Color.Brown, Color.DeepPink, Color.Olive, Color.Teal, Color.SlateBlue, Color.Gold,
        };

        private static readonly Color[] sampleColors =
        {
            Color.LightSkyBlue, Color.LightPink, Color.LightGreen, Color.Khaki, Color.Plum, Color.PaleTurquoise,
            Color.PeachPuff, Color.LightSalmon, Color.Thistle, Color.Wheat, Color.Aquamarine, Color.LightSteelBlue,
        };

        /// <summary>
        /// A copy of the table, so callers cannot change it.
        /// </summary>
        public static Color[] AssayColors
        {
            get { return (Color[])assayColors.Clone(); }
        }

        public static Color[] SampleColors
        {
            get { return (Color[])sampleColors.Clone(); }
        }

        public static readonly GenotypeColors Genotype = new GenotypeColors();

        /// <summary>
        /// One colour per SNP genotype.
        /// </summary>
        public class GenotypeColors
        {
            internal GenotypeColors()
            {
            }

            public Color GetColor(SnpGenotype genotype)
            {
                switch (genotype)
                {
                    case SnpGenotype.First:
                        return Color.Blue;
                    case SnpGenotype.Second:
                        return Color.Red;
                    case SnpGenotype.Both:
                        return Color.Green;
                    default:
                        return Color.Gray;
                }
            }
        }
    }
}
