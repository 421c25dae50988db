/*
 * Computes a primer melting temperature in degrees from a DNA sequence. CalculateTm trims,
 * upper-cases and validates the string, and CountBasePairs fills per-base and per-dinucleotide
 * counts held in instance fields. Either the simple 2-and-4 rule or a nearest-neighbour sum of
 * enthalpy and entropy then turns those counts into a temperature. The counts are reset at the
 * start of each count, so one instance can be reused, but the calculation methods read whatever
 * the last CountBasePairs call left. Salt and primer amounts feed only the nearest-neighbour path.
 */
using System;

namespace PellaRa.LineGene.Services
{
    internal class TmCalculator
    {

        #region Private Contstants

        /// <summary>
        /// Enthalpy and entropy values per nearest-neighbour pair, named by the pair and its
        /// complement, are weighted by the dinucleotide counts in NearestNeighborTmCalculation.
        /// </summary>
        private const double c_AATTDeltaH = 9.1;
        private const double c_AATTDeltaS = 24.0;
        private const double c_AATTDeltaG = 1.9;

        private const double c_ATTADeltaH = 8.6;
        private const double c_ATTADeltaS = 23.9;
        private const double c_ATTADeltaG = 1.5;

        private const double c_ACTGDeltaH = 6.6;
        private const double c_ACTGDeltaS = 17.3;
        private const double c_ACTGDeltaG = 1.3;

        private const double c_AGTCDeltaH = 7.8;
        private const double c_AGTCDeltaS = 20.8;
        private const double c_AGTCDeltaG = 1.6;

        private const double c_TAATDeltaH = 6.0;
        private const double c_TAATDeltaS = 16.9;
        private const double c_TAATDeltaG = 0.9;

        private const double c_TTAADeltaH = 9.1;
        private const double c_TTAADeltaS = 24.0;
        private const double c_TTAADeltaG = 1.9;

        private const double c_TCAGDeltaH = 5.6;
        private const double c_TCAGDeltaS = 13.5;
        private const double c_TCAGDeltaG = 1.6;

        private const double c_TGACDeltaH = 5.9;
        private const double c_TGACDeltaS = 12.9;
        private const double c_TGACDeltaG = 1.9;

        private const double c_CAGTDeltaH = 5.8;
        private const double c_CAGTDeltaS = 12.9;
        private const double c_CAGTDeltaG = 1.9;

        private const double c_CTGADeltaH = 7.8;
        private const double c_CTGADeltaS = 20.8;
        private const double c_CTGADeltaG = 1.6;

        private const double c_CCGGDeltaH = 11.0;
        private const double c_CCGGDeltaS = 26.6;
        private const double c_CCGGDeltaG = 3.1;

        private const double c_CGGCDeltaH = 11.9;
        private const double c_CGGCDeltaS = 27.8;
        private const double c_CGGCDeltaG = 3.6;

        private const double c_GACTDeltaH = 5.6;
        private const double c_GACTDeltaS = 13.5;
        private const double c_GACTDeltaG = 1.6;

        private const double c_GTCADeltaH = 6.5;
        private const double c_GTCADeltaS = 17.3;
        private const double c_GTCADeltaG = 1.3;

        private const double c_GCCGDeltaH = 11.1;
        private const double c_GCCGDeltaS = 26.7;
        private const double c_GCCGDeltaG = 3.1;

        private const double c_GGCCDeltaH = 11.0;
        private const double c_GGCCDeltaS = 26.6;
        private const double c_GGCCDeltaG = 3.1;

        const char c_AChar = 'A';
        const char c_CChar = 'C';
        const char c_GChar = 'G';
        const char c_TChar = 'T';

        /// <summary>
        /// The default salt concentration is in millimoles per litre and is converted to mol/L by
        /// the 1E-3 factor in NearestNeighborTmCalculation.
        /// </summary>
        private const double c_StartingSaltValue = 50.0; // we use the salt constant twice in two different ways, so pull it out

        private const double c_StartingPrimerValue = 500.0;   // 0.000000000500

        private const double c_gasLawConst = 1.9872;          // Constant from the gas laws polymer melting temp calculations

        /// <summary>
        /// The threshold applies to the number of counted dinucleotides, which is one less than the
        /// sequence length.
        /// </summary>
        private const int c_BasePairCountForSimpleCalc = 14;  // 14 nt's - should calc using simple instead of nearest nbr method if < this number

        #endregion

        #region Private Variable

        /// <summary>
        /// Dinucleotide counts, one per ordered pair of bases, are filled by CountBasePairs.
        /// </summary>
        private int m_AA;
        private int m_AT;
        private int m_AC;
        private int m_AG;
        private int m_TA;
        private int m_TT;
        private int m_TC;
        private int m_TG;
        private int m_CA;
        private int m_CT;
        private int m_CC;
        private int m_CG;
        private int m_GA;
        private int m_GT;
        private int m_GC;
        private int m_GG;
        /// <summary>
        /// Single-base counts are used by the simple rule and by the G/C check in CalculateTm.
        /// </summary>
        private int m_A;
        private int m_T;
        private int m_C;
        private int m_G;


        #endregion

        #region Public Properties

        /// <summary>
        /// Both amounts get defaults in the constructor and are read only by
        /// NearestNeighborTmCalculation, so changing them has no effect on sequences short enough
        /// for the simple rule.
        /// </summary>
        public double SaltConcentration { get; set; }

        public double PrimerAmount { get; set; }

        #endregion

        #region Constructor

        public TmCalculator()
        {
            this.InitCountingValues();
            this.PrimerAmount = c_StartingPrimerValue;
            this.SaltConcentration = c_StartingSaltValue;
        }

        #endregion 

        /// <summary>
        /// CountBasePairs calls this first so that counts from an earlier sequence never carry into
        /// the next one.
        /// </summary>
        private void InitCountingValues()
        {
            this.m_AA = 0;
            this.m_AT = 0;
            this.m_AC = 0;
            this.m_AG = 0;

            this.m_TA = 0;
            this.m_TT = 0;
            this.m_TC = 0;
            this.m_TG = 0;

            this.m_CA = 0;
            this.m_CT = 0;
            this.m_CC = 0;
            this.m_CG = 0;

            this.m_GA = 0;
            this.m_GT = 0;
            this.m_GC = 0;
            this.m_GG = 0;

            this.m_A = 0;
            this.m_T = 0;
            this.m_C = 0;
            this.m_G = 0;
        }

        /// <summary>
        /// Resets and refills every count from the sequence and reports whether the simple rule
        /// should be used. Each base adds to its single count and, when the next base is also A, C,
        /// G or T, to the matching dinucleotide count and the pair tally. For ACGT this gives A, C,
        /// G and T once each, AC, CG and GT once each, and a tally of 3.
        /// </summary>
        private bool CountBasePairs(string dnaString)
        {
            this.InitCountingValues();
            dnaString = dnaString.Trim();

            var charArray = dnaString.ToCharArray();
            var basePairCount = 0;

            for (int i = 0; i < charArray.Length; i++)
            {

                char firstChar = charArray[i];
                char secondChar;
                // The last base has no neighbour, so the sentinel Z matches no inner case and only
                // the single-base count moves.
                if (i == charArray.Length - 1)
                    secondChar = 'Z';
                else
                    secondChar = charArray[i + 1];

                // Characters other than A, C, G and T match no case and add nothing; CalculateTm
                // rejects them before this point.
                switch (firstChar)
                {

                    case c_AChar:
                        switch (secondChar)
                        {
                            case c_AChar:
                                this.m_AA++;
                                basePairCount++;
                                break;
                            case c_CChar:
                                this.m_AC++;
                                basePairCount++;
                                break;

                            case c_GChar:
                                this.m_AG++;
                                basePairCount++;
                                break;
                            case c_TChar:
                                this.m_AT++;
                                basePairCount++;
                                break;
                        }
                        // The single count moves for every valid base, including the last, so m_A
                        // + m_C + m_G + m_T equals the sequence length.
                        this.m_A++;
                        break;

                    case c_CChar:
                        switch (secondChar)
                        {
                            case c_AChar:
                                this.m_CA++;
                                basePairCount++;
                                break;
                            case c_CChar:
                                this.m_CC++;
                                basePairCount++;
                                break;

                            case c_GChar:
                                this.m_CG++;
                                basePairCount++;
                                break;
                            case c_TChar:
                                this.m_CT++;
                                basePairCount++;
                                break;
                        }
                        this.m_C++;
                        break;

                    case c_GChar:
                        switch (secondChar)
                        {
                            case c_AChar:
                                this.m_GA++;
                                basePairCount++;
                                break;
                            case c_CChar:
                                this.m_GC++;
                                basePairCount++;
                                break;

                            case c_GChar:
                                this.m_GG++;
                                basePairCount++;
                                break;
                            case c_TChar:
                                this.m_GT++;
                                basePairCount++;
                                break;
                        }
                        this.m_G++;
                        break;

                    case c_TChar:
                        switch (secondChar)
                        {
                            case c_AChar:
                                this.m_TA++;
                                basePairCount++;
                                break;
                            case c_CChar:
                                this.m_TC++;
                                basePairCount++;
                                break;

                            case c_GChar:
                                this.m_TG++;
                                basePairCount++;
                                break;
                            case c_TChar:
                                this.m_TT++;
                                basePairCount++;
                                break;
                        }
                        this.m_T++;
                        break;

                }
            }

            // A tally of 14 or more, which means 15 bases or longer, selects the nearest-neighbour
            // method, so primers of up to 14 bases use the simple rule.
            bool calcUsingBasePairs;

            // if we take out the minimum basepair rule and input ACGT - 200 times, we get tm 419.01
            if (basePairCount >= c_BasePairCountForSimpleCalc)
                calcUsingBasePairs = false;
            else
                calcUsingBasePairs = true;

            return calcUsingBasePairs;
        }

        /// <summary>
        /// Accepts only uppercase A, C, G and T, so lowercase letters and inner spaces fail, while
        /// an empty string passes because the loop never runs.
        /// </summary>
        public static bool ValidateDNAString(string dnaString)
        {
            var charArray = dnaString.ToCharArray();
            for (int i = 0; i < charArray.Length; i++)
            {
                char ch = charArray[i];
                switch (ch)
                {
                    case c_AChar:
                        break;
                    case c_CChar:
                        break;
                    case c_GChar:
                        break;
                    case c_TChar:
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }

        public double CalculateTm(string dnaString)
        {

            // Null and empty input throw before trimming. A string of only spaces, however, is
            // trimmed to empty, passes validation and counts nothing, so the simple rule returns
            // 0.
            if (string.IsNullOrEmpty(dnaString))
            {
                throw new ApplicationException(TaCalculator.GetErrorMessage("NothingToCalculate"));
            }

            dnaString = dnaString.Trim();

            // Upper-casing before validation lets lowercase primers through.
            dnaString = dnaString.ToUpper();
            if (!ValidateDNAString(dnaString))
            {
                throw new ApplicationException(TaCalculator.GetErrorMessage("InvalidDNAString"));
            }

            // This call also refills the counts that both calculation methods read, so it must run
            // before either of them.
            var calcUsingBasePairs = CountBasePairs(dnaString);
            // Only the nearest-neighbour path demands a G or C: a short all-AT primer still gets a
            // value (ATAT gives 8), while a 15-base all-AT primer throws.
            if (calcUsingBasePairs == false && this.m_G == 0 && this.m_C == 0)
            {
                throw new ApplicationException(TaCalculator.GetErrorMessage("AtLeastOneGCMustBePresent"));
            }

            double tm;
            if (calcUsingBasePairs)
            {
                tm = BasePairTmCalculation();
            }
            else
            {
                tm = NearestNeighborTmCalculation();
            }

            return tm;
        }

        /// <summary>
        /// Adds 2 per A or T and 4 per G or C, so ACGT, with two of each group, gives 4 + 8 = 12.
        /// </summary>
        private double BasePairTmCalculation()
        {
            return ((this.m_A + this.m_T) * 2) + ((this.m_G + this.m_C) * 4);
        }

        private double NearestNeighborTmCalculation()
        {
            double primerInMoles = this.PrimerAmount * 1E-10;            	           	// [L]     = uM        /  1E10;
            double saltInMolesPerLiter = this.SaltConcentration * 1E-3;     	               // [mol/L] = mM        /  1E3;

            // Each dinucleotide count is weighted by one pair's enthalpy, and some counts reuse
            // another pair's constant, such as TT with the AA/TT values and GA with the TC/AG
            // values.
            double deltaHValue = m_AA * c_AATTDeltaH + m_AT * c_ATTADeltaH + m_AC * c_ACTGDeltaH + m_AG * c_AGTCDeltaH + // kCal/mol
                m_TA * c_TAATDeltaH + m_TT * c_AATTDeltaH + m_TC * c_TCAGDeltaH + m_TG * c_TGACDeltaH +
                m_CA * c_CAGTDeltaH + m_CT * c_AGTCDeltaH + m_CC * c_CCGGDeltaH + m_CG * c_CGGCDeltaH +
                m_GA * c_TCAGDeltaH + m_GC * c_GCCGDeltaH + m_GT * c_GTCADeltaH + m_GG * c_CCGGDeltaH;

            double deltaSValue = m_AA * c_AATTDeltaS + m_AT * c_ATTADeltaS + m_AC * c_ACTGDeltaS + m_AG * c_AGTCDeltaS + // kCal/mol*K
                m_TA * c_TAATDeltaS + m_TT * c_AATTDeltaS + m_TC * c_TCAGDeltaS + m_TG * c_TGACDeltaS +
                m_CA * c_CAGTDeltaS + m_CT * c_AGTCDeltaS + m_CC * c_CCGGDeltaS + m_CG * c_CGGCDeltaS +
                m_GA * c_TCAGDeltaS + m_GC * c_GCCGDeltaS + m_GT * c_GTCADeltaS + m_GG * c_CCGGDeltaS;

            // The entropy sum is zero only when no dinucleotide was counted, and NaN is returned
            // then instead of dividing by zero.
            if (deltaSValue.Equals(0))
            {
                return double.NaN;
            }
            else
            {
                // With the defaults, the primer term is 5E-8 mol, so the gas-law term adds 1.9872
                // × ln(2E7) ≈ 33.4 to the entropy sum. The 50 mM salt adds 16.6 × log10(0.05) ≈
                // -21.6 degrees, and subtracting 273.15 turns the kelvin result into degrees
                // Celsius.
                return ((deltaHValue - 5.0) * 1000.0) / (deltaSValue + c_gasLawConst * Math.Log(1.0 / primerInMoles)) -
                    273.15 + 16.6 * (Math.Log(saltInMolesPerLiter) / Math.Log(10.0));	// T = 16.6 log([x]) + 273.15   (when homotypic) [mol/L]
            }
        }
    }
}
