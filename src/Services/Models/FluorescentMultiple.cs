/*
 * Holds four settable double values, P1 to P4, with no logic.
 */
namespace PellaRa.LineGene.Services.Services.Models
{
	public class FluorescentMultiple
	{
		public double P1 { get; set; }

		public double P2 { get; set; }

		public double P3 { get; set; }

		public double P4 { get; set; }
	}
}
