using System;
using System.Collections.Generic;

namespace PellaRa.LineGene.Algorithms.QC
{
    /// <summary>
    /// The quality control rules and their defaults.
    /// </summary>
    public static class KnownQcRules
    {
        /// <summary>A negative control has no Ct, or one of at least MinValue.</summary>
        public const string NegativeControl = "NegativeControl";

        /// <summary>A positive control has a Ct of at most MaxValue.</summary>
        public const string PositiveControl = "PositiveControl";

        /// <summary>The Ct SD of a sample's replicate wells is at most MaxValue.</summary>
        public const string ReplicateCtSD = "ReplicateCtSD";

        /// <summary>A standard curve's efficiency (%) is from MinValue to MaxValue.</summary>
        public const string StdCurveEfficiency = "StdCurveEfficiency";

        public static IEnumerable<string> AllRoleIds
        {
            get { return new[] { NegativeControl, PositiveControl, ReplicateCtSD, StdCurveEfficiency }; }
        }

        public static QcRule GetDefaultRule(string id)
        {
            switch (id)
            {
                case NegativeControl:
                    return new QcRule(id) { MinValue = 35 };
                case PositiveControl:
                    return new QcRule(id) { MaxValue = 35 };
                case ReplicateCtSD:
                    return new QcRule(id) { MaxValue = 0.5 };
                case StdCurveEfficiency:
                    return new QcRule(id) { MinValue = 90, MaxValue = 110 };
                default:
                    throw new ArgumentException("Unknown QC rule: " + id);
            }
        }
    }
}
