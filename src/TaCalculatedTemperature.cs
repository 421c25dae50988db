/*
 * Holds the primer melting temperatures, the annealing temperature and their mean, as filled in by
 * TaCalculator.
 */
namespace PellaRa.LineGene.Services
{
    public class TaCalculatedTemperature
    {
        public double Forward { get; set; }

        public double Reverse { get; set; }

        public double Anneling { get; set; }

        public double Average { get; set; }
    }
}
